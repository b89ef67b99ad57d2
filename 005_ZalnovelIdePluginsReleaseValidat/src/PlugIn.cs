/*
 * IDE plug-in that adds two entries to the host's "Service" menu, each queuing a
 * VerifyReleaseAction. One entry checks the folder named by the host's "EnvPath" option, and the
 * other checks a folder picked in a folder browser. Load must run before any menu click: Connect
 * keeps the controller and stores this instance in a static field, which the static Click handlers
 * use to reach it. Unload clears both fields. Name, Version, Dependencies and the two MetaText
 * descriptors describe the plug-in to the host.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ReleaseValidator.Actions;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.ReleaseValidator {
  public class PlugIn : IIdePlugIn {
    /// <summary>
    /// Static so the static menu handlers can reach the loaded instance; only the most recently
    /// connected instance is reachable.
    /// </summary>
    private static PlugIn FInstance;
    private IIdeController FController;

    public void Load(IIdeController controller, ILoggingStream log) {
      Connect(controller, log);
    }

    public string QuerySplashImage() {
      return string.Empty;
    }

    private void ValidateCurrentRelease() {
      FController.AddBackgroundAction(new VerifyReleaseAction(FController.QueryOption("EnvPath"), FController));
    }

    private void ValidateRelease() {
      System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
      // The picker starts at the EnvPath folder; any result other than OK queues nothing.
      dialog.SelectedPath = FController.QueryOption("EnvPath");

      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
        FController.AddBackgroundAction(new VerifyReleaseAction(dialog.SelectedPath, FController));
      }
    }

    public string Name {
      get {
        return "Средства валидации релиза";
      }
    }

    public string Copyright {
      get {
        return "® Петров С.А., 1998-2017";
      }
    }

    public string Version {
      get {
        return BuildInfo.BuildId;
      }
    }

    public IEnumerable<string> Dependencies {
      get {
        // A new empty list on each call, so no other plug-ins are declared as required.
        return new List<string>();
      }
    }

    private void Connect(IIdeController controller, ILoggingStream log) {
      FInstance = this;
      FController = controller;

      InitializeMenu();
    }

    private void Disconnect() {
      FInstance = null;
      FController = null;
    }

    /// <summary>
    /// The icon name selects a .png resource in this plug-in's assembly through a pack URI, so
    /// "validaterelease" becomes component/validaterelease.png, shown 16 pixels tall.
    /// </summary>
    private static void CreateMenuItem(ItemCollection parent, string name, RoutedEventHandler handler, string icon) {
      MenuItem item = new MenuItem() {
        Header = name,
        Icon = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Plugins.ReleaseValidator;component/" + icon + ".png")), Height = 16 }
      };

      item.Click += handler;
      parent.Add(item);
    }

    private void InitializeMenu() {
      var tools = FController.QueryNamedMenuItem("Service");

      // The separator sets these entries apart from the items already in the menu.
      tools.Items.Add(new Separator());
      // The method group binds to the static overload that matches RoutedEventHandler, not to the
      // parameterless instance method of the same name.
      CreateMenuItem(tools.Items, "Валидация релиза", ValidateCurrentRelease, "validaterelease");
      CreateMenuItem(tools.Items, "Валидация релиза в указанной папки", ValidateRelease, "validatereleasefolder");
    }

    private static void ValidateCurrentRelease(object sender, RoutedEventArgs e) {
      FInstance.ValidateCurrentRelease();
    }

    private static void ValidateRelease(object sender, RoutedEventArgs e) {
      FInstance.ValidateRelease();
    }

    public void Unload() {
      Disconnect();
    }

    public MetaTextLine QueryChangesLog() {
      // Parsed from an embedded resource found by its full manifest name.
      return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.ReleaseValidator.MetaText.changelog", Terminator.Instance);
    }

    public MetaTextLine QuerySettingsDescriptor() {
      return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.ReleaseValidator.MetaText.settings", Terminator.Instance);
    }
  }
}
