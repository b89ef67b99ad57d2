/*
 * Dialog for creating a component, built from an embedded MetaText descriptor. Each property reads
 * or writes the KeyValue of the descriptor node with the matching name.
 */
namespace Zalnovel.Ide.Plugins.WorkspaceManagement.Dialogs {

    using System.Reflection;

    using Zalnovel.Dialogs;
    using Zalnovel.Model;

    public class AddComponent : DescriptorEditor {

        public AddComponent()
            : base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.WorkspaceManagement.MetaText.addcomponent.dialog", "Добавить компонент", "Добавить новый компонент", 600, 450) {
        }

        public string Id {
            get { return FData.QueryNode("Id").KeyValue; }
            set { FData.QueryNode("Id").KeyValue = value; }
        }

        public string ComponentName {
            get { return FData.QueryNode("ComponentName").KeyValue; }
            set { FData.QueryNode("ComponentName").KeyValue = value; }
        }

        public bool MakeDocumentation {
            // True only for the exact text "True", so "true", any other text or null give false.
            get { return FData.QueryNode("MakeDocumentation").KeyValue == "True"; }
        }
    }

}
