/*
 * Adds a requirements panel to the IDE and fills it from the workspace. Load stores the controller
 * and reads the "Workspace" option. It then builds a docked panel holding a RequirementsTree,
 * registers that panel with the controller, and tells the tree to load requirements from the
 * Products\Requirements subfolder. LoadRequirementsPanel must run before the tree is loaded,
 * because it is what creates the FEditor instance that Load then uses.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Meta;
using Zalnovel.Parsing;
using Zalnovel.Model;
using System.Reflection;

namespace Zalnovel.Ide.Plugins.RequirementsManagement
{
    public class PlugIn : IIdePlugIn
    {
        /// <summary>
        /// Set to the loaded plugin in Load and reset to null in Unload.
        /// </summary>
        private static PlugIn FInstance;
        private IIdeController FController;
        private string FRoot;
        /// <summary>
        /// Created by LoadRequirementsPanel; Load calls LoadRequirements on it, so the panel has to
        /// be built first.
        /// </summary>
        private RequirementsTree FEditor;

        public string Name
        {
            get { return "Консоль управления требованиями"; }
        }

        public string Copyright
        {
            get { return "® Иванов П.С., 2015-2016"; }
        }

        public string Version
        {
            get { return BuildInfo.BuildId; }
        }

        public IEnumerable<string> Dependencies
        {
            // A new empty list on each call, meaning the plugin declares no dependencies.
            get { return new List<string>(); }
        }

        public void Load(IIdeController controller, ILoggingStream log)
        {
            FInstance = this;
            FController = controller;
            // Holds the raw workspace path until the requirements subfolder is appended below.
            FRoot = controller.QueryOption("Workspace");

            var lContainer = LoadRequirementsPanel(log);
            controller.AddPanel("Управление продуктами|Управление требованиями", lContainer, true);

            // For example, a workspace of C:\Work gives C:\Work\Products\Requirements as the root
            // that the tree loads and watches.
            FRoot += "\\Products\\Requirements";

            log.RegisterMessage(Severity.Info, "Загрузка требований");
            FEditor.LoadRequirements(FRoot, controller);
        }
        
        public LayoutAnchorable LoadRequirementsPanel(ILoggingStream log)
        {
            var lContainer = new LayoutAnchorable();
            lContainer.Title = "Требования";

            // The pack URI points to goal.png compiled as a resource into this plugin's assembly.
            var lIcon = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Plugins.RequirementsManagement;component/goal.png"));
            lContainer.IconSource = lIcon;

            FEditor = new RequirementsTree();
            lContainer.Content = FEditor;

            return lContainer;
        }

        public void Unload()
        {
            FInstance = null;
        }

        public MetaTextLine QueryChangesLog()
        {
            return null;
        }

        public string QuerySplashImage()
        {
            return string.Empty;
        }

        public MetaTextLine QuerySettingsDescriptor()
        {
            // Parses the settings description from a manifest resource embedded in the executing
            // assembly.
            return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.RequirementsManagement.MetaText.settings", Terminator.Instance);
        }
    }
}
