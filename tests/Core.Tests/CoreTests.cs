/*
 * Tests the core indented key–value text format, which MetaTextParser reads from a string, an
 * array of lines or a file; nodes are then queried by key and serialized back. The other tests
 * work on parsed trees: renaming, refactoring a procedure body, typed loading, declarative and
 * pattern validation, quick fixes applied through LinesController, and structural matching. A null
 * log is passed wherever no parse message is checked.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zalnovel.Ai;
using Zalnovel.Ai.Validator;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Refactoring;

namespace Core.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// C's value is quoted, so the '|' inside it does not start documentation, and C's
        /// Documentation is empty.
        /// </summary>
        const string Text = "A : 1\n  B : 2\nC : \"a|b\"\n";

        [Fact]
        public void ParsesStringAndFileAndSerializesBack()
        {
            var root = MetaTextParser.Parse(Text, null);
            Assert.Equal(new[] { "A", "C" }, root.Nodes.Select(n => n.Key));
            Assert.Equal("2", root.QueryNode("A").QueryNode("B").KeyValue);
            Assert.Equal("", root.QueryNode("C").Documentation);
            // Splitting on '\n' leaves a trailing empty line, yet both parses serialize the same.
            var lines = MetaTextParser.Parse(Text.Split('\n'), null);
            Assert.Equal(root.Serialize(""), lines.Serialize(""));

            var file = Path.GetTempFileName();
            // The file is written in code page 1251 with Cyrillic keys, read back by ParseFile,
            // then serialized and parsed again as a round trip.
            File.WriteAllText(file, "Имя : Значение\n  Ключ : 1\n", Encoding.GetEncoding(1251));
            var fromFile = MetaTextParser.ParseFile(file);
            Assert.Equal("Значение", fromFile.QueryNode("Имя").KeyValue);
            var again = MetaTextParser.Parse(fromFile.Serialize(""), null);
            Assert.Equal("1", again.QueryNode("Имя").QueryNode("Ключ").KeyValue);

            // A raw block's last line is kept, and a region line needs no reporter.
            Assert.Single(MetaTextParser.Parse(new[] { "A : 1 @nonutx", "  raw" }, null).Nodes[0].Nodes);
            Assert.Single(MetaTextParser.Parse("| Region: abcdef\nA : 1\n", null).Nodes);
        }

        [Fact]
        public void RenamingALineToASiblingKeyIndexesIt()
        {
            var root = MetaTextParser.Parse("A : 1\nB : 2\n", null);
            // Assigning a whole "key : value" line renames the second node to A, and QueryNode
            // then finds this node rather than the first A.
            root.Nodes[1].Value = "A : 3";
            Assert.Same(root.Nodes[1], root.QueryNode("A"));
        }

        [Fact]
        public void ProcedureBodyRenamesKeysInPlace()
        {
            var body = MetaTextParser.Parse("Template\n  Send : <to>\n    <msg> : 1\n      Id : <id>\n  1 : Set\n    x : 2\n  End\n", null).Nodes[0];
            // The placeholders <to>, <msg> and <id> and the plain key x are replaced where they
            // stand. Lines the map does not name, such as "1 : Set" and End, stay as they were.
            Refactor.UpdateProcedureBody(body, new System.Collections.Generic.Dictionary<string, string> { ["to"] = "Host", ["msg"] = "Ping", ["id"] = "7", ["x"] = "y" });
            Assert.Equal("Template\n  Send : Host\n    Ping : 1\n      Id : 7\n  1 : Set\n    y : 2\n  End\n", body.Serialize("").Replace("\r", ""));
        }

        [Fact]
        public void LoadsTypedDescriptor()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "ProductName : Kiosk\nGeneration : 3\nRequirements\n  r1\n  r2\n");
            // Keys map to properties: "3" becomes the int Generation, and the two children of
            // Requirements become two items.
            var d = MetaTextParser.Load<ProductDescriptor>(file);
            Assert.Equal("Kiosk", d.ProductName);
            Assert.Equal(3, d.Generation);
            Assert.Equal(2, d.Requirements.Count);
        }

        [Fact]
        public void DeclarativeValidatorReportsCodedErrorsWithQuickFix()
        {
            // This is registered before validation so that the Wrong kind message carries a
            // QuickFixDeleteLine, as asserted below.
            QuickFixFactory.Register("kind", QuickFixFactory<QuickFixDeleteLine>.Instance);
            var v = new DeclarativeValidator(typeof(CoreTests).Assembly, "Core.Tests.sample.pattern", "Core.Tests.sample.messages");
            var log = new RecordingStream();
            v.ValidateRoot(MetaTextParser.Parse("Name : x\nKind : A\n", log), log);
            Assert.Empty(log.Messages);

            // The same log is reused but was empty after the valid text. These three messages
            // therefore come from this text, which has no Name, an unknown Other key and Kind C.
            v.ValidateRoot(MetaTextParser.Parse("Kind : C\nOther : 1\n", log), log);
            var texts = log.Messages.Select(m => m.Message).ToList();
            Assert.Contains("E0002 Name is missing", texts);
            Assert.Contains("E0001 Unknown node", texts);
            var wrongKind = log.Messages.Single(m => m.Message == "E0003 Wrong kind");
            Assert.IsType<QuickFixDeleteLine>(wrongKind.Fixes.Single());

            // A Warning under Explicit is the message for unexpected children, not a child rule.
            var warned = new RecordingStream();
            new PatternValidator().Check(MetaTextParser.Parse("Structure : Explicit\n  Warning : 1\n  A : Optional\n    Name : A\n", null).Nodes[0], MetaTextParser.Parse("B : 1\n", null), warned);
            Assert.Equal("[W1]", warned.Messages.Single().Message);
        }

        [Fact]
        public void QuickFixesEditTheDocument()
        {
            const string doc = "A : 1\nB : 2 ; note\n";
            var root = MetaTextParser.Parse(doc, null);
            var c = new LinesController(doc);
            // The value changes and the space before the comment is dropped, so "B : 2 ; note"
            // becomes "B : 7; note". Deleting A then moves B to index 0 of the same controller.
            new ChangeKeyValueQuickFix("fix", "7", root.QueryNode("B")).Run(c);
            Assert.Equal("B : 7; note", c.Text[1]);
            new QuickFixDeleteLine(root.QueryNode("A")).Run(c);
            Assert.Equal("B : 7; note", c.Text[0]);
        }

        [Fact]
        public void StructuralMatchBindsVariables()
        {
            var pattern = MetaTextParser.Parse("Send : <sm-variable(msg)>\n  To : <sm-variable(to)>\n", null).Nodes[0];
            var root = MetaTextParser.Parse("Step\n  Send : Ping\n    To : Host\n", null);
            // Send sits under Step, not at the root, yet it matches, and the sm-variable names
            // bind its value and its To child. A pattern that matches no node gives null.
            var result = StructuralMatch.Match(pattern, root, true);
            Assert.Equal("Ping", result.QueryPropertyValue("msg"));
            Assert.Equal("Host", result.QueryPropertyValue("to"));
            Assert.Null(StructuralMatch.Match(MetaTextParser.Parse("Receive : <sm-*>\n", null).Nodes[0], root, true));
        }

        [Fact]
        public void ParserReportsIndentAndDuplicateKeyErrors()
        {
            var log = new RecordingStream();
            var root = MetaTextParser.Parse("A : 1\n   B : 2\nC : 1\n    D : 2\nA : 3\n", log);
            Assert.Contains(log.Messages, m => m.Line == 1 && m.Message.StartsWith("E0000001"));
            Assert.Contains(log.Messages, m => m.Line == 3 && m.Message.StartsWith("E0000002"));
            MetaTextParser.ValidateKeyNames(root, log);
            var dup = log.Messages.Single(m => m.Message.StartsWith("E0000032"));
            Assert.Equal(4, dup.Line);
            Assert.IsType<QuickFixDeleteLine>(dup.Fixes.Single());
        }
    }
}
