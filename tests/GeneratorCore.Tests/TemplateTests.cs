/*
 * Tests the template generator, where a TemplateInstance joins a TemplateDescriptor with model
 * properties loaded from an .xgproj file through Registry. TemplateTests expands %…% directives
 * with Preprocess. GenerationTests runs GenerateSolution over a descriptor whose RegistryKey tree
 * lists folders, files and per-collection files, then checks the output and the saved project.
 * RegistryTests saves a named key store and mounts it again. Each test works in a fresh GUID-named
 * temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Xunit;
using Zalnovel.Diagnostics;
using Zalnovel.Generator.Core;
using Zalnovel.Meta;

namespace GeneratorCore.Tests
{
    public class TemplateTests
    {
        internal static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "gencore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static string WriteXgproj(string dir, string output)
        {
            var path = Path.Combine(dir, "demo.xgproj");
            // The model is in Main[0] form with two Items. The path attribute is the output
            // folder, which the saved project reports back as OutputFolder.
            File.WriteAllText(path, @"<?xml version=""1.0""?>
<properties template=""demo"" path=""" + output + @""">
 <property name=""Main[0].ProjectName"" value=""demo"" autorefresh=""False""/>
 <property name=""Main[0].Debug"" value=""True"" autorefresh=""False""/>
 <property name=""Main[0].Kind"" value=""lib"" autorefresh=""False""/>
 <property name=""Main[0].Items.Count"" value=""2"" autorefresh=""False""/>
 <property name=""Main[0].Items[0].Name"" value=""one"" autorefresh=""False""/>
 <property name=""Main[0].Items[0].Flag"" value=""False"" autorefresh=""False""/>
 <property name=""Main[0].Items[1].Name"" value=""two"" autorefresh=""False""/>
 <property name=""Main[0].Items[1].Flag"" value=""True"" autorefresh=""False""/>
</properties>");
            return path;
        }

        private static TemplateInstance Demo()
        {
            var dir = NewDir();
            // The descriptor is empty and the output folder is the project folder, which is enough
            // because only Preprocess is used.
            return new TemplateInstance(new TemplateDescriptor(), Registry.LoadFromXgproj(WriteXgproj(dir, dir)));
        }

        [Fact]
        public void PreprocessRendersVariablesCaseConditionsCollectionsAndLists()
        {
            // Traced: upper expands %Main[0].ProjectName% and gives DEMO, and "my item.x"
            // camel-cases to MyItemX. toxml escapes '<'. Debug is True, so dbg; Kind is lib, so
            // the else branch gives L. collection repeats its body per item with %Name% bound to
            // that item, and list joins the names with commas.
            Assert.Equal("demo|DEMO|abc|MyItemX|a&lt;b|dbg|L|[one][two]|one,two", Demo().Preprocess(
                "%Main[0].ProjectName%|%upper{%%Main[0].ProjectName%%}%|%lower{%AbC%}%|%CamelCase{%my item.x%}%|" +
                "%toxml{%a<b%}%|%ifdef(Main[0].Debug){%dbg%}else{%rel%}%|%if(Main[0].Kind!=lib){%N%}else{%L%}%|" +
                "%collection(Main[0].Items){%[%Name%]%}%|%list(Main[0].Items){%%Name%%}%"));
        }

        [Fact]
        public void ParserEdgeCases()
        {
            var ti = Demo();
            // Each bracket index becomes its own node, so Main[0] is node 0 under Main.
            Assert.NotNull(ti.TemplateData.QueryNode("Main").QueryNode("0"));
            // Item two has Flag True, so F is kept; for Items.Name, whose values are one and two,
            // the body is dropped.
            Assert.Equal("F", ti.Preprocess("%ifdefatleastone(Items.Flag){%F%}%"));
            Assert.Equal("", ti.Preprocess("%ifdefatleastone(Items.Name){%F%}%"));
            Assert.Equal("x", ti.Preprocess("%ifdef(Main[0].Debug){%%}%x"));
            Assert.Equal("dbg\r", ti.Preprocess("%ifdef(Main[0].Debug){%dbg%}%\r"));
            // asis copies its body without expanding %Name%.
            Assert.Equal("x%Name%y", ti.Preprocess("%asis{%x%Name%y%}%"));
        }
    }

    public class GenerationTests
    {
        private sealed class Log : ILoggingStream
        {
            public readonly List<string> Errors = new List<string>();

            public void RegisterMessage(Severity s, string message)
            {
                // Only errors are kept, so warnings cannot fail the Empty checks.
                if (s == Severity.Error) Errors.Add(message);
            }
        }

        private readonly string FOutput;
        private readonly string FTemplates;
        private readonly TemplateInstance FInstance;
        private readonly Log FLog = new Log();

        public GenerationTests()
        {
            var dir = TemplateTests.NewDir();
            FOutput = Path.Combine(dir, "out");
            FTemplates = Path.Combine(dir, "tpl");
            Directory.CreateDirectory(FTemplates);
            File.WriteAllText(Path.Combine(FTemplates, "Project.txt"), "project %ProjectName%");
            // Item.cs holds a manual block between //-manual-> and //<-manual-, which
            // RegenerationKeepsManualBlock edits.
            File.WriteAllText(Path.Combine(FTemplates, "Item.cs"), "class %Name%\n//-manual->\n// generated\n//<-manual-\n");

            var repo = new RegistryKey();
            repo.SetKey("Main\\Folders\\0\\Name", "src");
            // File 0 is named by ProjectName and comes out as demo.txt, since its condition
            // %Debug% is True. File 1 also needs Kind not to be lib, but Kind is lib, so skip.txt
            // is never written.
            repo.SetKey("Main\\Files\\0", "%ProjectName%");
            repo.SetKey("Main\\Files\\0\\Content", "Project.txt");
            repo.SetKey("Main\\Files\\0\\Preprocess", true);
            repo.SetKey("Main\\Files\\0\\Condition", "%Debug%");
            repo.SetKey("Main\\Files\\1", "skip");
            repo.SetKey("Main\\Files\\1\\Content", "Project.txt");
            repo.SetKey("Main\\Files\\1\\Preprocess", true);
            repo.SetKey("Main\\Files\\1\\Condition", "%Debug% && !(%Kind%=lib)");
            // One file is made per Items entry under src, giving src/one.cs and src/two.cs.
            repo.SetKey("Main\\Collections\\Items\\Files\\0", "src\\%Name%");
            repo.SetKey("Main\\Collections\\Items\\Files\\0\\Content", "Item.cs");
            repo.SetKey("Main\\Collections\\Items\\Files\\0\\Preprocess", true);
            // A collection with views that the model holds no data for.
            repo.SetKey("Main\\Collections\\Parts\\Views\\Part\\Selector", "Name");

            var descriptor = new TemplateDescriptor { RootPath = FTemplates, Repository = repo };
            FInstance = new TemplateInstance(descriptor, Registry.LoadFromXgproj(TemplateTests.WriteXgproj(dir, FOutput)));
        }

        [Fact]
        public void GenerateSolutionWritesFilesFromTemplateTree()
        {
            Assert.Equal("demo", FInstance.GenerateSolution(FLog));

            Assert.Empty(FLog.Errors);
            Assert.Equal("project demo", File.ReadAllText(Path.Combine(FOutput, "demo.txt")));
            Assert.Equal("class two\n//-manual->\n// generated\n//<-manual-\n", File.ReadAllText(Path.Combine(FOutput, "src", "two.cs")));
            Assert.True(File.Exists(Path.Combine(FOutput, "src", "one.cs")));
            Assert.False(File.Exists(Path.Combine(FOutput, "skip.txt")));
            // The saved project stores Main[0].Items[1].Name under the key path
            // Main\0\Items\1\Name and adds System\0\OutputFolder.
            var saved = Registry.LoadFromXgproj(Path.Combine(FOutput, "demo.xgproj"));
            Assert.Equal("two", saved.GetKey("Main\\0\\Items\\1\\Name").Value);
            Assert.Equal(FOutput, saved.GetKey("System\\0\\OutputFolder").Value);
        }

        [Fact]
        public void RegenerationKeepsManualBlock()
        {
            FInstance.GenerateSolution(FLog);
            var file = Path.Combine(FOutput, "src", "one.cs");
            // After the block is edited by hand and the template's class line is changed,
            // regeneration writes the new class line but keeps the hand-written block.
            File.WriteAllText(file, File.ReadAllText(file).Replace("// generated", "// mine"));
            File.WriteAllText(Path.Combine(FTemplates, "Item.cs"), "class %Name% : Base\n//-manual->\n// generated\n//<-manual-\n");

            FInstance.GenerateSolution(FLog);

            Assert.Equal("class one : Base\n//-manual->\n// mine\n//<-manual-\n", File.ReadAllText(file));
        }
    }

    public class RegistryTests
    {
        [Fact]
        public void SavedStoreMountsWithSameKeys()
        {
            var dir = TemplateTests.NewDir();
            var key = new RegistryKey();
            key.SetKey("Элементы\\0\\Name", "один");
            key.SetKey("Count", 2);
            key.SetKey("Flag", true);
            var registry = new Registry(dir);
            // The store is saved as gen_data.xbdc, with ':' turned into '_' in the file name, as
            // the File.Exists check shows.
            registry.Attach("gen:data", key);
            registry.Save();

            var mounted = new Registry(dir);
            mounted.Mount("gen:data");
            var root = mounted.QueryRoot("gen:data");

            Assert.True(File.Exists(Path.Combine(dir, "gen_data.xbdc")));
            Assert.Equal("один", root.GetKey("Элементы\\0\\Name").Value);
            Assert.Equal(2, root.ToInt("Count"));
            Assert.True(root.ToBool("Flag"));
            // There are three top-level nodes: Элементы, Count and Flag.
            Assert.Equal(3, root.NodesCount);

            // A value of any other type is not built back from the file.
            key.SetKey("Version", new Version(1, 2));
            // Save still succeeds; only mounting the file throws.
            registry.Save();
            Assert.Throws<SerializationException>(() => new Registry(dir).Mount("gen:data"));
        }
    }
}
