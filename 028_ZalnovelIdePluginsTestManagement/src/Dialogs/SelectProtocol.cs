/*
 * A descriptor editor over the embedded "selectprotocol.dialog" resource, sized 600 by 300. The
 * protocol and its check flag are read from and written to the FData nodes of the same names.
 */
namespace Zalnovel.Ide.Plugins.TestManagement.Dialogs {

    using System.Reflection;

    using Zalnovel.Dialogs;

    /// <summary>
    /// The protocol the standard test procedures are generated for.
    /// </summary>
    public class SelectProtocol : DescriptorEditor {

        public SelectProtocol()
            : base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TestManagement.MetaText.selectprotocol.dialog", "Генерировать стандартные процедуры", "Укажите протокол тестируемого модуля", 600, 300) {
        }

        public string Protocol {
            get { return FData.QueryNode("Protocol").KeyValue; }
            set { FData.QueryNode("Protocol").KeyValue = value; }
        }

        public bool CheckProtocol {
            // Only the exact "True" that bool.ToString writes reads as true.
            get { return FData.QueryNode("CheckProtocol").KeyValue == "True"; }
            set { FData.QueryNode("CheckProtocol").KeyValue = value.ToString(); }
        }
    }

}
