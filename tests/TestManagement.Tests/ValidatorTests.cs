/*
 * Checks the automatic-test validators against a component written to a temp folder: a module, a
 * protocol with Ping and Pong, a checklist and an Include procedure, WaitPing. Validate writes
 * each script to disk, points the validator at it, loads the Include procedures and validates the
 * parsed text into a RecordingStream. Problems are compared as line and code pairs, with lines
 * counted from zero in the script text. Quick fixes run on a LinesController, and the tests check
 * the text they leave.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.TestManagement;
using Zalnovel.Ide.Plugins.TestManagement.Generators;
using Zalnovel.Ide.Plugins.TestManagement.QuickFixes;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace TestManagement.Tests
{
    public class ValidatorTests
    {
        // WorkspaceData is static, so the component is made and loaded once for all tests.
        static readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        static readonly string Component = Path.Combine(Root, "Eldavel", "Kernel", "x64");
        static readonly string Tests = Path.Combine(Component, "tests", "automatic");

        const string ValidScript =
            "Head\n  Name : t1\n  References\n    1 ; Запуск\nModules\n  unit : Eldavel.Kernel\nDatasets\n  Default\n    Id : 5\n" +
            "Script\n  10 : Send <unit>\n    Kernel.Ping : 1\n      Id : <Id>\n  20 : Call <WaitPing>\n    Unit : <unit>\n";

        /// <summary>
        /// Every file is written before WorkspaceData.Load, so the load sees the whole component.
        /// </summary>
        static ValidatorTests()
        {
            Write("component.config", "Component : Eldavel.Kernel\nGoal : x64\n");
            Write("modules/Kernel/module.utx", "<root> : Kernel\\Modules\nEldavel.Kernel\n");
            Write("modules/Kernel/protocol.utx", "<root> : Kernel\\Protocols\nKernel : 12\n  Namespace : Eldavel\n  Messages\n" +
                "    Ping : 5\n      1 : 1\n        Id : int\n        Count : int\n    Pong : 6\n      1 : 1\n        Ok : bool\n");
            Write("tests/automatic/checklist.utx", "1 : Запуск\n2 : Останов\n");
            Write("tests/automatic/Include/WaitPing.utx", "Procedure : WaitPing\n  Unit\nScript\n  10 : Receive <Unit>\n    Kernel.Ping : 1\n      Id : *\n");
            WorkspaceData.Load(null, Root, new Log());
        }

        static string Write(string relative, string text)
        {
            var file = Path.Combine(Component, relative.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Text goes to disk with CRLF line ends in code page 1251, while Validate parses the
            // same text split on LF, so line indices agree.
            File.WriteAllText(file, text.Replace("\n", "\r\n"), Encoding.GetEncoding(1251));
            return file;
        }

        /// <summary>Validates the script as the test editor does: with the procedures of its Include folder.</summary>
        static RecordingStream Validate(string name, string text, AutomaticTestValidator validator = null)
        {
            var file = Write("tests/automatic/" + name, text);
            validator = validator ?? new AutomaticTestValidator();
            var log = new RecordingStream { FileName = file };
            // FileName is set before IncludeRoot is read and before validation; the same validator
            // can be passed in again for another file.
            validator.FileName = file;
            validator.LoadProcedures(validator.IncludeRoot);
            validator.ValidateRoot(MetaTextParser.Parse(text.Split('\n'), log), log);
            return log;
        }

        [Fact]
        public void ValidScriptAndProcedure_GiveNoProblems()
        {
            Assert.Empty(Validate("t1.utx", ValidScript).Problems);
            var log = new RecordingStream();
            new AutomaticTestValidator().LoadAndValidateProcedures(Path.Combine(Tests, "Include"), log);
            Assert.Empty(log.Problems);
        }

        [Fact]
        public void Problems_ComeWithCodesAndWorkingQuickFixes()
        {
            var text = ValidScript + "  30 : Send <unit>\n    Kernel.Pang : 1\n  40 : Call <Missing>\n    Count : 2\n" +
                "  50 : Receive <unit>\n    Kernel.Ping : 1\n      Id : *\n";
            var log = Validate("t2.utx", text);
            Assert.Equal(new[] { "16 E00000010", "17 E00000038" }, log.Problems);

            // The missing procedure is written with the passed arguments as its parameters.
            log.Find("E00000038").Fixes.Single().Run(new LinesController(text));
            var procedure = MetaTextParser.ParseFile(Path.Combine(Tests, "Include", "Missing.utx"));
            Assert.Equal("Missing", procedure.QueryNode("Procedure").KeyValue);
            Assert.NotNull(procedure.QueryNode("Procedure").QueryNode("Count"));

            // The steps that repeat WaitPing become a call of it.
            var editor = new LinesController(text);
            var call = log.Find("W00000005");
            Assert.Equal(19, call.Line);
            Assert.IsType<QuickFixReplaceByProcCall>(call.Fixes.Single());
            call.Fixes.Single().Run(editor);
            Assert.Equal(new[] { "  50 : Call <WaitPing>", "    Unit : <unit>" }, editor.Text.Skip(19).Take(2));
            // Only the Pang problem is left: the earlier fix has already written Missing.utx, and
            // step 50 now calls WaitPing.
            Assert.Equal(new[] { "16 E00000010" }, Validate("t2.utx", editor.ToString()).Problems);
        }

        [Fact]
        public void StepChecks_ReportOnTheWrongLineAndFixIt()
        {
            var text = "Head\n  Name : t3\nModules\n  unit : Eldavel.Kernel\nDatasets\n  Default\n    Id : 5\nScript\n" +
                "  10 : ReceiveAsync\n    1\n      Kernel.Ping : 1\n  20 : ReceiveAsync <ReceiveFirst>\n    1\n      Kernel.Ping : 1\n" +
                "  30 : SetOption\n    DumpProcedureCalls : True\n    Colors : True\n  40 : Intercept <x>\n    Filter : Both\n      Kernel.Ping\n" +
                "  50 : Send <unit>\n    Kernel.Ping : 1\n      Id : <Id>\n        Count : 1\n";
            var log = Validate("t3.utx", text);
            // The lines are the unnamed ReceiveAsync at 8, Colors at 16, Filter : Both at 18 and
            // Count nested under Id at 23.
            Assert.Equal(new[] { "8 E00000023", "16 E00000070", "18 E00000028", "23 E00000014" }, log.Problems);

            var editor = new LinesController(text);
            // All three fixes go to one editor in turn, and none changes the count of lines, so
            // the later messages' line numbers still match.
            log.Find("E00000023").Fixes[1].Run(editor);
            log.Find("E00000028").Fixes[0].Run(editor);
            log.Find("E00000014").Fixes[0].Run(editor);
            Assert.Equal("  10 : ReceiveAsync <ReceiveFirst>", editor.Text[8]);
            Assert.Equal("    Filter : Include", editor.Text[18]);
            Assert.Equal("      Count : 1", editor.Text[23]);
            Assert.Equal((23, 6), (editor.CursorLine, editor.CursorColumn));
            // Colors is left as it was, so its problem remains.
            Assert.Equal(new[] { "16 E00000070" }, Validate("t3.utx", editor.ToString()).Problems);
        }

        [Fact]
        public void Validator_ForgetsTheModulesAndScriptOfThePreviousFile()
        {
            var validator = new AutomaticTestValidator();
            Validate("t1.utx", ValidScript, validator);
            var text = "Head\n  Name : t4\nDatasets\n  Default\n    Id : 5\nScript\n  10 : Send <unit>\n    Kernel.Ping : 1\n      Id : <Id>\n";
            Assert.Equal(new[] { "6 E00000052" }, Validate("t4.utx", text, validator).Problems);
            Assert.Equal(new[] { "0 E00000002" }, Validate("t5.utx", "Head\n  Name : t5\nDatasets\n  Default\n    Id : 5\n", validator).Problems);
        }

        [Fact]
        public void CheckListAndTestCaseValidators_ReportTheirCodes()
        {
            var log = new RecordingStream();
            new CheckListValidator().ValidateRoot(MetaTextParser.Parse("1 : Запуск\n  1.1 : Роли\n2 :\n", log), log);
            Assert.Equal(new[] { "2 E00000032" }, log.Problems);
            log = new RecordingStream();
            new TestCaseValidator().ValidateRoot(MetaTextParser.Parse("TC-0000001 : Оплата\n  Tags : x64\n  Steps\n    01 : Вставить карту\nTC-0000002 : Возврат\n", log), log);
            Assert.Equal(new[] { "4 E00000002" }, log.Problems);
        }

        [Fact]
        public void ScriptGenerator_WritesProcedureOfAProtocolMessage()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Root, "Generated")).FullName;
            ScriptGenerator.CreateProcedureWithStateChange(Component, dir, "Kernel", "Ping", "Kernel");
            var procedure = ProcedureDescriptor.Load(Path.Combine(dir, "ControlPing.utx"));
            // The generated procedure takes its fixed arguments first, then the fields of Ping in
            // protocol order.
            Assert.Equal(new[] { "Unit", "Generation", "Kernel", "Activator", "Machine", "NewState", "OldState", "Id", "Count" }, procedure.Arguments.Select(x => x.Name));
            Assert.Equal("Новое состояние", procedure.GetDescriptionComment("NewState"));
            Assert.Equal(2, procedure.StepsCount);
        }

        /// <summary>
        /// Discards the messages of WorkspaceData.Load.
        /// </summary>
        class Log : ILoggingStream
        {
            public void RegisterMessage(Severity s, string message)
            {
            }
        }
    }
}
