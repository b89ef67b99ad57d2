/*
 * Plugs code-management tools into the IDE. Load saves the controller and a static instance, adds
 * Service-menu commands, registers an editor factory for each of seven document type keys plus one
 * quick fix, and docks a protocols tree panel. Editors and menu handlers reach the plugin through
 * the static Instance and call its internal methods. Most of those methods wrap a file name in a
 * background action and queue it on the controller. DrawProtocol and DrawHandlers fill the
 * controller's Observer tree from parsed MetaTextLine nodes. Load must run before any of these,
 * since they all use the controller saved by Connect, and Unload clears both references.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using Zalnovel.Ide.Plugins.CodeManagement.Actions;
    using Zalnovel.Ide.Plugins.ProjectMetaData;
    using Zalnovel.Controls.FastColoredTextBox;
    using Zalnovel.Docking.Layout;
    using Zalnovel.Ide.Core;
    using Zalnovel.Ide.Plugins.WorkspaceManagement;
    using Zalnovel.Diagnostics;
    using Zalnovel.Model;
    using Zalnovel.Meta;
    using Zalnovel.Parsing;

    public class PlugIn : IIdePlugIn
    {
        /// <summary>
        /// Tree control shown in the protocols panel; it is replaced by a new one each time
        /// LoadProtocolsPanel runs.
        /// </summary>
        private ProtocolsTree FEditor;

        /// <summary>
        /// Set by Connect and cleared by Disconnect. The static menu handlers and the editors reach
        /// the plugin only through this field, so they throw a null reference if called before Load
        /// or after Unload.
        /// </summary>
        private static PlugIn FInstance;

        /// <summary>
        /// Controller captured at Load; every queued action and every Observer call goes through
        /// it.
        /// </summary>
        private IIdeController FController;

        public void Load(IIdeController controller, ILoggingStream log)
        {
            // Connect must come first: it stores FController, and InitializeMenu inside it already
            // needs FController to find the Service menu.
            Connect(controller, log);

            log.RegisterMessage(Severity.Normal, "Регистрация редакторов");

            // Each call maps a document type key to a singleton factory for the matching editor
            // class; seven keys are registered here.
            controller.RegisterEditingHandler("moduledescriptor", EditorFactory<ModuleDescriptorEditor>.Instance);
            controller.RegisterEditingHandler("dataformatspecification", EditorFactory<DataFormatSpecificationEditor>.Instance);
            controller.RegisterEditingHandler("handlers", EditorFactory<HandlersEditor>.Instance);
            controller.RegisterEditingHandler("statemachine", EditorFactory<StateMachineEditor>.Instance);
            controller.RegisterEditingHandler("watermark", EditorFactory<WatermarkEditor>.Instance);
            controller.RegisterEditingHandler("protocol", EditorFactory<ProtocolEditor>.Instance);
            controller.RegisterEditingHandler("scheme", EditorFactory<SchemeEditor>.Instance);

            log.RegisterMessage(Severity.Normal, "Регистрация автоматических исправлений");

            // Registers the quick fix with the validator's factory registry under the name
            // AddDescriptionQuickFix.
            Zalnovel.Ai.Validator.QuickFixFactory.Register("AddDescriptionQuickFix", new Zalnovel.Refactoring.QuickFixFactory<QuickFixes.AddDescriptionQuickFix>());

            log.RegisterMessage(Severity.Normal, "Загрузка панели протоколов");

            // The panel is fully built, with its tree already loaded, before it is handed to the
            // controller.
            LayoutAnchorable panel = LoadProtocolsPanel(log);

            controller.AddPanel("Разработка", panel, true);
        }

        /// <summary>
        /// Builds a new dockable panel each call. The icon comes from a pack URI into this
        /// assembly's resources, and a fresh ProtocolsTree is loaded before it becomes the panel
        /// content, so FEditor always refers to the most recent panel's tree.
        /// </summary>
        public LayoutAnchorable LoadProtocolsPanel(ILoggingStream log)
        {
            LayoutAnchorable panel = new LayoutAnchorable();
            panel.Title = "Протоколы";
            BitmapImage image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/protocol.png"));
            panel.IconSource = image;
            FEditor = new ProtocolsTree();
            FEditor.Load();
            panel.Content = FEditor;
            return panel;
        }

        /// <summary>
        /// Always returns an empty string rather than an image path.
        /// </summary>
        public string QuerySplashImage()
        {
            return string.Empty;
        }

        public static PlugIn Instance
        {
            get { return FInstance; }
        }

        /// <summary>
        /// Adds three top-level sections in a fixed order: enumerations, flags, messages. Each
        /// section is added even when its child node is missing, and then stays empty, untagged and
        /// collapsed. When the node exists, the section's Tag holds the node and each child becomes
        /// an entry built from its Index, the constant 4 and its Key, and the section is expanded.
        /// Example: two Enumerations children and no Flags node give an expanded section with two
        /// enum entries plus an empty Флаги section.
        /// </summary>
        internal void DrawProtocol(MetaTextLine protocol)
        {
            TreeViewItem enums = FController.Observer.AddSection(0, 0, "pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/folder.png", "Перечислимые типы");

            MetaTextLine nodes = protocol.QueryNode("Enumerations");

            if (nodes != null)
            {
                enums.Tag = nodes;

                foreach (var item in nodes.Nodes)
                {
                    MetaTextLine mtl = item;
                    FController.Observer.AddSection(enums.Items, mtl.Index, 4, "pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/enum.png", mtl.Key);
                }

                enums.IsExpanded = true;
            }

            TreeViewItem flags = FController.Observer.AddSection(0, 0, "pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/folder.png", "Флаги");

            MetaTextLine snodes = protocol.QueryNode("Flags");

            if (snodes != null)
            {
                flags.Tag = snodes;

                foreach (var item in snodes.Nodes)
                {
                    MetaTextLine mtl = item;
                    FController.Observer.AddSection(flags.Items, mtl.Index, 4, "pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/flag.png", mtl.Key);
                }

                flags.IsExpanded = true;
            }

            TreeViewItem messages = FController.Observer.AddSection(0, 0, "pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/folder.png", "Сообщения");

            MetaTextLine nnodes = protocol.QueryNode("Messages");

            if (nnodes != null)
            {
                messages.Tag = nnodes;

                foreach (MetaTextLine item in nnodes.Nodes)
                {
                    MetaTextLine mtl = item;
                    FController.Observer.AddSection(messages.Items, mtl.Index, 4, "pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/message.png", mtl.Key);
                }

                messages.IsExpanded = true;
            }
        }

        /// <summary>
        /// Adds one Обработчики section with an entry for every direct child of root, passing the
        /// constant 2 where DrawProtocol passes 4. Unlike DrawProtocol it sets no Tag and expands
        /// the section even when root has no children; root must not be null.
        /// </summary>
        internal void DrawHandlers(MetaTextLine root)
        {
            TreeViewItem enums = FController.Observer.AddSection(0, 0, "pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/folder.png", "Обработчики");

            foreach (MetaTextLine item in root.Nodes)
            {
                FController.Observer.AddSection(enums.Items, item.Index, 2, "pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/handler.png", item.Key);
            }

            enums.IsExpanded = true;
        }

        /// <summary>
        /// Upload methods do no upload themselves: each builds a background action from the file
        /// name and the controller and queues it on the controller.
        /// </summary>
        internal void UploadProtocol(string fileName)
        {
            FController.AddBackgroundAction(new UploadProtocolAction(fileName, this.FController));
        }

        internal void UploadModuleDescriptor(string fileName)
        {
            FController.AddBackgroundAction(new UploadModuleDescriptorAction(fileName, this.FController));
        }

        /// <summary>
        /// Queues the same UploadModuleDescriptorAction as UploadModuleDescriptor; this method and
        /// the Upload methods below differ only in name.
        /// </summary>
        internal void UploadStateMachine(string fileName)
        {
            FController.AddBackgroundAction(new UploadModuleDescriptorAction(fileName, this.FController));
        }

        internal void UploadDataFormatSpecification(string fileName)
        {
            FController.AddBackgroundAction(new UploadModuleDescriptorAction(fileName, this.FController));
        }

        internal void UploadDsl(string fileName)
        {
            FController.AddBackgroundAction(new UploadModuleDescriptorAction(fileName, this.FController));
        }

        internal void UploadHandlerTemplate(string fileName)
        {
            FController.AddBackgroundAction(new UploadModuleDescriptorAction(fileName, this.FController));
        }

        internal void UploadHandlers(string fileName)
        {
            FController.AddBackgroundAction(new UploadModuleDescriptorAction(fileName, this.FController));
        }

        internal void UploadScheme(string fileName)
        {
            FController.AddBackgroundAction(new UploadModuleDescriptorAction(fileName, this.FController));
        }

        internal void UploadSchemeTemplate(string fileName)
        {
            FController.AddBackgroundAction(new UploadModuleDescriptorAction(fileName, this.FController));
        }

        internal void UploadWatermark(string fileName)
        {
            FController.AddBackgroundAction(new UploadModuleDescriptorAction(fileName, this.FController));
        }

        /// <summary>
        /// Queues header generation on the controller; ProtocolEditor runs the same action through
        /// its own Run instead.
        /// </summary>
        internal void GenerateProtocolClick(string fileName)
        {
            FController.AddBackgroundAction(new GenerateHeaderAction(fileName, FController));
        }

        internal void CompileProtocolClick(string fileName)
        {
            FController.AddBackgroundAction(new CompileProtocolAction(fileName, FController));
        }

        internal void CompileAndPublishProtocolClick(string fileName)
        {
            FController.AddBackgroundAction(new CompileAndCopyProtocolAction(fileName, FController));
        }

        /// <summary>
        /// These four private methods back the Service menu items; they take no file name and only
        /// queue an action.
        /// </summary>
        private void UpdateProtocolsList()
        {
            FController.AddBackgroundAction(new UpdateProtocolsListAction(FController));
        }

        private void UpdateUnitsList()
        {
            FController.AddBackgroundAction(new UpdateUnitsListAction(FController));
        }

        private void UpdateUnitsDependencies()
        {
            FController.AddBackgroundAction(new UpdateUnitsDependenciesAction(FController));
        }

        private void ValidateProtocolCodes()
        {
            // Unlike the other actions, this one is constructed without the controller.
            FController.AddBackgroundAction(new ValidateProtocolCodesAction());
        }

        internal void ImportStateMachineClick(string path)
        {
            FController.AddBackgroundAction(new ImportStateMachineAction(path, FController));
        }

        #region Интерфейс IIdePlugIn

        public string Name
        {
            get { return "Средства разработки"; }
        }

        public string Copyright
        {
            get { return "® Петров А.В., 1998-2016"; }
        }

        public string Version
        {
            // Reported version is the build identifier, not the assembly version.
            get { return BuildInfo.BuildId; }
        }

        public System.Collections.Generic.IEnumerable<string> Dependencies
        {
            // A new list is built on every read; it names the ProjectMetaData plugin, whose static
            // Instance the editors call for Update and Commit.
            get { return new System.Collections.Generic.List<string>() { "Zalnovel.Ide.Plugins.ProjectMetaData" }; }
        }

        private void Connect(IIdeController controller, ILoggingStream log)
        {
            // Both fields are set before InitializeMenu, which reads FController.
            FInstance = this;
            FController = controller;

            InitializeMenu();
        }

        private void Disconnect()
        {
            FInstance = null;
            FController = null;
        }

        /// <summary>
        /// Builds a menu item with a 16-pixel-high icon from this assembly's resources. The icon
        /// argument is a bare name, so "uploadunits" resolves to component/uploadunits.png.
        /// </summary>
        private static void CreateMenuItem(ItemCollection parent, string name, RoutedEventHandler handler, string icon)
        {
            MenuItem item = new MenuItem();
            item.Header = name;

            item.Icon = new Image() { Source = new BitmapImage(new Uri(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/" + icon + ".png")), Height = 16 };
            item.Click += handler;

            parent.Add(item);
        }

        private void InitializeMenu()
        {
            MenuItem tools = FController.QueryNamedMenuItem("Service");

            // Separators set the added items apart from existing Service entries, and the three
            // list updates apart from the validation command.
            tools.Items.Add(new Separator());

            // Each static handler forwards to the same-named private instance method through
            // FInstance.
            CreateMenuItem(tools.Items, "Обновить список протоколов", PlugIn.UpdateProtocolsList, "uploadprotocols");
            CreateMenuItem(tools.Items, "Обновить список модулей", PlugIn.UpdateUnitsList, "uploadunits");
            CreateMenuItem(tools.Items, "Обновить описание зависимостей модулей", PlugIn.UpdateUnitsDependencies, "uploaddependencies");

            tools.Items.Add(new Separator());

            CreateMenuItem(tools.Items, "Валидация кодов протоколов", PlugIn.ValidateProtocolCodes, "validateprotocolcodes");
        }

        private static void UpdateProtocolsList(object sender, RoutedEventArgs e)
        {
            FInstance.UpdateProtocolsList();
        }

        private static void UpdateUnitsList(object sender, RoutedEventArgs e)
        {
            FInstance.UpdateUnitsList();
        }

        private static void UpdateUnitsDependencies(object sender, RoutedEventArgs e)
        {
            FInstance.UpdateUnitsDependencies();
        }

        private static void ValidateProtocolCodes(object sender, RoutedEventArgs e)
        {
            FInstance.ValidateProtocolCodes();
        }

        public void Unload()
        {
            // Only drops the static instance and the controller; after this, Instance returns
            // null.
            Disconnect();
        }

        public Zalnovel.Model.MetaTextLine QueryChangesLog()
        {
            // Parses an embedded resource of this assembly into a MetaTextLine tree. The string is
            // the manifest resource name, which includes the namespace path.
            return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.CodeManagement.MetaText.changelog", Terminator.Instance);
        }

        public MetaTextLine QuerySettingsDescriptor()
        {
            // Same parse as QueryChangesLog, over the settings resource.
            return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.CodeManagement.MetaText.settings", Terminator.Instance);
        }

        #endregion
    }
}
