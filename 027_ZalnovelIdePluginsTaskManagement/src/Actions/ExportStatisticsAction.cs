/*
 * Builds a dated history of goal events and a monthly summary, then publishes both to the wiki
 * through the same external exporter. Statement, review and acceptance dates of the goals become
 * history items. These are sorted, grouped by year into YearGroup objects, written as a bullet
 * list and exported. The temporary file is then reused for the monthly table, which is exported a
 * second time. Stage moves from 1 to 8, matching StagesCount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
    internal class ExportStatisticsAction : BackgroundActionBase
    {
        private readonly TaskList FTaskList;
        private readonly string FTemporaryFolder;
        private readonly string FEnvPath;
        private readonly string FCreditionals;

        public ExportStatisticsAction(TaskList list, IIdeController controller)
        {
            Name = "Обновление статистики";

            FTaskList = list;

            // Eight stages: Run sets Stage to 1 and then adds one at each of its seven later
            // steps.
            StagesCount = 8;

            FTemporaryFolder = controller.QueryOption("TemporaryFiles");
            FEnvPath = controller.QueryOption("EnvPath");
            FCreditionals = controller.QueryOption("WikiUser") + " " + controller.QueryOption("WikiPassword");
           
        }
        protected override void Run()
        {
            Details = "Инициализация";

            if (!Directory.Exists(FTemporaryFolder)) Directory.CreateDirectory(FTemporaryFolder);


            var wikijet = string.Concat(FEnvPath, Path.DirectorySeparatorChar, "WikiJet.exe");

            // The leading space separates the quoted file path from the user and password, since
            // the path is concatenated without one.
            var credetinals = " " + FCreditionals;
            Stage = 1;

            var fileName = FTemporaryFolder + "\\statistics.wiki";
            if (File.Exists(fileName))
                File.Delete(fileName);

            Details = "Вычисление статистики";

            Stage += 1;

            var history = new List<HistoryItem>();
            // Each goal can yield up to three events. Acceptance counts only when the goal is
            // completed; review and statement count whenever their dates are filled.
            foreach (var goal in FTaskList.Goals)
            {
                if (goal.Status == GoalStatus.Completed)
                {
                    if (!string.IsNullOrEmpty(goal.Acceptance))
                        AddHistoryItem(history, goal.Acceptance, goal.Name + " <color royalblue>**Завершена.**</color>", goal.Id);
                }
                if (!string.IsNullOrEmpty(goal.Review))
                    AddHistoryItem(history, goal.Review, goal.Name + "**Начато ревью.**", goal.Id);

                if (!string.IsNullOrEmpty(goal.Statement))
                    AddHistoryItem(history, goal.Statement, goal.Name + " Открыта", goal.Id);
            }

            // Sorted by HistoryItem's own comparison, before the items are grouped and written.
            history.Sort();

            Details = "Формирование групп";

            Stage += 1;

            var years = new Dictionary<int, YearGroup>();
            foreach (var entry in history)
            {
                var e = entry;
                YearGroup g;
                // Groups are created on first use, so only years with at least one event get a
                // group.
                if (!years.TryGetValue(e.Time.Year, out g))
                {
                    g = new YearGroup(e.Time.Year);
                    years.Add(e.Time.Year, g);
                }
                g.AddItem(e);
            }


            Details = "Генерация";

            Stage += 1;

            using (var w1 = new StreamWriter(File.Open(fileName, FileMode.CreateNew), Encoding.GetEncoding(1251)))
            {
                foreach (var entry in history)
                {
                    var e = entry;
                    // One bullet per event: the date as year.month.day, a link to the goal, then
                    // the event text.
                    w1.WriteLine("  * [" + e.Time.ToString("yyyy.MM.dd") + "] [[ulr:goal:cpp:" + e.Goal + "|" + e.Goal + "]] " + e.Event);
                }
            }

            Details = "Экспорт";

            Stage += 1;

            var creditionals = "ulr:goal:cpp:history \"" + fileName + "\"" + credetinals;
            RunCommandLine(wikijet, creditionals, FEnvPath);

            Details = "Генерация таблицы";

            Stage += 1;

            if (File.Exists(fileName))
                File.Delete(fileName);

            using (var w1 = new StreamWriter(File.Open(fileName, FileMode.CreateNew), Encoding.GetEncoding(1251)))
            {
                w1.WriteLine("^Год^Месяц^Открыто^Поступило в ревью^Закрыто^");
                foreach (var entry in years)
                {
                    // Each year writes twelve rows, from Months[11] down to Months[0]; years
                    // follow the dictionary's enumeration order.
                    for (var i = 0; i < 12; i++)
                    {
                        var m = entry.Value.Months[11 - i];
                        w1.WriteLine("|" + m.Year + "|" + m.Month + "|" + m.Opened + "|" + m.OnReview + "|" + m.Closed + "|");
                    }
                }

            }
            creditionals = "ulr:goal:cpp:stat \"" + fileName + "\"" + credetinals;
            Details = "Экспорт";
            Stage += 1;
            RunCommandLine(wikijet, creditionals, FEnvPath);
            Stage += 1;
        }
        /// <summary>
        /// Adds an item only when the time parses in the current culture. Any failure is swallowed,
        /// so a malformed date just drops that event.
        /// </summary>
        private static void AddHistoryItem(ICollection<HistoryItem> history, string time, string status, string id)
        {
            try
            {
                history.Add(new HistoryItem
                {
                    Time = DateTime.Parse(time),
                    Event = status,
                    Goal = id
                });
            }
            catch
            {
            }
        }
    }
}
