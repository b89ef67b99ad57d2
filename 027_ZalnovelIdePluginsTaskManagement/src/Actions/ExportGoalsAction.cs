/*
 * Publishes goal status to a wiki through an external command-line exporter, run as a background
 * action. For each goal in the task list, it writes a small status table to a shared temporary
 * file. It runs the exporter for that goal only when the goal's last update time is later than the
 * time saved by the previous run, and it collects the goals by tag along the way. After the loop
 * it writes one page with per-tag tables of open goals plus Completed and Canceled tables, and
 * exports that page once. The run's start time is kept in a timestamp file under the root, and the
 * stage counter advances once per goal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using System.Text;

using Zalnovel.Ide.Core;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
    internal class ExportGoalsAction : BackgroundActionBase
    {
        private readonly TaskList FTaskList;
        private readonly string FTemporaryFolder;
        private readonly string FEnvPath;
        /// <summary>
        /// User and password from the IDE options, joined by a space; the pair becomes the last
        /// command-line arguments of every exporter call.
        /// </summary>
        private readonly string FCreditionals;
        /// <summary>
        /// Root folder under which the timestamp file Products\goals.export is kept.
        /// </summary>
        private readonly string FRoot;

        public ExportGoalsAction(string root, TaskList list, IIdeController controller)
        {
            Name = "Обновление статуса целей";

            FTaskList = list;
            FRoot = root;

            // One stage per goal plus four more. Run sets Stage to 1 before the loop and adds one
            // per goal, so it ends at the goal count plus one.
            StagesCount = FTaskList.Goals.Count + 4;

            FTemporaryFolder = controller.QueryOption("TemporaryFiles");
            FEnvPath = controller.QueryOption("EnvPath");
            FCreditionals = controller.QueryOption("WikiUser") + " " + controller.QueryOption("WikiPassword");
           
        }
        #region Helpers

        /// <summary>
        /// Writes one cell of the second status row. A filled value marks the stage finished and
        /// adds that text; a null or empty one marks it unfinished.
        /// </summary>
        private static void WriteStatusRow(TextWriter w, string status)
        {
            if (!string.IsNullOrEmpty(status))
                w.WriteLine("|завершено {0}", status);
            else
                w.WriteLine("|не завершено");
        }

        /// <summary>
        /// Turns a goal's update time into a DateTime. It falls back to a fixed early date when the
        /// text is null, empty or not parseable in the current culture. Because Run compares with
        /// strictly greater, a fallback date never beats the same fallback used when no timestamp
        /// file exists, so such goals are not exported on a first run.
        /// </summary>
        private static DateTime ParseDate(string p)
        {
            try
            {
                return string.IsNullOrEmpty(p) ? new DateTime(2015, 4, 20) : DateTime.Parse(p);
            }
            catch
            {
                return new DateTime(2015, 4, 20);
            }
        }

        /// <summary>
        /// Appends one row of seven cells, matching the seven header columns written in Run. The
        /// cells are: id and name as goal links, a fixed priority text, the customer, the leader or
        /// a not-assigned text, the coloured status and the raw last update time.
        /// </summary>
        private static void WriteGoalToTableRow(StreamWriter w, GoalDescriptor d)
        {
            w.WriteLine("|-");
            w.WriteLine("| [[ulr:goal:cpp:" + d.Id + "|" + d.Id + "]]");
            w.WriteLine("| [[ulr:goal:cpp:" + d.Id + "|" + d.Name + "]]");
            w.WriteLine("| Обычный");
            w.WriteLine("| [[ulr:goal:cpp:people-goal:" + d.Customer + "]]");
            if (string.IsNullOrEmpty(d.Leader))
                w.WriteLine("| Не назначен");
            else
                w.WriteLine("| [[ulr:goal:cpp:people-goal:" + d.Leader + "]]");

            switch (d.Status)
            {
                case GoalStatus.Define:
                    w.WriteLine("|<color DimGray>Постановка</color>");
                    break;
                case GoalStatus.Design:
                    w.WriteLine("|Проектирование");
                    break;
                case GoalStatus.Planning:
                    w.WriteLine("|Планирование");
                    break;
                case GoalStatus.Development:
                    w.WriteLine("|Разработка");
                    break;
                case GoalStatus.Review:
                    w.WriteLine("|<color DarkViolet> Ревью </color>");
                    break;
                case GoalStatus.Acceptance:
                    w.WriteLine("|<color DarkSlateBlue> Приемка </color>");
                    break;
                case GoalStatus.Planned:
                    w.WriteLine("|<color DimGray>Запланирована</color>");
                    break;
                case GoalStatus.Cancelled:
                    w.WriteLine("|<color Brown> Отменена </color>");
                    break;
                case GoalStatus.Completed:
                    w.WriteLine("|<color green>Завершена</color>");
                    break;
                case GoalStatus.Paused:
                    w.WriteLine("|<color red>На паузе</color>");
                    break;
                // Any status not listed above, such as Initial, falls through to the
                // awaiting-approval text.
                default:
                    w.WriteLine("|На утверждении");
                    break;
            }
            w.WriteLine("|" + d.LastUpdateTime);
        }

        #endregion Helpers
        protected override void Run()
        {
            Details = "Инициализация";

            // Timestamp file holding the start time of the previous run; without it, every goal is
            // compared against the fixed fallback date.
            var file_name = FRoot + "\\Products\\goals.export";
            DateTime last_update_date;
            if (File.Exists(file_name))
            {
                var content = File.ReadAllText(file_name);
                // Parsed with the current culture, the same culture used to write it below, so the
                // text is read back in the format it was written.
                last_update_date = DateTime.Parse(content);
            }
            else
                last_update_date = new DateTime(2015, 4, 20);



            // The new timestamp is stored before any export, so the next run compares goal update
            // times against the start of this run.
            File.WriteAllText(file_name, DateTime.Now.ToString(CultureInfo.CurrentCulture));

            // Map from tag to goals, filled during the loop and used afterwards for the tags page.
            // A goal with several tags goes into several lists.
            var tags_dictionary = new Dictionary<string, List<GoalDescriptor>>();
            var wikijet = string.Concat(FEnvPath, Path.DirectorySeparatorChar, "WikiJet.exe");

            Stage = 1;

            foreach (var goal in FTaskList.Goals)
            {
                var d = goal;
                Details = "Оформление статуса цели : " + d.Id;

                foreach (var tag in d.Tags)
                {
                    if (!tags_dictionary.ContainsKey(tag))
                        tags_dictionary.Add(tag, new List<GoalDescriptor>());
                    tags_dictionary[tag].Add(d);
                }
                // Every goal reuses the same temporary file. It must be deleted first because
                // FileMode.CreateNew throws if the file already exists.
                var temp_file = FTemporaryFolder + "\\goalstatus.wiki";
                if (File.Exists(temp_file))
                    File.Delete(temp_file);

                LoggingStream.RegisterMessage(Severity.Information, "Оформление статуса цели " + d.Id);

                // Written in code page 1251, the same encoding used later for the tags page.
                using (var w = new StreamWriter(File.Open(temp_file, FileMode.CreateNew), Encoding.GetEncoding(1251)))
                {
                    w.WriteLine("{|");
                    w.WriteLine("|-");
                    // The id, leader and status cells span both rows of the small table. The first
                    // row carries six process-stage links; the second row carries the six
                    // WriteStatusRow cells below them, in the same order.
                    w.WriteLine("|rowspan='2'|[[ulr:goal:cpp:{0}|{0}]]", d.Id);
                    w.WriteLine("|rowspan='2'|[[ulr:goal:cpp:people-goal:{0}]]", d.Leader);
                    switch (d.Status)
                    {
                        case GoalStatus.Define:
                            // The double braces are passed as format arguments so they reach the
                            // file as double braces; written inside the format string, they would
                            // collapse to single ones. Each case writes the bold stage name and an
                            // image reference.
                            w.WriteLine("|rowspan='2'|**Постановка**\\\\ {0} :ulr:goal:cpp:active.png {1} ", "{{", "}}");
                            break;
                        case GoalStatus.Design:
                            w.WriteLine("|rowspan='2'|**Проектирование**\\\\ {0} :ulr:goal:cpp:active.png {1} ", "{{", "}}");
                            break;
                        case GoalStatus.Planning:
                            w.WriteLine("|rowspan='2'|**Планирование**\\\\ {0} :ulr:goal:cpp:active.png {1} ", "{{", "}}");
                            break;
                        case GoalStatus.Development:
                            w.WriteLine("|rowspan='2'|**Разработка**\\\\ {0} :ulr:goal:cpp:active.png {1} ", "{{", "}}");
                            break;
                        case GoalStatus.Review:
                            w.WriteLine("|rowspan='2'|**Ревью**\\\\ {0} :ulr:goal:cpp:active.png {1} ", "{{", "}}");
                            break;
                        case GoalStatus.Acceptance:
                            w.WriteLine("|rowspan='2'|**Приемка**\\\\ {0} :ulr:goal:cpp:active.png {1} ", "{{", "}}");
                            break;
                        case GoalStatus.Planned:
                            w.WriteLine("|rowspan='2'|**Запланирована**\\\\ {0} :ulr:goal:cpp:waitforwork.png {1} ", "{{", "}}");
                            break;
                        case GoalStatus.Cancelled:
                            w.WriteLine("|rowspan='2'|**Отменена**\\\\ {0} :ulr:goal:cpp:waitforwork.png {1} ", "{{", "}}");
                            break;
                        case GoalStatus.Completed:
                            w.WriteLine("|rowspan='2'|**Завершена**\\\\ {0} :ulr:goal:cpp:accepted.png {1} ", "{{", "}}");
                            break;
                        case GoalStatus.Paused:
                            w.WriteLine("|rowspan='2'|**На паузе**\\\\ {0} :ulr:goal:cpp:waitforwork.png {1} ", "{{", "}}");
                            break;
                        default:
                            w.WriteLine("|rowspan='2'|**На утверждении**\\\\ {0} :ulr:goal:cpp:waitforwork.png {1} ", "{{", "}}");
                            break;
                    }

                    w.WriteLine("|[[ulr:wp:client_process#Постановка задачи]]");
                    w.WriteLine("|[[ulr:wp:client_process#Проектирование]]");
                    w.WriteLine("|[[ulr:wp:client_process#Планирование и оценка]]");
                    w.WriteLine("|[[ulr:wp:client_process#Разработка]]");
                    w.WriteLine("|[[ulr:wp:client_process#Ревью результата]]");
                    w.WriteLine("|[[ulr:wp:client_process#Приемка сделанной работы]]");
                    w.WriteLine("|-");
                    WriteStatusRow(w, d.Statement);
                    WriteStatusRow(w, d.Design);
                    WriteStatusRow(w, d.Planning);
                    WriteStatusRow(w, d.Development);
                    WriteStatusRow(w, d.Review);
                    WriteStatusRow(w, d.Acceptance);
                    w.Write("|}");
                }
                // Exporter arguments: the target page for this goal, the quoted temporary file
                // path, then user and password.
                var creditionals = "ulr:goal:cpp:" + d.Id + ":shortstatus \"" + temp_file + "\" " + FCreditionals;
               var dt= ParseDate(d.LastUpdateTime);
                // Worked case: with a previous run stored at 10:00, a goal updated at 10:05 is
                // exported. A goal updated at 09:00 is skipped but still counted as a stage.
                if (dt > last_update_date)
                {
                    Details = "Запуск экспорта : " + d.Id;
                    RunCommandLine(wikijet, creditionals, FEnvPath);
                }
                else
                {
                    Details = "Экспорт не требуется : " + d.Id;
                }
                Stage += 1;
            }
            // The same temporary path is reused for the tags page and cleared first for the same
            // CreateNew reason.
            var temp_file2 = FTemporaryFolder + "\\goalstatus.wiki";
            if (File.Exists(temp_file2))
                File.Delete(temp_file2);

            Details = "Оформление тегов";

            LoggingStream.RegisterMessage(Severity.Information, "Оформление тегов");

            using (var w = new StreamWriter(File.Open(temp_file2, FileMode.CreateNew), Encoding.GetEncoding(1251)))
            {
                // One section per tag, in the dictionary's enumeration order, listing only goals
                // that are neither completed nor cancelled.
                foreach (var entry in tags_dictionary)
                {
                    var e = entry;
                    // The list is sorted by status and then sorted again with the descriptor's
                    // default comparison, so the final order comes from the parameterless Sort.
                    e.Value.Sort(
                        (x, y) => Comparer<GoalStatus>.Default.Compare(x.Status, y.Status));
                    w.WriteLine("====== " + e.Key + " ======");
                    w.WriteLine("{|");
                    w.WriteLine("|-");
                    w.WriteLine("! style=\"width:45px\" | Цель");
                    w.WriteLine("! style=\"width:1000px\" | Описание");
                    w.WriteLine("! style=\"width:50px\" | Приоритет");
                    w.WriteLine("! style=\"width:100px\" |  Заказчик");
                    w.WriteLine("! style=\"width:100px\" |  Ведущий");
                    w.WriteLine("! style=\"width:110px\" |  Cтатус");
                    w.WriteLine("! style=\"width:110px\" |  Обновлена");
                    e.Value.Sort();
                    foreach (var goal in e.Value)
                    {
                        var d = goal;
                        if (d.Status == GoalStatus.Completed
                            || d.Status == GoalStatus.Cancelled)
                            continue;
                        WriteGoalToTableRow(w, d);
                    }
                    w.WriteLine("|}");
                    w.WriteLine();
                }
                // Completed goals are gathered from every tag list. A goal with several tags
                // appears once per tag, and a goal without tags does not appear at all.
                w.WriteLine("====== Completed ======");
                w.WriteLine("{|");
                w.WriteLine("|-");
                w.WriteLine("! style=\"width:45px\" | Цель");
                w.WriteLine("! style=\"width:1000px\" | Описание");
                w.WriteLine("! style=\"width:50px\" | Приоритет");
                w.WriteLine("! style=\"width:100px\" |  Заказчик");
                w.WriteLine("! style=\"width:100px\" |  Ведущий");
                w.WriteLine("! style=\"width:110px\" |  Cтатус");
                w.WriteLine("! style=\"width:110px\" |  Обновлена");
                foreach (var entry in tags_dictionary)
                {
                    var e = entry;
                    e.Value.Sort(
                        (x, y) => Comparer<GoalStatus>.Default.Compare(x.Status, y.Status));
                    e.Value.Sort();
                    foreach (var goal in e.Value)
                    {
                        var d = goal;
                        if (d.Status != GoalStatus.Completed)
                            continue;
                        WriteGoalToTableRow(w, d);
                    }
                }
                w.WriteLine("|}");
                w.WriteLine();
                // Built the same way as the Completed table, but for cancelled goals.
                w.WriteLine("====== Canceled ======");
                w.WriteLine("{|");
                w.WriteLine("|-");
                w.WriteLine("! style=\"width:45px\" | Цель");
                w.WriteLine("! style=\"width:1000px\" | Описание");
                w.WriteLine("! style=\"width:50px\" | Приоритет");
                w.WriteLine("! style=\"width:100px\" |  Заказчик");
                w.WriteLine("! style=\"width:100px\" |  Ведущий");
                w.WriteLine("! style=\"width:110px\" |  Cтатус");
                w.WriteLine("! style=\"width:110px\" |  Обновлена");
                foreach (var entry in tags_dictionary)
                {
                    var e = entry;
                    e.Value.Sort(
                        (x, y) => Comparer<GoalStatus>.Default.Compare(x.Status, y.Status));
                    e.Value.Sort();
                    foreach (var goal in e.Value)
                    {
                        var d = goal;
                        if (d.Status != GoalStatus.Cancelled)
                            continue;
                        WriteGoalToTableRow(w, d);
                    }
                }
                w.WriteLine("|}");
                w.WriteLine();
            }
            // One export for the whole tags page, after which the temporary file is removed.
            var creditionals2 = "ulr:goal:cpp:tags \"" + temp_file2 + "\" " + FCreditionals;

            RunCommandLine(wikijet, creditionals2, FEnvPath);
            if (File.Exists(temp_file2))
                File.Delete(temp_file2);
        }
    }
}
