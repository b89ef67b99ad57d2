/*
 * Dialog that asks for a component name and a goal id to check out. Its properties read and write
 * the KeyValue of nodes with the same names in an embedded MetaText descriptor.
 */
namespace Zalnovel.Ide.Plugins.WorkspaceManagement.Dialogs {

    using System.Reflection;

    using Zalnovel.Dialogs;
    using Zalnovel.Model;

    internal class DownloadComponent : DescriptorEditor {

        public DownloadComponent()
            : base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.WorkspaceManagement.MetaText.downloadcomponent.dialog", "Скачать компонент", "Укажите имя компонента и номер цели для его импорта в вашу рабочую копию", 600, 450) {
        }

        /// <summary>
        /// Holds the goal id, which PlugIn.DownloadComponent does not prefill.
        /// </summary>
        public string Id {
            get { return FData.QueryNode("Id").KeyValue; }
            set { FData.QueryNode("Id").KeyValue = value; }
        }

        public string ComponentName {
            get { return FData.QueryNode("ComponentName").KeyValue; }
            set { FData.QueryNode("ComponentName").KeyValue = value; }
        }
    }

}
