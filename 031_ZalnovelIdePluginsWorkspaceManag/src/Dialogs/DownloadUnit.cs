/*
 * Dialog that asks for a unit name, an optional protocol name and a goal id to check out, backed
 * by nodes of an embedded MetaText descriptor.
 */
namespace Zalnovel.Ide.Plugins.WorkspaceManagement.Dialogs {

    using System.Reflection;

    using Zalnovel.Dialogs;
    using Zalnovel.Model;

    internal class DownloadUnit : DescriptorEditor {

        public DownloadUnit()
            : base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.WorkspaceManagement.MetaText.downloadunit.dialog", "Скачать модуль", "Укажите имя модуля и номер цели для его импорта в вашу рабочую копию", 600, 450) {
        }

        public string Id {
            get { return FData.QueryNode("Id").KeyValue; }
            set { FData.QueryNode("Id").KeyValue = value; }
        }

        /// <summary>
        /// The property names differ from their nodes: this property reads UnitName, and
        /// ProtocolComponentName reads ProtocolName.
        /// </summary>
        public string UnitComponentName {
            get { return FData.QueryNode("UnitName").KeyValue; }
            set { FData.QueryNode("UnitName").KeyValue = value; }
        }

        public string ProtocolComponentName {
            get { return FData.QueryNode("ProtocolName").KeyValue; }
            set { FData.QueryNode("ProtocolName").KeyValue = value; }
        }

        public bool CheckOutProtocol {
            // Compared exactly with "True"; any other value means the protocol is not checked out.
            get { return FData.QueryNode("CheckOutProtocol").KeyValue == "True"; }
        }
    }

}
