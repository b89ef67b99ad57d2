/*
 * Builds a graph of named targets while the base validator walks scenario lines. Handlers
 * registered for the target and subtarget values create or reuse Target entries. Each entry is
 * stored by name in an index and in an ordered list, and is linked as a child of either the Main
 * root or the enclosing scenario's target. A target whose Line stays -1 was only referenced and
 * never declared, and AfterCheck reports an error for each one. BeforeCheck empties all three
 * shared collections, and the query methods read whatever the most recent run built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zalnovel.Ai;
using Zalnovel.Ai.Validator;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.DocumentationManagement
{
  public class ScenarioValidator
    : DeclarativeValidator
  {
    public ScenarioValidator()
      : base(Assembly.GetExecutingAssembly(),
             "Zalnovel.Ide.Plugins.DocumentationManagement.MetaText.Scenario.pattern",
             "Zalnovel.Ide.Plugins.DocumentationManagement.MetaText.plugin.messages") {
      AddValueValidationHandler("scenario:target", RegisterTarget);
      AddValueValidationHandler("scenario:subtarget", RegisterSubTarget);
      }


    /// <summary>
    /// The root for top-level targets. It is kept out of FIndex and FTargets, so AfterCheck never
    /// reports it and QueryTarget cannot return it.
    /// </summary>
    private readonly Target FMain = new Target("Main", -1);
    /// <summary>
    /// Names are unique keys here, and FTargets holds the same objects in creation order.
    /// </summary>
    private readonly Dictionary<string, Target> FIndex = new Dictionary<string, Target>();
    private readonly List<Target> FTargets = new List<Target>();


    bool RegisterTarget (MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter) {
      Target t;
      switch (mode) {
        case MetaTextSelectionMode.Key:
          // In Key mode an already referenced target is reused and only its line is filled in,
          // turning a forward reference into a definition.
          if (!FIndex.TryGetValue(l.Key, out t)) {
            // The target starts undeclared at -1, and the next step gives it this line.
            t = new Target(l.Key, -1);
            FTargets.Add(t);
            FIndex.Add(l.Key, t);
            }
          t.Line = l.Index;
          break;

        // The Value mode declares a top-level target under Main. As in Key mode, a target already
        // referenced or declared is reused and gets this line.
        case MetaTextSelectionMode.Value:
          if (!FIndex.TryGetValue(l.KeyValue, out t)) {
            t = new Target(l.KeyValue, l.Index);
            FTargets.Add(t);
            FIndex.Add(l.KeyValue, t);
            }
          t.Line = l.Index;
          FMain.AddChildren(t);
          break;
        }
      return true;
      }


    /// <summary>
    /// For example, a line with key "Build" and an empty value gives "Build", while the same key
    /// with value "Deploy" gives "Deploy".
    /// </summary>
    public static string GetScenarioName (MetaTextLine l) {
      return string.IsNullOrEmpty(l.KeyValue) ? l.Key : l.KeyValue;
      }


    bool RegisterSubTarget (MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter) {
      // The owning scenario line sits two levels above the subtarget line.
      string targetName = GetScenarioName(l.Parent.Parent);
      Target parent;
      if (!FIndex.TryGetValue(targetName, out parent)) {
        // The parent gets its line index, so it counts as declared. A new child below gets -1 and
        // is reported unless some target line declares it.
        parent = new Target(targetName, l.Parent.Parent.Index);
        FTargets.Add(parent);
        FIndex.Add(targetName, parent);
        }

      Target t;
      if (!FIndex.TryGetValue(l.KeyValue, out t)) {
        t = new Target(l.KeyValue, -1);
        FTargets.Add(t);
        FIndex.Add(l.KeyValue, t);
        }

      // Linking the same child twice is ignored by AddChildren.
      parent.AddChildren(t);

      return true;
      }


    #region DeclarativeValidator implementation
    protected override void BeforeCheck (IMetaTextLoggingStream reporter) {
      FMain.Clear();
      FIndex.Clear();
      FTargets.Clear();
      }


    protected override void AfterCheck (IMetaTextLoggingStream reporter) {
      foreach (var t in FTargets) {
        if (t.Line == -1) {
          // The message is the looked-up error text followed directly by the target's name.
          reporter.RegisterMessage(Severity.Error, GetErrorText("Error","08000012") + t.Name, new IQuickFixAction[0]);
          }
        }
      }
    #endregion


    public List<string> QueryTargetNames () {
      return FTargets.Select(t => t.Name).ToList();
      }


    public Target QueryTarget (string target) {
      Target t;
      if (FIndex.TryGetValue(target, out t)) {
        return t;
        }
      // An unknown name gives the shared Empty target instead of null.
      return Target.Empty;
      }


    internal IList<Target> QueryTargets () {
      // The live list is returned, not a copy, so a caller that changes it changes the validator's
      // state.
      return FTargets;
      }
    }
  }
