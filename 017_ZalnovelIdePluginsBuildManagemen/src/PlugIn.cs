/*
 * Registers a plug-in that maps the "buildconfig" editing handler to a factory for
 * BuildConfigEditor. Each editor has one fixed document page showing its own BuildConfiguration
 * view, and it hands that view the file name to edit. The plug-in declares no dependencies,
 * changes log, splash image or settings, and reports its assembly version.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.BuildManagement
{
    /// <summary>
    /// Opens the workspace's build.config items (icon "buildconfig.png") in BuildConfiguration.
    /// </summary>
    public class PlugIn : IIdePlugIn
    {
        public string Name
        {
            get { return "Редактор конфигурации сборки"; }
        }

        public string Copyright
        {
            get { return string.Empty; }
        }

        public string Version
        {
            // GetExecutingAssembly is this plug-in's own assembly, so the version follows its
            // build.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public IEnumerable<string> Dependencies
        {
            get { return new List<string>(); }
        }

        public void Load(IIdeController controller, ILoggingStream log)
        {
            controller.RegisterEditingHandler("buildconfig", EditorFactory<BuildConfigEditor>.Instance);
        }

        public void Unload()
        {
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
            return null;
        }
    }

    public class BuildConfigEditor : DocumentEditor
    {
        private readonly BuildConfiguration FView = new BuildConfiguration();

        public BuildConfigEditor(IIdeController controller) : base(controller)
        {
            // The page is added in the constructor and cannot be closed on its own, so the editor
            // always shows exactly this view.
            Page.AddDocument(new LayoutDocument { Title = "Конфигурация сборки", Content = FView, CanClose = false });
        }

        protected override void LoadFile(string name, Encoding encoding)
        {
            // The view opens the file itself from its name; the encoding is not passed on.
            FView.Edit(name);
        }
    }
}
