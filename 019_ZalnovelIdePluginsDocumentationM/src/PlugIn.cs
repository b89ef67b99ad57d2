/*
 * Plugin entry point for scenario editing. Load keeps the controller and a static instance and
 * registers the scenario editor. Editors use that instance to queue the upload and checklist
 * background actions and to redraw the target tree. DrawScenaries rebuilds the tree under a new
 * top section. Each target is drawn at most once per rebuild, and its subtargets are nested under
 * it. Unload clears the static instance and the controller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.DocumentationManagement.Actions;

using Zalnovel.Ide.Plugins.WorkspaceManagement;
using Zalnovel.Model;
using Zalnovel.Parsing;
using SEntityParser = Zalnovel.Parsing.MetaTextParser;
using Path = System.IO.Path;

namespace Zalnovel.Ide.Plugins.DocumentationManagement
{
  public class PlugIn : IIdePlugIn
  {
    /// <summary>
    /// Targets already drawn in the current rebuild. It keeps shared subtargets from being drawn
    /// twice, and it ends the recursion when targets refer to each other in a cycle.
    /// </summary>
    private readonly List<Target> FShown = new List<Target>();

    private System.Windows.Controls.TreeViewItem FTargets;

    /// <summary>
    /// Set in Connect and cleared in Disconnect, so Instance is null outside Load and Unload.
    /// </summary>
    private static PlugIn FInstance;

    private IIdeController FController;

    public void Load(IIdeController controller, ILoggingStream log)
    {
      Connect(controller, log);
      controller.RegisterEditingHandler("scenario", EditorFactory<ScenarioEditor>.Instance);
    }


    public string QuerySplashImage()
    {
      return string.Empty;
    }

    public static PlugIn Instance => FInstance;

    public void UploadScenario(string filename)
    {
      FController.AddBackgroundAction(new UploadScenarioAction(filename, FController));
    }

    internal void DrawScenaries(IList<Target> list)
    {
      // The shown list is reset and a fresh top section is added on every call, so each validation
      // pass redraws the whole tree.
      FShown.Clear();
      FTargets = FController.Observer.AddSection(0, 0, "pack://application:,,,/Zalnovel.Ide.Plugins.DocumentationManagement;component/targets.png", "Главные цели");
      FTargets.IsExpanded = true;

      foreach (var scenario in list)
      {
        TryDrawScenarioTree(scenario);
      }
    }

    private void TryDrawScenarioTree(Target scenario)
    {
      if (!FShown.Contains(scenario))
      {
        DrawHierarchy(scenario, FTargets.Items);
      }
    }

    private void DrawHierarchy(Target scenario, System.Windows.Controls.ItemCollection nodes)
    {
      System.Windows.Controls.TreeViewItem item;
      // A Line of -1 marks a target with no definition; it gets the exclamation icon and a "(не
      // раскрыт)" suffix.
      if (scenario.Line == -1)
      {
        item = FController.Observer.AddSection(nodes, 0, 0, "pack://application:,,,/Zalnovel.Ide.Plugins.DocumentationManagement;component/exclamation.png", scenario.Name + " (не раскрыт)!");
      }
      else
      {
        item = FController.Observer.AddSection(nodes, scenario.Line, 2, "pack://application:,,,/Zalnovel.Ide.Plugins.DocumentationManagement;component/scenario.png", scenario.Name);
      }

      item.IsExpanded = true;
      // The target is recorded before its subtargets are visited, so a cycle back to it stops at
      // the Contains check.
      FShown.Add(scenario);

      foreach (var subTarget in scenario.SubTargets)
      {
        if (!FShown.Contains(subTarget))
          DrawHierarchy(subTarget, item.Items);
      }
    }

    internal void MakeCheckList(string filename)
    {
      FController.AddBackgroundAction(new MakeCheckListAction(filename, FController));
    }

    #region IIdePlugIn Members

    public string Name => "Редактор сценариев";

    public string Copyright => "® Петров А.В., 1998-2017";

    public string Version => BuildInfo.BuildId;

    #endregion

    public IEnumerable<string> Dependencies => new List<string> { "Zalnovel.Ide.Plugins.ProjectMetaData" };

    /// <summary>
    /// The log argument is accepted but not stored.
    /// </summary>
    private void Connect(IIdeController controller, ILoggingStream log)
    {
      FInstance = this;
      FController = controller;
    }

    private void Disconnect()
    {
      FInstance = null;
      FController = null;
    }

    public void Unload()
    {
      Disconnect();
    }

    #region IIdePlugIn Members

    public MetaTextLine QueryChangesLog()
    {
      return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.DocumentationManagement.MetaText.changelog", Terminator.Instance);
    }

    public MetaTextLine QuerySettingsDescriptor()
    {
      return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.DocumentationManagement.MetaText.settings", Terminator.Instance);
    }

    #endregion
  }
}
