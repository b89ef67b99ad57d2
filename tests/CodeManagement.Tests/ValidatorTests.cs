/*
 * Tests the code-management validators against a workspace that is written once into a random temp
 * folder. Static field initializers and the static constructor write the Kernel module with its
 * protocol, and the Pump module with its descriptor, state machine, handlers and DSL template.
 * They then load the folder into the static WorkspaceData. Check validates a valid text the way
 * the editor does and expects no message, then swaps one line for a mistake and expects exactly
 * one message with the given code on that line. Other tests run a message's quick fix on a
 * LinesController and compare the edited text.
 */
using System.IO;
using System.Linq;
using System.Text;
using Core.Tests;
using Xunit;
using Zalnovel.Ai.Validator;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Plugins.CodeManagement;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace CodeManagement.Tests
{
    public class ValidatorTests
    {
        // WorkspaceData is static: one workspace with the Kernel module and its protocol, and the
        // Pump unit whose sources the tests validate.
        static readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Every file that Write creates lands under this folder, whose last parts repeat the
        /// component and goal that component.config declares.
        /// </summary>
        static readonly string Component = Path.Combine(Root, "Eldavel", "Kernel", "x64");
        /// <summary>
        /// This is the valid Pump descriptor: it depends on Eldavel.Kernel, needs a kernel
        /// connection of that type and has an optional int property Rate. The tests break it by
        /// emptying Rate's type, adding links, removing Description or renaming the
        /// Eldavel.Pump.utc container.
        /// </summary>
        const string ModuleText = "<root> : Kernel\\Modules\nEldavel.Pump\n  Description : Pump\n  Module : Eldavel.Pump.utc\n  Generations : {1}\n  Dependencies\n    Eldavel.Kernel\n" +
            "  Connections\n    kernel : mandatory\n      Type\n        Eldavel.Kernel\n  Properties\n    Rate : optional\n      Type : int\n";
        /// <summary>
        /// OnPing is the handler named by the Pump machine's only transition; its step uses the
        /// Start timer template with &lt;kernel&gt; and &lt;Rate&gt; as arguments.
        /// </summary>
        const string HandlersText = "<root> : Kernel\\Handlers\nPump\n  OnPing\n    Start timer\n      Unit : <kernel>\n      Timeout : <Rate>\n";
        /// <summary>
        /// The arguments-count test rewrites Ping's "1 : 1" line, under which Id is the only
        /// argument, to "1 : 2".
        /// </summary>
        const string ProtocolText = "<root> : Kernel\\Protocols\nKernel : 12\n  Namespace : Eldavel\n  Generations : {1}\n" +
            "  Enumerations\n    Color | Цвет\n      1 : 2\n        Red : 1 | Красный\n        Green : 2 | Зеленый\n" +
            "  Messages\n    Ping : 5 | Запрос\n      1 : 1\n        Id : int | Номер\n";
        const string SchemeText = "<root> : Kernel\\Schemes\nStation\n  Instances\n    kernel : Eldavel.Kernel\n    pump : Eldavel.Pump\n      Properties\n        Rate : 10\n" +
            "  Links\n    1 : directed\n      From : pump\n      To : kernel\n      Role : kernel\n";
        /// <summary>
        /// Static field initializers run in text order before the static constructor body, so these
        /// three files already exist when it calls WorkspaceData.Load.
        /// </summary>
        static readonly string Module = Write("modules/Pump/module.utx", ModuleText);
        static readonly string Handlers = Write("modules/Pump/handlers.utx", HandlersText);
        static readonly string Dsl = Write("modules/Pump/Templates/timer.dsl",
            "Dsl : Start timer\nHeader\n  Unit\n  Timeout : 1000\nTemplate\n  Send : <Unit>\n    Kernel.StartTimer : 1\n      Timeout : <Timeout>\n");

        static ValidatorTests()
        {
            Write("component.config", "Component : Eldavel.Kernel\nGoal : x64\n");
            Write("modules/Kernel/module.utx", "<root> : Kernel\\Modules\nEldavel.Kernel\n  Properties\n    Port : mandatory\n      Type : int\n");
            Write("modules/Kernel/protocol.utx", ProtocolText);
            Write("modules/Pump/Pump.utx", "<root> : Kernel\\StateMachines\nPump\n  States\n    Idle\n      Transitions\n        Kernel.Ping : Idle\n          Handler : OnPing\n");
            // This runs after every file is written. Log drops load messages, so a broken file
            // shows up only as a failing assertion.
            WorkspaceData.Load(null, Root, new Log());
            // As the plug-in registers it when it loads.
            QuickFixFactory.Register("AddDescriptionQuickFix", new Zalnovel.Refactoring.QuickFixFactory<Zalnovel.Ide.Plugins.CodeManagement.QuickFixes.AddDescriptionQuickFix>());
        }

        class Log : ILoggingStream
        {
            public void RegisterMessage(Severity s, string message) { }
        }

        static string Write(string relative, string text)
        {
            var file = Path.Combine(Component, relative.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text, Encoding.GetEncoding(1251));
            return file;
        }

        /// <summary>Validates the text as the editor does with the named file; returns the messages.</summary>
        static RecordingStream Validate(DeclarativeValidator validator, string file, string text)
        {
            var log = new RecordingStream();
            validator.FileName = file;
            // The text is split on '\n' only, and one log receives both parse and validation
            // messages, so a parse error also counts against the expected messages.
            validator.ValidateRoot(MetaTextParser.Parse(text.Split('\n'), log), log);
            return log;
        }

        /// <summary>The valid text gives no message; with the mistake, one coded error on its first changed line.</summary>
        static void Check(DeclarativeValidator validator, string file, string text, string line, string mistake, string code)
        {
            Assert.Empty(Validate(validator, file, text).Messages);
            var wrong = text.Replace(line, mistake);
            var log = Validate(validator, file, wrong);
            // Zip stops at the shorter text, so index is the first differing character, or the
            // shorter length when the mistake only appends. Counting the newlines before it gives
            // the zero-based line: 13 for "      Type : int\n" in ModuleText. Replace changes
            // every occurrence, so the replaced line should occur only once.
            var index = text.Zip(wrong, (a, b) => a == b).TakeWhile(x => x).Count();
            index = text.Substring(0, index).Count(c => c == '\n');
            Assert.Equal(new[] { index }, log.Messages.Select(m => m.Line));
            Assert.StartsWith(code + " ", log.Messages[0].Message);
        }

        [Fact]
        public void ModuleDescriptor_ReportsEmptyPropertyType()
        {
            Check(new ModuleDescriptorValidator(), Module, ModuleText, "      Type : int\n", "      Type :\n", "E05000011");
            // A link key given twice, or a role that is not a pattern, is reported.
            var links = ModuleText.Replace("  Properties\n", "  Links\n    up\n      Role : kernel\n    up\n      Role : kernel\n    down\n      Role : (\n  Properties\n");
            Assert.Equal(new[] { (14, "E05000021"), (17, "E05000022") }, Validate(new ModuleDescriptorValidator(), Module, links).Messages.Select(m => (m.Line, m.Message.Substring(0, 9))));
        }

        [Fact]
        public void Protocol_ReportsWrongArgumentsCount()
        {
            var file = Path.Combine(Component, "modules", "Kernel", "protocol.utx");
            Check(new ProtocolValidator(), file, ProtocolText, "      1 : 1\n", "      1 : 2\n", "E03000003");
            // Without a Generations line no generation is declared, and the check goes on.
            var log = Validate(new ProtocolValidator(), file, ProtocolText.Replace("  Generations : {1}\n", ""));
            Assert.Equal(new[] { "E03000008", "E03000011", "E03000011" }, log.Messages.Select(m => m.Message.Substring(0, 9)));
        }

        [Fact]
        public void Scheme_ReportsUnknownModule()
        {
            Check(new SchemeValidator(), Path.Combine(Component, "modules", "Pump", "scheme.utx"), SchemeText, "    pump : Eldavel.Pump\n", "    pump : Eldavel.Pumps\n", "E09000014");
        }

        [Fact]
        public void Handlers_ReportsUnknownInstruction()
        {
            // The mistake only appends a Jump line after Timeout, so the expected line is 6, the
            // number of newlines in HandlersText.
            Check(new HandlersValidator(), Handlers, HandlersText, "      Timeout : <Rate>\n", "      Timeout : <Rate>\n    Jump\n", "E08000003");
            // A handler that the machine gains has no section here, and is no longer missing once
            // the machine drops it again.
            var machine = Path.Combine(Component, "modules", "Pump", "Pump.utx");
            var text = File.ReadAllText(machine);
            var validator = new HandlersValidator();
            // The validator is reused. With an extra OnStop transition in the machine it reports
            // one E08000050. After the file is restored and its write time set a minute ahead, the
            // same validator reports nothing, so it reads the machine again once that time
            // changes.
            File.WriteAllText(machine, text + "        Kernel.Stop : Idle\n          Handler : OnStop\n");
            Assert.StartsWith("E08000050 ", Assert.Single(Validate(validator, Handlers, HandlersText).Messages).Message);
            File.WriteAllText(machine, text);
            File.SetLastWriteTime(machine, System.DateTime.Now.AddMinutes(1));
            Assert.Empty(Validate(validator, Handlers, HandlersText).Messages);
        }

        [Fact]
        public void ContainerNameFix_WritesExpectedName()
        {
            // A container named Pump.dll gives E05000020, and its quick fix writes
            // Eldavel.Pump.utc back, restoring ModuleText exactly.
            var text = ModuleText.Replace("Eldavel.Pump.utc", "Pump.dll");
            var log = Validate(new ModuleDescriptorValidator(), Module, text);
            var message = Assert.Single(log.Messages);
            Assert.StartsWith("E05000020 ", message.Message);
            var controller = new LinesController(text);
            message.Fixes[0].Run(controller);
            Assert.Equal(ModuleText, string.Join("\n", controller.Text));
        }

        [Fact]
        public void MissingDescription_IsWarnedAndFixed()
        {
            // Without Description the only message is a warning. Its quick fix inserts the key
            // back in its place with an empty value.
            var text = ModuleText.Replace("  Description : Pump\n", "");
            var log = Validate(new ModuleDescriptorValidator(), Module, text);
            var message = Assert.Single(log.Messages);
            Assert.StartsWith("W05000004 ", message.Message);
            var controller = new LinesController(text);
            message.Fixes[0].Run(controller);
            Assert.Equal(ModuleText.Replace("Description : Pump", "Description : "), string.Join("\n", controller.Text));
        }

        [Fact]
        public void DslTemplate_ExpandsArgumentsAndDefaults()
        {
            // The Header lists Unit without a default and Timeout with the default 1000. The use
            // gives only Unit, so <Unit> becomes <kernel> and <Timeout> becomes 1000.
            var t = DslTemplate.Load(Dsl);
            Assert.True(t.IsApplicable("Start timer", null));
            var use = MetaTextParser.Parse(new[] { "Start timer", "  Unit : <kernel>" }, null).Nodes[0];
            // The use is hung under a blank line so that Transform's output can be read back from
            // that line's Nodes.
            var expanded = new MetaTextLine(0, "");
            use.Parent = expanded;
            t.Transform(use, null);
            Assert.Equal("Send : <kernel>\n  Kernel.StartTimer : 1\n    Timeout : 1000\n", string.Concat(expanded.Nodes.Select(n => n.Serialize())).Replace("\r", ""));
        }
    }
}
