/*
 * Runs every file matching *.utx directly in a root folder, except names ending in checklist.utx,
 * by building one ExecuteAllDatasetsAction per file. Each of these shares this action's controller
 * and log stream and is run synchronously in turn.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zalnovel.Ide.Core;
using System.IO;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Meta;

namespace Zalnovel.Ide.Plugins.TestManagement.Actions
{
	class ExecuteTestCasesAction : BackgroundActionBase
	{
		private readonly string FRoot;
		private TestingController FTestPlayerLog = null;
		private readonly IIdeController FController;
		private readonly bool FRunAlreadyExecuted;

		public override UIElement CreateActionPage()
		{
			FTestPlayerLog = new TestingController();
			return FTestPlayerLog;
		}
		public ExecuteTestCasesAction(string root, IIdeController controller, bool runalreadyexecuted = true)
		{
			AutoShowLog = true;
			Image = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/testing.png";
			FRoot = root;
			Name = "Запуск пакета тестов";
			StagesCount = 1;
			FController = controller;
			FRunAlreadyExecuted = runalreadyexecuted;
		}
		protected override void Run()
		{
			FTestPlayerLog.SetRunState();
			var starters = new List<ExecuteAllDatasetsAction>();
			// GetFiles without a search option looks only in the top folder, not in subfolders.
			foreach (var f in Directory.GetFiles(FRoot, "*.utx"))
			{
				if (!f.EndsWith("checklist.utx"))
				{
					// Each constructor parses its file and registers its rows at once, so all
					// tests are listed before any of them runs.
					starters.Add(new ExecuteAllDatasetsAction(f, FController, FTestPlayerLog, FRunAlreadyExecuted));
					// When rerunning, cached results are cleared to Unknown.
					if (FRunAlreadyExecuted)
						StatusCache.Instance.SetStatus(f, TestStatus.Unknown);
				}
			}

			// One stage per file plus one.
			StagesCount = 1 + starters.Count;
			foreach (var starter in starters)
			{
				Stage += 1;
				Details = starter.Name;
				// Checked before each file; each file also checks the flag between its own sets.
				if (FTestPlayerLog.BreakPressed == true)
				{
					LoggingStream.RegisterMessage(Severity.Warning, "Исполнение прервано пользователем");
					break;
				}

				starter.LoggingStream = LoggingStream;
				starter.StartSync();
			}
			FTestPlayerLog.SetCompletedState();
		}
	}
}
