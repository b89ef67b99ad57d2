/*
 * Runs the test-script generators and parses their output back: a negative start-check skeleton
 * with its data file for one checklist item, and the shared procedures. Each test gets its own
 * random Dir, since xUnit makes a new class instance for each test.
 */
using System.IO;
using Xunit;
using Zalnovel.Ide.Plugins.TestManagement;
using Zalnovel.Ide.Plugins.TestManagement.Dialogs;
using Zalnovel.Parsing;

namespace TestManagement.Tests
{
    public class GeneratorTests
    {
        readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        [Fact]
        public void Skeletons_WriteOneValidFlagPerRole()
        {
            var dialog = new AddAutomaticTest { Module = "Eldavel.Kernel", Protocol = "Kernel", IncludeModule = true, CheckProtocol = true };
            // The checklist item "3" carries one child, "3.1", which the skeleton lists as its
            // second reference.
            var item = MetaTextParser.Parse(new[] { "3 : Роль не совпала, после получения StartScheme ответить Fail:", "  3.1 : роль Pos" }, null).Nodes[0];
            Directory.CreateDirectory(Dir);
            ScriptTemplateGenerator.GenerateStartCheckNegativeSkeleton(item, Dir + "\\3-Test-010.utx", dialog);
            ScriptTemplateGenerator.CreateData(Dir + "\\Data", dialog, new[] { "Pos" }, new PropertyDescriptor[0]);

            var test = MetaTextParser.ParseFile(Dir + "\\3-Test-010.utx");
            // The skeleton's default dataset holds a single False flag, while the data file
            // written for the one role Pos holds a single True.
            Assert.Equal("{ False }", test.Select("Datasets\\Default").QueryNode("ValidFlags").KeyValue);
            Assert.Equal("3.1", test.Select("Head\\References").Nodes[1].Key);
            Assert.Equal("{True}", MetaTextParser.ParseFile(Dir + "\\Data\\data.utx").QueryNode("ValidFlags").KeyValue);
        }

        [Fact]
        public void Procedures_ParseBack()
        {
            ScriptTemplateGenerator.CreateProcedures(Dir, true, "Kernel");
            var files = Directory.GetFiles(Dir, "*.utx");
            Assert.NotEmpty(files);
            foreach (var file in files)
            {
                var procedure = MetaTextParser.ParseFile(file);
                // Each generated file names its procedure after its own file name and has at least
                // one script node.
                Assert.Equal(Path.GetFileNameWithoutExtension(file), procedure.QueryNode("Procedure").KeyValue);
                Assert.NotEmpty(procedure.QueryNode("Script").Nodes);
            }
        }
    }
}
