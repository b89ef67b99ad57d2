/*
 * Wraps a descriptor editor built from the embedded "addautomatictest.dialog" resource, sized 600
 * by 450, and exposes its fields as typed properties. Each property reads or writes the KeyValue
 * of the FData node with the same name. Flags are stored as text: bool.ToString writes "True" or
 * "False". Generation, the interceptor fields and IncludeCommonInterceptor have no setter, so
 * callers can only read them, after the dialog has been filled in.
 */
namespace Zalnovel.Ide.Plugins.TestManagement.Dialogs {

    using System.Reflection;

    using Zalnovel.Dialogs;

    /// <summary>
    /// The options of the generated test skeletons: the tested module and its protocol, and the
    /// interceptors the success start test installs.
    /// </summary>
    public class AddAutomaticTest : DescriptorEditor {

        public AddAutomaticTest()
            : base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TestManagement.MetaText.addautomatictest.dialog", "Создать заготовки тестов", "Укажите тестируемый модуль и его протокол", 600, 450) {
        }

        public string Module {
            get { return FData.QueryNode("Module").KeyValue; }
            set { FData.QueryNode("Module").KeyValue = value; }
        }

        public bool IncludeModule {
            // Only the exact text "True" reads as true. Any other value, including "true" in lower
            // case, reads as false.
            get { return FData.QueryNode("IncludeModule").KeyValue == "True"; }
            set { FData.QueryNode("IncludeModule").KeyValue = value.ToString(); }
        }

        public string Generation {
            get { return FData.QueryNode("Generation").KeyValue; }
        }

        public string Protocol {
            get { return FData.QueryNode("Protocol").KeyValue; }
            set { FData.QueryNode("Protocol").KeyValue = value; }
        }

        public bool CheckProtocol {
            get { return FData.QueryNode("CheckProtocol").KeyValue == "True"; }
            set { FData.QueryNode("CheckProtocol").KeyValue = value.ToString(); }
        }

        public bool IncludeInterceptor {
            get { return FData.QueryNode("IncludeInterceptor").KeyValue == "True"; }
        }

        public string Interceptor {
            get { return FData.QueryNode("Interceptor").KeyValue; }
        }

        public bool IncludeCommonInterceptor {
            get { return FData.QueryNode("IncludeCommonInterceptor").KeyValue == "True"; }
        }
    }

}
