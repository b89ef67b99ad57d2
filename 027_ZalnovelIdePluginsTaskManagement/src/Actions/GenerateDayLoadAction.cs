using System;
using System.Collections.Generic;
using System.IO;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
	/// <summary>
	/// Генерация шаблона распределения дневной нагрузки
	/// </summary>
	internal class GenerateDayLoadAction : BackgroundActionBase
	{
	    private readonly TaskList FTaskList;
		private readonly string FTimeTrack;
		
		/// <summary>
		/// Инициализация
		/// </summary>
		/// <param name="date">Дата для построения.</param>
		/// <param name="list">Дескриптор списка работ</param>
		/// <param name="controller">Контроллер IDE.</param>
		public GenerateDayLoadAction(DateTime date, TaskList list, IIdeController controller)
		{
			Name = "Генерация дневной нагрузки";
			FTaskList = list;
			//
			StagesCount = 5;
			//
			string s = date.ToString("yyyyMMdd");
			FTimeTrack = controller.QueryOption("Workspace") + @"\Products\TimeTracks\" + s + ".track";
		}

		/// <summary>
		/// Исполнение действия
		/// </summary>
		protected override void Run()
		{
			// An existing track for the date is never overwritten, so hand edits survive repeated
			// runs.
			if (File.Exists(FTimeTrack))
				return;
            // Получить список исполнителей
            var load = new Dictionary<string, DeveloperInfo>();
			foreach (GoalDescriptor goal in FTaskList.Goals)
			{
				if (!goal.HideFromDailyReport)
				{
					// Goals under a paused or cancelled ancestor are skipped, though the goal's
					// own Paused status is handled by the switch.
					if (IsNotPaused(goal.ParentGoal))
						switch (goal.Status)
						{
							case GoalStatus.Completed:
							case GoalStatus.Planned:
							case GoalStatus.Cancelled:
							case GoalStatus.Paused:
							case GoalStatus.Initial:
                            case GoalStatus.Define:
								break;
							case GoalStatus.Acceptance:
							case GoalStatus.Review:
								RegisterGoal(load, goal, true);
								break;
							case GoalStatus.Development:
							case GoalStatus.Planning:
							case GoalStatus.Design:
								RegisterGoal(load, goal, false);
								break;
						}
				}
			}
			//
			var fs = new StreamWriter(File.OpenWrite(FTimeTrack));
			//
			try
			{
				foreach (KeyValuePair<string, DeveloperInfo> entry in load)
				{
					fs.WriteLine(entry.Key);
					fs.WriteLine("  ; Активные");
					if (entry.Value.ActiveGoals.Count > 0)
					{
						// Eight hours are split evenly by integer division, e.g. 3 goals give 2
						// each, leaving 2 hours unassigned; more than 8 goals give 0.
						int h = 8 / entry.Value.ActiveGoals.Count;
						foreach (string z in entry.Value.ActiveGoals)
						{
							string x = z;
							fs.WriteLine("  {0} : {1}", x, h);
						}
					}
					// Review and acceptance goals are listed with zero hours for the developer to
					// fill in.
					fs.WriteLine("  ; Приемка и ревью");
					foreach (string z in entry.Value.InReview)
					{
						string x = z;
						fs.WriteLine("  {0} : {1}", x, 0);
					}
				}
			}
			finally
			{
				if (fs != null) fs.Dispose();
			}
		}

	    /// <summary>
		/// Определение информации для проставления в проводку
		/// </summary>
		private class DeveloperInfo
		{
			public DeveloperInfo()
			{
				ActiveGoals = new List<string>();
				InReview = new List<string>();
			}
			
			/// <summary>
			/// Список активных задач
			/// </summary>
			public List<string> ActiveGoals { get; private set; }
			
			/// <summary>
			/// Список задач, находящихся в приемке и ревью
			/// </summary>
			public List<string> InReview { get; private set; }
		}

		/// <summary>
		/// Проверить, что цель не на паузе
		/// </summary>
		/// <param name="p">Идентификатор цели</param>
		/// <returns>Цель не на паузе и её родители не на паузе</returns>
		private bool IsNotPaused(string p)
		{
			// An empty parent id ends the walk: a root goal counts as not paused.
			if (String.IsNullOrEmpty(p))
				return true;
			//
			var d = FTaskList.QueryGoal(p);
			if (d != null)
			{
				switch (d.Status)
				{
					case GoalStatus.Cancelled:
					case GoalStatus.Paused:
						return false;
					default:
						// The check walks up the parent chain until a root or an unknown id is
						// reached.
						return IsNotPaused(d.ParentGoal);
				}
			}
			//
            return true;
		}

		/// <summary>
		/// Регистрация работы в дневной проводке на разработчика
		/// </summary>
		/// <param name="load">Накапливающий словарь проводок</param>
		/// <param name="d">Дескриптор цели</param>
		/// <param name="isReview">Работа выполняется в режиме Приемки/Ревью</param>
		private static void RegisterGoal(Dictionary<string, DeveloperInfo> load, GoalDescriptor d, bool isReview)
		{
			DeveloperInfo i;
			//
			if (!load.TryGetValue(d.Leader, out i))
			{
				i = new DeveloperInfo();
				load[d.Leader] = i;
			}
			//
			if (isReview)
			{
				i.InReview.Add(d.Id);
				return;
			}
			i.ActiveGoals.Add(d.Id);
		}
	}
}
