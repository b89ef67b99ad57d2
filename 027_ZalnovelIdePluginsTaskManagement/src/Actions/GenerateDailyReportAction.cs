/*
 * Builds an HTML daily report for one date from the task list and that day's time-track file,
 * saves it in the temporary-files folder and asks the plug-in to open it. Run parses the track
 * file into FTimeTrackData, then writes a ticket table through LoadTickets and one section per tag
 * group through ExportReportSection, first for commercial goals and then for the rest. Each
 * section writes root goals with ExportGoalData, which recurses into child goals and gets logged
 * hours from GetGoalActivity. FTimeTrackData is state shared by LoadTickets, DetectTickets and
 * GetGoalActivity, so it must be parsed before any of them runs. SendDailyReportAction derives
 * from this class and reuses Run, FDateTime and GetReportFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
	/// <summary>
	/// Генерация ежедневного отчета по работам
	/// </summary>
	internal class GenerateDailyReportAction : BackgroundActionBase
	{
		/// <summary>
		/// Список работ
		/// </summary>
		private readonly TaskList FTaskList;
		/// <summary>
		/// Папка временных файлов
		/// </summary>
		private readonly string FTemporaryFolder;
		/// <summary>
		/// Дата построения отчета
		/// </summary>
		protected readonly DateTime FDateTime;
		/// <summary>
		/// Имя отчета
		/// </summary>
		private readonly string FReportName;
		/// <summary>
		/// Путь к файлу учета времени
		/// </summary>
		private readonly string FTimeTrack;
		/// <summary>
		/// Данные учета времени
		/// </summary>
		private MetaTextLine FTimeTrackData;

		/// <summary>
		/// Инициализация действия
		/// </summary>
		/// <param name="date">Дата построения</param>
		/// <param name="list">Список работ.</param>
		/// <param name="controller">Контроллер IDE</param>
		public GenerateDailyReportAction(DateTime date, TaskList list, IIdeController controller)
		{
			Name = "Генерация дневного отчета";
			FTaskList = list;
			FDateTime = date;
			//
			StagesCount = 5;
			//
			FTemporaryFolder = controller.QueryOption("TemporaryFiles");
			// The eight-digit year-month-day key names both files for this date: the HTML report
			// in the temporary folder and the .track file under the workspace, so both always
			// refer to the same day.
			FReportName = FDateTime.ToString("yyyyMMdd");
			//
			FTimeTrack = controller.QueryOption("Workspace") + @"\Products\TimeTracks\" + FReportName + ".track";
		}

		/// <summary>
		/// Исполнение действия
		/// </summary>
		protected override void Run()
		{
			Details = "Инициализация";
			// The track file is parsed once, before any HTML is written. LoadTickets and
			// GetGoalActivity both read FTimeTrackData, and each treats a null value as no logged
			// time.
			string reportFile = GetReportFileName();
			//
			FTimeTrackData = MetaTextParser.ParseFile(FTimeTrack, Terminator.Instance);
			//
			using (StreamWriter w = new StreamWriter(File.Create(reportFile)))
			{
				// The writer wraps File.Create, so a report already written for the same date is
				// overwritten. It is disposed at the end of the using block, which flushes the
				// file before it is opened or read back as a mail body.
				w.WriteLine("<html>");
				w.WriteLine("<head>");
				w.WriteLine(@"<meta http-equiv=""content-type"" content=""text/html; charset=UTF-8"">");
                w.WriteLine(@"<meta name=""author"" content=""Иванов И.Е."">");
                w.WriteLine("</head>");
				w.WriteLine("<body>");
				//
                w.WriteLine("<h1>Отчет {0}</h1>", FDateTime.ToString("dd.MM.yyyy"));
                
				w.WriteLine("<h1>1. КЛИЕНТСКИЙ БЛОК ELDAVEL</h1>");

				w.WriteLine("<h2>1.1. Вторая линия клиентского блока</h2>");
				// This section is built only from the track file and does not use the task list.
				LoadTickets(w);
				
				w.WriteLine("<h2>1.2. Коммерческие цели</h2>");
				
				// Each call keeps root goals that carry one of the listed tags and whose
				// IsCommerce equals the flag. A tag group such as "framework" and "tools" shares
				// one heading, and a goal carrying both tags is written once for each matching
				// tag.
				ExportReportSection(w, true, new List<string> { "pos" }, "1.2.1. POS-терминалы");
				ExportReportSection(w, true, new List<string> { "emv" }, "1.2.2. EMV");
				ExportReportSection(w, true, new List<string> { "framework", "tools" }, "1.2.3. Технологическое развитие (R&D)");
				ExportReportSection(w, true, new List<string> { "service", "drivers" }, "1.2.4. EFTPOS-сервис");
				ExportReportSection(w, true, new List<string> { "proto" }, "1.2.5. Прототипы");

                w.WriteLine("<h2>1.3. Развитие</h2>");
				
				// The same tag groups are repeated with the flag set to false, so a goal is placed
				// under 1.2 or 1.3 by its IsCommerce value alone.
				ExportReportSection(w, false, new List<string> { "pos" }, "1.3.1. POS-терминалы");
				ExportReportSection(w, false, new List<string> { "emv" }, "1.3.2. EMV");
				ExportReportSection(w, false, new List<string> { "framework", "tools" }, "1.3.3. Технологическое развитие (R&D)");
				ExportReportSection(w, false, new List<string> { "service", "drivers" }, "1.3.4. EFTPOS-сервис");
				ExportReportSection(w, false, new List<string> { "proto" }, "1.3.5. Прототипы");
				//
				w.WriteLine("<p>Отчет составил:<br/>");
				w.WriteLine("<i>&nbsp;&nbsp;к.т.н., руководитель отдела разработки клиентских и встраиваемых систем,<br/>&nbsp;&nbsp;Иванов И.Е.</i>");
				w.WriteLine("</p>");
				//
				w.WriteLine("</body>");
				w.WriteLine("</html>");
			}
			//
            PlugIn.Instance.OpenDailyReport(reportFile);
		}

		/// <summary>
		/// Определить имя файла
		/// </summary>
		/// <returns></returns>
		protected string GetReportFileName()
		{
			// This path is rebuilt from constructor fields on every call, so Run and
			// SendDailyReportAction, which reads the file back, get the same path.
			return FTemporaryFolder + @"\" + FReportName + ".htm";
		}

		/// <summary>
		/// Определить список тикетов
		/// </summary>
		/// <returns></returns>
		private List<string> DetectTickets()
		{
			// The top-level nodes of the track data are walked first. Their keys are later passed
			// to TranslateName and compared with goal leaders, so they act as participant logins.
			// Each child key that does not start with "t0", "t1" or "t2" counts as a ticket.
			var result = new List<string>();
			foreach (var date in FTimeTrackData.Nodes)
			{
				foreach (var person in date.Nodes)
				{
					// A key logged under several top-level nodes is added once for each
					// occurrence.
					if (!(person.Key.StartsWith("t0") || person.Key.StartsWith("t1") || person.Key.StartsWith("t2")))
						result.Add(person.Key);
				}
			}
			//
			return result;
		}

		/// <summary>
		/// Экспортировать работы второй линии
		/// </summary>
		/// <param name="w">Поток вывода</param>
		private void LoadTickets(StreamWriter w)
		{
			// If there is no parsed track data, a placeholder paragraph is written instead of a
			// table.
			if (FTimeTrackData == null)
			{
				w.WriteLine("<p>Нет тикетов.</p>");
				return;
			}
			//
			List<string> tickets = DetectTickets();
			//
			w.WriteLine(@"<table style=""border-collapse: collapse; width:100%;"">");
			w.WriteLine("<tr>");
			w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; background:#EFEFEF; font-weight: bold;"" width=""5%"">Тикет</td>");
			w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; background:#EFEFEF; font-weight: bold;"" width=""67%"">Резолюция</td>");
			w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; background:#EFEFEF; font-weight: bold;"" width=""7%"">Ведущий</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; background:#EFEFEF; font-weight: bold;"" width=""4%"">Мин.</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; background:#EFEFEF; font-weight: bold;"" width=""4%"">Макс.</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; background:#EFEFEF; font-weight: bold;"" width=""5%"">Факт.</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; background:#EFEFEF; font-weight: bold;"" width=""8%"">Статус.</td>");
			w.WriteLine("</tr>");
            // These accumulators are reset for each ticket. For example, ticket X logged as 2
            // under login a and as 3 under login b gives time "a<br/>b<br/>" (after name
            // translation) and goal "2 ч.<br/>3 ч.<br/>".
            string goal, comment, time;
			foreach (var ticket in tickets)
			{
                goal = "";
                comment = "";
                time = "";
                //
				foreach (var date in FTimeTrackData.Nodes)
				{
                    var group = date.QueryNode(ticket);
                    if (group != null)
                    {
                        // When several top-level nodes carry a Comment for the ticket, the one
                        // that comes last in node order wins.
                        var commentNode = group.QueryNode("Comment");
                        if (commentNode != null)
                            comment = commentNode.KeyValue;
                        //
                        time += TranslateName(date.Key) + "<br/>";
                        //
                        goal += group.KeyValue;
                        goal += " ч.<br/>";
                    }
				}
				w.WriteLine("<tr>");
				w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" >{0}</td>", ticket);
                w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" >{0}</td>", comment);
                w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" >{0}</td>", time);
                // The Min, Max and Status cells stay empty for tickets. Only the fact column is
                // filled, with the hours collected above.
                w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" ></td>");
                w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" ></td>");
                w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" >{0}</td>", goal);
                w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" ></td>");
				w.WriteLine("</tr>");
			}
			w.WriteLine("</table>");
		}

	    /// <summary>Экспортировать раздел отчета</summary>
		/// <param name="w">Поток вывода</param>
		/// <param name="commerce">Это коммерческие цели</param>
		/// <param name="tags">Список меток для отбора</param>
		/// <param name="label">Заголовок секции</param>
		private void ExportReportSection(StreamWriter w, bool commerce, IEnumerable<string> tags, string label)
		{
			// Two tables are written for each section: goals in work, selected through IsActive
			// for the report date, and goals with status Paused or Define. The first header cell
			// spans four columns, so nested child rows can take indent cells out of that width.
			w.WriteLine("<h3>{0}</h3>", label);
			//
			w.WriteLine(@"<table style=""border-collapse: collapse; width:100%;"">");
			w.WriteLine("<tr>");
			w.WriteLine(@"<td colspan=""4"" style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""72%"">Цели в работе</td>");
			w.WriteLine(@"<td style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""7%"">Ведущий</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""4%"">Мин.</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""4%"">Макс.</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""5%"">Факт.</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""8%"">Статус.</td>");
			w.WriteLine("</tr>");
			//
			foreach (var t in tags)
			{
				string vTag = t;
				foreach (var goal in FTaskList.Goals)
				{
					GoalDescriptor d = goal;
					// Only root goals, those with an empty ParentGoal, start a row here; their
					// children are written by ExportGoalData itself.
					if (String.IsNullOrEmpty(d.ParentGoal))
        				if (!d.HideFromDailyReport)
        					if (d.IsActive(FDateTime))
        						if (CheckTag(d.Tags, vTag))
        							if (d.IsCommerce == commerce)
        								ExportGoalData(w, d);
				}
			}
			//
			w.WriteLine("</table>");
			//
			w.WriteLine("<br/>");
			//
			w.WriteLine(@"<table style=""border-collapse: collapse; width:100%;"">");
			w.WriteLine("<tr>");
            w.WriteLine(@"<td colspan=""4"" style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""72%"">Цели на паузе</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""7%"">Ведущий</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""4%"">Мин.</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""4%"">Макс.</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""5%"">Факт.</td>");
            w.WriteLine(@"<td style=""border: 1px solid #333; background:#EFEFEF; padding: 2px; font-weight: bold;"" width=""8%"">Статус.</td>");
			w.WriteLine("</tr>");
			//
			foreach (var t in tags)
			{
				string vTag = t;
				foreach (var goal in FTaskList.Goals)
				{
					GoalDescriptor d = goal;
					// This table uses the status instead of IsActive, and otherwise applies the
					// same root, hidden, tag and commerce filters as the first table.
					if (String.IsNullOrEmpty(d.ParentGoal))
						if (!d.HideFromDailyReport)
    						if (d.Status == GoalStatus.Paused || d.Status == GoalStatus.Define)
        						if (CheckTag(d.Tags, vTag))
        							if (d.IsCommerce == commerce)
        								ExportGoalData(w, d);
				}
			}
			//
			w.WriteLine("</table>");
		}

		/// <summary>
		/// Проверить наличие корневой метки
		/// </summary>
		/// <param name="tags">Проверяемая коллекция</param>
		/// <param name="tag">Имя метки</param>
		/// <returns></returns>
		private static bool CheckTag(ICollection<string> tags, string tag)
		{
			// Membership is tested with the collection's own Contains.
			return tags.Contains(tag);
		}

		/// <summary>
		/// Экспортировать данные по работе
		/// </summary>
		/// <param name="w">Поток вывода</param>
		/// <param name="d">Дескриптор цели</param>
		/// <param name="level">Уровень вложенности</param>
		private void ExportGoalData(StreamWriter w, GoalDescriptor d, int level = 0)
		{
			// The child goals found by the loop further down are written before this row's closing
			// tag.
			w.WriteLine("<tr>");
			//
			for (int l = 0; l < level; l++)
			{
				w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; width:1%; background:#EEE;""></td>");
			}
			//
			w.WriteLine(@"<td colspan=""{3}"" style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" ><b>{0}</b> : {1}<br/>Заказчик:<i>{2}</i></td>", d.Id, d.Name, TranslateName(d.Customer), 4 - level);
			w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" >{0}</td>", TranslateName(d.Leader));
			// A Min or Max of zero or less is written as an empty cell, not as "0 ч.".
			if (d.Min > 0)
                w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" >{0} ч.</td>", d.Min); 
			else
				w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" ></td>");
            if (d.Max > 0)
                w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" >{0} ч.</td>", d.Max);
            else
                w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" ></td>");
			string activity = GetGoalActivity(d);
			w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" >{0}</td>", activity);
			// The status label is bold and followed by the goal comment in small type; the comment
			// is inserted as raw HTML.
			string stateString = "<b>" + StatusToString(d.Status) + "</b><br/> <span style=\"font-size:small\">" + d.Comment + "</span>";
			w.WriteLine(@"<td style=""border: 1px solid #333; padding: 2px; vertical-align:top;"" >{0}</td>", stateString);
			foreach (var goal in FTaskList.Goals)
			{
				// A child qualifies if it is not hidden and is active on the report date or has
				// status Planning or Define. Each recursion raises the level by one, and it ends
				// only if the parent links form no cycle.
				if (goal.ParentGoal == d.Id)
					if (!goal.HideFromDailyReport)
						if (goal.IsActive(FDateTime) || goal.Status == GoalStatus.Planning || goal.Status == GoalStatus.Define)
							ExportGoalData(w, goal, level + 1);
			}
			w.WriteLine("</tr>");
		}

		/// <summary>
		/// Определить затраты, выполняемые в рамках работы
		/// </summary>
		/// <param name="d">Дескриптор цели</param>
		/// <returns></returns>
		private string GetGoalActivity(GoalDescriptor d)
		{
            // Without track data the fact cell stays empty.
            if (FTimeTrackData == null)
                return "";
            //
			List<Tuple<string, string, string>> results = new List<Tuple<string, string, string>>();
			// One entry (top-level key, hours, comment) is collected for each top-level node that
			// has a child keyed by the goal id. A missing comment is stored as an empty string.
			foreach (var date in FTimeTrackData.Nodes)
			{
				var group = date.QueryNode(d.Id);
				if (group != null)
				{
					var comment = group.QueryNode("Comment");
					if (comment != null)
					{
						results.Add(new Tuple<string, string, string>(date.Key, group.KeyValue, comment.KeyValue));
					}
					else
						results.Add(new Tuple<string, string, string>(date.Key, group.KeyValue, ""));
				}
			}
            //
            string result = "";
            // The number of entries selects the format. With none, it falls back to the leader's
            // own top-level node, whose value is used as is, without " ч.", and only if that node
            // has no children. With one, the name is dropped when the entry belongs to the leader.
            // With more, every entry is named.
            switch (results.Count)
            {
				case 0:
                    var leader = FTimeTrackData.QueryNode(d.Leader);
					if (leader != null)
						if (leader.Nodes.Count == 0)
            				result += leader.KeyValue;
					return result;
				case 1:
					foreach (var x in results)
					{
						// For example, a single entry of 4 hours from the leader gives "4
						// ч.<br/>", while one from another login gives "Name, 4 ч.<br/>".
						if (x.Item1 == d.Leader)
							result += x.Item2;
						else
							result += TranslateName(x.Item1) + ", " + x.Item2;
						result += " ч.<br/>";
						if (!String.IsNullOrEmpty(x.Item3))
							result += "<span style=\"font-size:small\">" + x.Item3 + "</span><br/>";
					}
            		return result;
            }
			// With two or more entries, every line names its participant, even when it is the
			// leader, for example "A, 2 ч.<br/>B, 3 ч.<br/>", and each non-empty comment adds a
			// small-type line.
			foreach (var x in results)
			{
				result += TranslateName(x.Item1) + ", " + x.Item2;
				result += " ч.<br/>";
				if (!String.IsNullOrEmpty(x.Item3))
					result += "<span style=\"font-size:small\">" + x.Item3 + "</span><br/>";
			}
			return result;
		}

		/// <summary>
		/// Преобразовать состояние в строку
		/// </summary>
		/// <param name="s">Состояние</param>
		/// <returns></returns>
		private static string StatusToString(GoalStatus s)
		{
			// Every status listed here has its own label, and only Completed is wrapped in a
			// coloured span. Any other value falls to the "G" format, which gives the enum name,
			// or the number if the value is not defined.
			switch (s)
			{
				case GoalStatus.Completed:
					return @"<span color=""green"">Завершена</span>";
				case GoalStatus.Acceptance:
					return "Приемка";
				case GoalStatus.Review:
					return "Ревью";
				case GoalStatus.Development:
					return "Разработка";
				case GoalStatus.Planning:
					return "Планирование";
				case GoalStatus.Design:
					return "Проектирование";
				case GoalStatus.Define:
					return "Постановка";
				case GoalStatus.Planned:
					return "Запланирована";
				case GoalStatus.Cancelled:
					return "Отменена";
				case GoalStatus.Paused:
					return "На паузе";
				case GoalStatus.Initial:
					return "Создана";
				default:
					return String.Format("{0:G}", s);
			}
		}

		/// <summary>
		/// Получить имя участника в человеческом формате
		/// </summary>
		/// <param name="s">Логин участника</param>
		/// <returns>Имя участника</returns>
		private static string TranslateName(string s)
		{
			// Known logins map to display names and "Not assigned" maps to "N/A". Any other value,
			// including track keys and customer names, is returned unchanged.
			switch (s)
			{
				case "a.smirnov":
					return "Смирнов А.А.";
				case "b.sidorov":
					return "Сидоров Б.Е.";
				case "i.ivanov":
					return "Иванов И.Е.";
				case "a.kuznetsov":
					return "Кузнецов А.А.";
				case "d.popov":
					return "Попов Д.";
				case "s.vasiliev":
					return "Васильев С.";
				case "a.sokolov":
					return "Соколов А.";
				case "v.mikhailov":
					return "Михайлов В.";
				case "d.novikova":
					return "Новикова Д.А.";
				case "a.fedorov":
					return "Федоров А.";
				case "v.morozov":
					return "Морозов В.";
				case "t.volkova":
					return "Волкова Т.";
				case "s.alekseev":
					return "Алексеев С.";
				case "m.lebedev":
					return "Лебедев М.";
				case "m.semenov":
					return "Семенов М.";
				case "e.egorov":
					return "Егоров Е.";
				case "n.pavlov":
					return "Павлов Н.";
				case "y.kozlov":
					return "Козлов Ю.";
				case "Not assigned":
					return "N/A";
				default:
					return s;
			}
		}
	}
}
