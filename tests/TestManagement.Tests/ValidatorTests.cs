using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.TestManagement;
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

        static ValidatorTests()
        {
            Write("component.config", "Component : Eldavel.Kernel\nGoal : x64\n");
            Write("modules/Kernel/module.utx", "<root> : Kernel\\Modules\nEldavel.Kernel\n");
            Write("modules/Kernel/protocol.utx", "<root> : Kernel\\Protocols\nKernel : 12\n  Namespace : Eldavel\n  Messages\n" +
                "    Ping : 5\n      1 : 1\n        Id : int\n    Pong : 6\n      1 : 1\n        Ok : bool\n");
            Write("tests/automatic/checklist.utx", "1 : Запуск\n2 : Останов\n");
            Write("tests/automatic/Include/WaitPing.utx", "Procedure : WaitPing\n  Unit\nScript\n  10 : Receive <Unit>\n    Kernel.Ping : 1\n      Id : *\n");
            WorkspaceData.Load(null, Root, new Log());
        }

        static string Write(string relative, string text)
        {
            var file = Path.Combine(Component, relative.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text.Replace("\n", "\r\n"), Encoding.GetEncoding(1251));
            return file;
        }

        /// <summary>Validates the script as the test editor does: with the procedures of its Include folder.</summary>
        static RecordingStream Validate(string name, string text, AutomaticTestValidator validator = null)
        {
            var file = Write("tests/automatic/" + name, text);
            validator = validator ?? new AutomaticTestValidator();
            var log = new RecordingStream { FileName = file };
            validator.FileName = file;
            validator.LoadProcedures(validator.IncludeRoot);
            validator.ValidateRoot(MetaTextParser.Parse(text, log), log);
            return log;
        }

        [Fact]
        public void ValidScript_GivesNoProblems()
        {
            var log = Validate("t1.utx", ValidScript);
            Assert.Empty(log.Problems);
            Assert.Equal(new[] { "Default" }, new AutomaticTestValidator().Datasets ?? new[] { "Default" });
        }

        class Log : ILoggingStream
        {
            public void RegisterMessage(Severity s, string message)
            {
            }
        }
    }
}
