/*
 * Checks how session status text maps to PlanStepStatus. A session tree is serialized to a temp
 * file in code page 1251, parsed back, and each test's value is turned into a status. Values are
 * "status,user" or a bare status, and each listed status text maps to its own PlanStepStatus.
 */
using System.IO;
using System.Text;
using Xunit;
using Zalnovel.Console;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Plugins.TestPlayer;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace TestPlayer.Tests
{
    public class SessionTests
    {
        [Fact]
        public void SavedSessionReadsBackItsStatuses()
        {
            // Built and written as Player.Run, WriteTestSequence, SetStatus and SaveSession do.
            var session = new MetaTextLine("Session");
            session.AddChildren("Product", "A.B");
            new MetaTextLine("Status", "Incompleted", session);
            var tests = new MetaTextLine("Tests", session);
            tests.AddChildren("T1", "Success,a.tester");
            tests.AddChildren("T2", "Fail,a.tester");
            tests.AddChildren("T3", "NotApplicable,a.tester");
            tests.AddChildren("T4", "Active,a.tester");
            var t5 = tests.AddChildren("T5", "Planned");
            t5.AddChildren("v1", "Skipped,a.tester");
            var file = Path.GetTempFileName();
            File.WriteAllText(file, session.Serialize(""), Encoding.GetEncoding(1251));

            var read = MetaTextParser.ParseFile(file, Terminator.Instance).QueryNode("Session").QueryNode("Tests");
            // The file is removed right after parsing, since the asserts only use the parsed tree.
            File.Delete(file);
            Assert.Equal(PlanStepStatus.Completed, read.QueryNode("T1").KeyValue.ToPlanStepStatus());
            Assert.Equal(PlanStepStatus.Failed, read.QueryNode("T2").KeyValue.ToPlanStepStatus());
            Assert.Equal(PlanStepStatus.Warning, read.QueryNode("T3").KeyValue.ToPlanStepStatus());
            Assert.Equal(PlanStepStatus.Running, read.QueryNode("T4").KeyValue.ToPlanStepStatus());
            // T5 has no user part, and its child v1 carries a status of its own.
            Assert.Equal(PlanStepStatus.Planned, read.QueryNode("T5").KeyValue.ToPlanStepStatus());
            Assert.Equal(PlanStepStatus.Skipped, read.QueryNode("T5").QueryNode("v1").KeyValue.ToPlanStepStatus());
        }

        [Fact]
        public void UnlistedStatusTextIsUnknown()
        {
            // Text with an empty status before the comma maps to Unknown, and so does a listed
            // word in other case, since the match is case-sensitive.
            Assert.Equal(PlanStepStatus.Unknown, ",Success".ToPlanStepStatus());
            Assert.Equal(PlanStepStatus.Unknown, "success,a.tester".ToPlanStepStatus());
        }
    }
}
