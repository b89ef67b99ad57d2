/*
 * Connects the workspace console to the IDE. Load adds a Component item under the Create menu,
 * Component and Module items under Download, and a docked panel that holds the workspace tree.
 * Menu clicks reach static handlers, which forward through the static FInstance to instance
 * methods. Those methods show a dialog and, when it is confirmed, queue background actions on the
 * controller. Load sets FInstance and Unload clears it, so the handlers and PlugIn.Instance work
 * only between those two calls.
 */
namespace Zalnovel.Ide.Plugins.WorkspaceManagement {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    using Zalnovel.Diagnostics;
    using Zalnovel.Docking.Layout;
    using Zalnovel.Ide.Core;
    using Zalnovel.Ide.Plugins.ProjectMetaData;
    using Zalnovel.Model;
    using Zalnovel.Parsing;
    using Zalnovel.Ide.Plugins.TaskManagement;
    using Zalnovel.Ide.Plugins.TaskManagement.Actions;

    public class PlugIn : IIdePlugIn {

        /// <summary>
        /// Static so that the static click handlers and TreeViewItemBehavior can reach the loaded
        /// plugin.
        /// </summary>
        private static PlugIn FInstance;
        private IIdeController FController;
        private ITaskManager FTaskManager;

        readonly WorkspaceTree FWorkspaceTree = new WorkspaceTree();

        public string Name {
            get { return "Консоль управления рабочим пространством"; }
        }

        public string Copyright {
            get { return "® Петров А.В., 2013-2016"; }
        }

        public string Version {
            get { return BuildInfo.BuildId; }
        }

        public IEnumerable<string> Dependencies {
            get { return new List<string> { "Zalnovel.Ide.Plugins.ProjectMetaData", "Zalnovel.Ide.Plugins.TaskManagement" }; }
        }

        public void Load(IIdeController controller, ILoggingStream log) {
            FInstance = this;
            FController = controller;

            // Obtained with as, so it is null if the named plugin does not implement ITaskManager.
            FTaskManager = controller.QueryPlugin("Zalnovel.Ide.Plugins.TaskManagement") as ITaskManager;

            MenuItem create = controller.QueryNamedMenuItem("Create");
            create.Items.Add(new Separator());
            // The delegate binds the static CreateComponent overload, whose signature matches
            // RoutedEventHandler, not the parameterless instance method.
            CreateMenuItem(create.Items, "Компонент", new RoutedEventHandler(CreateComponent), "component");

			MenuItem download = controller.QueryNamedMenuItem("Download");
			CreateMenuItem(download.Items, "Компонент", new RoutedEventHandler(DownloadComponent), "downloadcomponent");
			CreateMenuItem(download.Items, "Модуль", new RoutedEventHandler(DownloadUnit), "downloadunit");

            LayoutAnchorable workspaceTree = LoadToolPanel(log, "Рабочее пространство", "explorer", FWorkspaceTree);
            controller.AddPanel("Разработка|Тестирование", workspaceTree, true);
            FWorkspaceTree.Load();
        }

        public void Unload() {
            FInstance = null;
        }

        public WorkspaceTree WorkspaceTree {
            get { return FWorkspaceTree; }
        }

        public static PlugIn Instance {
            get { return FInstance; }
        }

        private void CreateComponent() {
            var dialog = new Dialogs.AddComponent();
            // The goal id is prefilled from the task manager, and the Id the dialog holds when it
            // closes is passed to both actions.
            dialog.Id = FTaskManager.CreateNewGoalId();
            if (dialog.ShowDialog()) {
                FController.AddBackgroundAction(new CreateComponentAction(dialog.ComponentName, dialog.Id, FController));
                // Documentation pages are queued after the component action, with the same name
                // and goal id.
                if (dialog.MakeDocumentation) FController.AddBackgroundAction(new CreateDocumentationPagesAction(dialog.ComponentName, dialog.Id, FController));
            }
        }

		private void DownloadComponent() {
			var dialog = new Dialogs.DownloadComponent();
			// Unlike CreateComponent, this does not prefill a goal id, so Id is whatever the
			// dialog holds when it is confirmed.
			if (dialog.ShowDialog()) {
				FController.AddBackgroundAction(new Zalnovel.Ide.Plugins.WorkspaceManagement.Actions.CheckoutComponentAction(dialog.ComponentName, dialog.Id, FController));
			}
		}

		private void DownloadUnit() {
			var dialog = new Dialogs.DownloadUnit();
			if (dialog.ShowDialog()) {
				// The unit and, if requested, its protocol are checked out as two separate
				// actions, queued in that order under the same goal id.
				FController.AddBackgroundAction(new Zalnovel.Ide.Plugins.WorkspaceManagement.Actions.CheckoutComponentAction(dialog.UnitComponentName, dialog.Id, FController));
				if (dialog.CheckOutProtocol) FController.AddBackgroundAction(new Zalnovel.Ide.Plugins.WorkspaceManagement.Actions.CheckoutComponentAction(dialog.ProtocolComponentName, dialog.Id, FController));
			}
		}

		/// <summary>
		/// The click handlers depend on FInstance being set, which means Load must already have
		/// run.
		/// </summary>
		private static void CreateComponent(object sender, RoutedEventArgs e) {
            FInstance.CreateComponent();
        }

		private static void DownloadComponent(object sender, RoutedEventArgs e) {
			FInstance.DownloadComponent();
		}

		private static void DownloadUnit(object sender, RoutedEventArgs e) {
			FInstance.DownloadUnit();
		}

        public static void CreateMenuItem(ItemCollection parent, string name, RoutedEventHandler handler, string icon)
        {
            var item = new MenuItem
            {
                Header = name,
                Icon = new Image
                {
                    Source = new BitmapImage(new Uri(@"pack://application:,,,/Zalnovel.Ide.Plugins.WorkspaceManagement;component/" + icon + ".png")),
                    Height = 16,
                }
            };
            item.Click += handler;
            parent.Add(item);
        }

        /// <summary>
        /// Wraps content in a dockable anchorable titled caption, with the icon resolved the same
        /// way as in CreateMenuItem.
        /// </summary>
        public LayoutAnchorable LoadToolPanel(ILoggingStream log, string caption, string icon, object content)
        {
            var result = new LayoutAnchorable();
            result.Title = caption;
            var iconSource = new BitmapImage(new Uri(@"pack://application:,,,/Zalnovel.Ide.Plugins.WorkspaceManagement;component/" + icon + ".png"));
            result.IconSource = iconSource;
            result.Content = content;
            return result;
        }

        /// <summary>
        /// Parses the changelog, which is embedded as a MetaText resource in this assembly.
        /// </summary>
        public MetaTextLine QueryChangesLog() {
            return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.WorkspaceManagement.MetaText.changelog", Terminator.Instance);
        }

        public string QuerySplashImage() {
            return string.Empty;
        }

        /// <summary>
        /// Hands the call to the workspace tree, which reveals the node for filename.
        /// </summary>
        public void BringIntoView(string filename) {
            FWorkspaceTree.BringIntoView(filename);
        }

        public Zalnovel.Model.MetaTextLine QuerySettingsDescriptor() {
            return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.WorkspaceManagement.MetaText.settings", Terminator.Instance);
        }
    }
}
