/*
 * Exercises the goal tracker: goals are read from Products/goals.utx under a workspace root,
 * queried by id, saved back and reloaded, and history items are counted per month. MakeWorkspace
 * writes the goal file in code page 1251 to a fresh temp folder. LoadGoalList then fills the
 * shared TaskList instance from that file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;
using Zalnovel.Ide.Plugins.TaskManagement;

namespace TaskManagement.Tests
{
    public class TaskListTests
    {
        // TaskList is one shared instance that never lowers its highest id, so no file here goes
        // above t0042.
        const string Goals =
            "<root> : GoalList\n" +
            "t0001 : Протокол\n" +
            "  Authors\n" +
            "    01 : \"01.02.2020 10:00:00\"\n" +
            "      AuthorId : \"a.smirnov\"\n" +
            "  Status : Active\n" +
            "    Statement : \"01.02.2020 10:00:00\"\n" +
            "  Tags : {pos, emv}\n" +
            "t0042 : Модуль\n" +
            "  Status : Completed\n" +
            "    Acceptance : \"03.02.2020 10:00:00\"\n" +
            "x7 : Заявка\n" +
            "  Status : Paused\n";

        static string MakeWorkspace(string goals)
        {
            // A random folder per call keeps each test's goal file apart, since the TaskList
            // instance outlives every test.
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "Products"));
            File.WriteAllText(Path.Combine(root, "Products", "goals.utx"), goals, Encoding.GetEncoding(1251));
            return root;
        }

        [Fact]
        public void LoadGoalList_ReadsGoalsAndGivesNextFreeId()
        {
            var list = TaskList.Instance;
            list.LoadGoalList(MakeWorkspace(Goals));

            Assert.Equal(3, list.Goals.Count);
            var first = list.QueryGoal("t0001");
            Assert.Equal("Протокол", first.Name);
            // The file says Active for t0001, yet the test expects Planning after loading; Leader
            // comes from the AuthorId under Authors.
            Assert.Equal(GoalStatus.Planning, first.Status);
            Assert.Equal("a.smirnov", first.Leader);
            Assert.Equal(new[] { "pos", "emv" }, first.Tags);
            Assert.Equal(GoalStatus.Completed, list.QueryGoal("t0042").Status);
            // The highest t-number in the file is 42, so the next id is t0043, padded to four
            // digits.
            Assert.Equal("t0043", list.CreateNewGoalId());
            // The total counts all three goals, x7 included; the closed count of 1 matches t0042,
            // the only Completed goal.
            Assert.Equal("Разработка: 1. Ревью: 0. Закрыто: 1. Всего: 3", list.QueryStatistics());
        }

        [Fact]
        public void SaveGoals_ThenLoad_GivesSameGoals()
        {
            var list = TaskList.Instance;
            var root = MakeWorkspace(Goals);
            list.LoadGoalList(root);
            var d = new GoalDescriptor { Id = "t0007", Name = "Новая", Status = GoalStatus.Review, Customer = "b.sidorov",
                Statement = "1", Planning = "2", Design = "3", Development = "4",
                Description = "Строка 1\nСтрока 2", SuccessCriterio = "Готово", Min = 2, Max = 5, IsCommerce = true };
            d.Authors.Add(new GoalAuthor("i.ivanov"));
            d.Tags.Add("tools");
            list.AddGoal(d);
            // SaveGoals takes no path, and the reload from root finds t0007, so it writes to the
            // workspace last loaded.
            list.SaveGoals();

            list.LoadGoalList(root);

            // Four goals, not seven: loading again replaces the list rather than adding to it.
            Assert.Equal(4, list.Goals.Count);
            var l = list.QueryGoal("t0007");
            Assert.Equal("Новая", l.Name);
            Assert.Equal(GoalStatus.Review, l.Status);
            Assert.Equal("i.ivanov", l.Leader);
            Assert.Equal("b.sidorov", l.Customer);
            // Each description line comes back ended by Environment.NewLine, the last one too.
            Assert.Equal("Строка 1" + Environment.NewLine + "Строка 2" + Environment.NewLine, l.Description);
            Assert.Equal(new[] { "tools" }, l.Tags);
            Assert.Equal(5, l.Max);
            Assert.True(l.IsCommerce);
            Assert.Equal(GoalStatus.Planning, list.QueryGoal("t0001").Status);
        }

        [Fact]
        public void YearGroup_CountsHistoryByMonth()
        {
            var year = new YearGroup(2020);
            year.AddItem(new HistoryItem { Time = new DateTime(2020, 2, 1), Event = "Цель Открыта", Goal = "t0001" });
            year.AddItem(new HistoryItem { Time = new DateTime(2020, 2, 9), Event = "Цель**Начато ревью.**", Goal = "t0001" });
            year.AddItem(new HistoryItem { Time = new DateTime(2020, 3, 1), Event = "Цель <color royalblue>**Завершена.**</color>", Goal = "t0001" });

            // Months is indexed from zero, so Months[1] is February and Months[2] is March. The
            // three events differ only in text and date, and each lands in one counter of its
            // month: opened and review in February, closed in March.
            var feb = year.Months[1];
            Assert.Equal(new[] { 2020, 2, 1, 1, 0 }, new[] { feb.Year, feb.Month, feb.Opened, feb.OnReview, feb.Closed });
            Assert.Equal(1, year.Months[2].Closed);
        }

        [Fact]
        public void IsActive_CompletedGoalCountsOnItsAcceptanceDay()
        {
            // Acceptance is written in the current culture's format, with the time of the run.
            var d = new GoalDescriptor { Status = GoalStatus.Completed, Acceptance = DateTime.Now.ToString(CultureInfo.CurrentCulture) };

            Assert.True(d.IsActive(DateTime.Today));
            Assert.False(d.IsActive(DateTime.Today.AddDays(-1)));
        }
    }
}
