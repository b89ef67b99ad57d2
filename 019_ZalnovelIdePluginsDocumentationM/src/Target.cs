/*
 * Holds a named node in the scenario target graph, with its declaring line index (-1 while
 * undeclared) and an ordered list of child targets.
 */
using System;
using System.Collections.Generic;
using Zalnovel.Meta;

namespace Zalnovel.Ide.Plugins.DocumentationManagement {
  public class Target {
    public Target (string name, int line) {
      Name = name;
      Line = line;
      }


    private string FName;

    public string Name {
      get { return FName; }
      set { FName = value; }
      }

    private int FLine;

    public int Line {
      get { return FLine; }
      set { FLine = value; }
      }


    private readonly List<Target> FSubTargets = new List<Target>();

    public List<Target> SubTargets {
      get { return FSubTargets; }
      }


    /// <summary>
    /// This one instance is shared by every caller and stays mutable.
    /// </summary>
    static readonly Target FEmpty = new Target("", -1);
    public static Target Empty {
      get { return FEmpty; }
      }


    public void AddChildren (Target t) {
      // Target does not override Equals, so IndexOf matches by reference and rejects only the same
      // object.
      if (SubTargets.IndexOf(t) == -1) SubTargets.Add(t);
      }


    internal void Clear () {
      // Only the children are removed, and the name and line are kept.
      SubTargets.Clear();
      }


    internal void RemoveChildren (Target child) {
      SubTargets.Remove(child);
      }
    }
  }
