/*
 * Runs one test script once for each of its data sets, launching an external console host per set,
 * showing progress in a TestingController and storing the script's overall result in StatusCache.
 * The data sets are either passed in or read from the script's Datasets node. When a shared
 * controller is passed in, the constructor registers the test rows up front and Run leaves the run
 * and completed states to the owner. Otherwise CreateActionPage supplies a controller, and Run
 * registers the rows and switches the states itself. If rerunning is turned off and the cached
 * status is already Success, every set is reported as passed without launching anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zalnovel.Ide.Core;
using System.IO;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Diagnostics;
using Zalnovel.Parsing;
using Zalnovel.Ide.Plugins.ProjectMetaData;

namespace Zalnovel.Ide.Plugins.TestManagement.Actions
{
    class ExecuteAllDatasetsAction : BackgroundActionBase
    {
        /// <summary>
        /// Folder read from the EnvPath option; the console host is looked up there and run with it
        /// as the working directory.
        /// </summary>
        private readonly string FEnvPath;
        protected readonly string FFileName;
        private readonly IList<string> FDataSets;
		/// <summary>
		/// When false, a script whose cached status is Success is not run again.
		/// </summary>
		private readonly bool FRunAlreadyExecuted;

        private TestingController FTestPlayerLog = null;
        /// <summary>
        /// True only in the constructors that receive a shared controller, which register the rows
        /// there; Run then neither registers rows nor sets the run or completed state.
        /// </summary>
        private readonly bool FTestControllerInitialized = false;

		/// <summary>
		/// Replaces FTestPlayerLog with a fresh controller; the constructors without a controller
		/// need this to be called before Run.
		/// </summary>
		public override UIElement CreateActionPage()
		{
			FTestPlayerLog = new TestingController();
			return FTestPlayerLog;
		}
        /// <summary>
        /// Registers the script row, then one row per set named path plus "." plus the set, e.g.
        /// "a.utx" with sets X and Y gives rows "a.utx", "a.utx.X" and "a.utx.Y".
        /// </summary>
        public ExecuteAllDatasetsAction(string path, IList<string> sets, IIdeController controller, TestingController playerControl, bool runalreadyexecuted = true)
        {
            Image = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/testing.png";
            AutoShowLog = true;
            FRunAlreadyExecuted = runalreadyexecuted;
            FFileName = path;
            FDataSets = sets;
            var ext = Path.GetFileNameWithoutExtension(FFileName);
            Name = "Запуск теста: " + ext;
            // One stage more than the number of sets, e.g. three sets give 4.
            StagesCount = 1 + sets.Count;
            FEnvPath = controller.QueryOption("EnvPath");
            FTestPlayerLog = playerControl;
            FTestPlayerLog.AddTest(FFileName);
            foreach (var pair in FDataSets)
                FTestPlayerLog.AddTest(FFileName + "." + pair);
            FTestControllerInitialized = true;
        }
        public ExecuteAllDatasetsAction(string path, IList<string> sets, IIdeController controller, bool runalreadyexecuted = true)
        {
            Image = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/testing.png";
            AutoShowLog = true;
            FRunAlreadyExecuted = runalreadyexecuted;
            FFileName = path;
            FDataSets = sets;
            var ext = Path.GetFileNameWithoutExtension(FFileName);
            Name = "Запуск теста: " + ext;
            StagesCount = 1 + sets.Count;
            FEnvPath = controller.QueryOption("EnvPath");
        }
        /// <summary>
        /// Like the first constructor, but the sets are read from the script file through
        /// LoadDataSets.
        /// </summary>
        public ExecuteAllDatasetsAction(string path, IIdeController controller, TestingController playerControl, bool runalreadyexecuted = true)
        {
            Image = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/testing.png";
            AutoShowLog = true;
			FRunAlreadyExecuted = runalreadyexecuted;
            FFileName = path;
            var sets = LoadDataSets(path);
	        FDataSets = sets;
			var ext = Path.GetFileNameWithoutExtension(FFileName);
            Name = "Запуск теста: " + ext;
            StagesCount = 1 + sets.Count;
            FEnvPath = controller.QueryOption("EnvPath");
            FTestPlayerLog = playerControl;
            FTestPlayerLog.AddTest(FFileName);
            foreach (var pair in FDataSets)
                FTestPlayerLog.AddTest(FFileName + "." + pair);
            FTestControllerInitialized = true;
        }
        public ExecuteAllDatasetsAction(string path, IIdeController controller, bool runalreadyexecuted = true)
        {
            Image = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/testing.png";
            AutoShowLog = true;
			FRunAlreadyExecuted = runalreadyexecuted;
            FFileName = path;
            var sets = LoadDataSets(path);
	        FDataSets = sets;
			var ext = Path.GetFileNameWithoutExtension(FFileName);
            Name = "Запуск теста: " + ext;
            StagesCount = 1 + sets.Count;
            FEnvPath = controller.QueryOption("EnvPath");
        }

        /// <summary>
        /// Parses the file and returns the child keys of its Datasets node in order; if parsing
        /// yields null or there is no such node, the list is just "Default". A Datasets node with
        /// no children gives an empty list, so Run launches nothing and marks the script Success.
        /// </summary>
        static IList<string> LoadDataSets(string path)
        {
            var sets = new List<string>();
            var tokens = MetaTextParser.ParseFile(path, Terminator.Instance);
            if (tokens == null)
            {
                sets.Add("Default");
                return sets;
            }
            var dataset = tokens.QueryNode("Datasets");
            if (dataset == null)
            {
                sets.Add("Default");
                return sets;
            }
            foreach (var pair in dataset.Nodes)
                sets.Add(pair.Key);
            return sets;
        }

        protected override void Run()
        {
            // Only reached with a controller from CreateActionPage, whose rows are still empty.
            if (!FTestControllerInitialized)
            {
                FTestPlayerLog.AddTest(FFileName);
                foreach (var pair in FDataSets)
                    FTestPlayerLog.AddTest(FFileName + "." + pair);
                FTestPlayerLog.SetRunState();
            }

            // Runs when rerunning is allowed or the cached status is anything but Success,
            // including no status yet.
            if (FRunAlreadyExecuted || StatusCache.Instance.GetStatus(FFileName) != TestStatus.Success)
            {
				StatusCache.Instance.SetStatus(FFileName, TestStatus.Running);
                var oper = Path.Combine(FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
                var failed = new List<string>();
                var ok = new List<string>();
                FTestPlayerLog.StartTest(FFileName);
                // The break flag is checked before each set, so a stop skips the remaining sets
                // and the result below is based only on the sets already run.
                foreach (var pair in FDataSets)
                {
                    if (FTestPlayerLog.BreakPressed == true)
                    {
                        LoggingStream.RegisterMessage(Severity.Warning, "Исполнение прервано пользователем");
                        break;
                    }
                    FTestPlayerLog.StartTest(FFileName + "." + pair);
                    // Quotes inside the set name are escaped, e.g. set a"b becomes -dataset
                    // "a\"b".
                    var args = " -main Eldavel.Framework.Kernel.Tester -script \"" + FFileName +
                               "\" -dataset \"" + pair.Replace("\"", "\\\"") + "\"";
                    // A false result counts the set as failed, and the loop moves on to the next
                    // set.
                    if (!RunCommandLine(oper, args, FEnvPath))
                    {
                        LoggingStream.RegisterMessage(Severity.Error, "Ошибка исполнения теста");
                        failed.Add(pair);
                        FTestPlayerLog.TestFailed(FFileName + "." + pair);
                    }
                    else
                    {
                        ok.Add(pair);
                        FTestPlayerLog.TestFinished(FFileName + "." + pair);
                    }
                }
                // A single failed set marks the whole script Failed, and both the failed and the
                // passed sets are listed.
                if (failed.Count > 0)
                {
                    LoggingStream.RegisterMessage(Severity.Error, "Статистика:");
                    foreach (var fail in failed)
                        LoggingStream.RegisterMessage(Severity.Error, "набор данных - " + fail + " - отказ");
                    foreach (var fail in ok)
                        LoggingStream.RegisterMessage(Severity.Message, "набор данных - " + fail + " - успех");
                    StatusCache.Instance.SetStatus(FFileName, TestStatus.Failed);
                    FTestPlayerLog.TestFailed(FFileName);
                }
                else
                {
                    LoggingStream.RegisterMessage(Severity.Message, "Статистика:");
                    foreach (var pass in ok)
                        LoggingStream.RegisterMessage(Severity.Message, "набор данных - " + pass + " - успех");
                    StatusCache.Instance.SetStatus(FFileName, TestStatus.Success);
                    FTestPlayerLog.TestFinished(FFileName);
                }
            }
            else
            {
                // Cached Success with rerunning off: no process is started, and each set row is
                // only started and finished so the controller shows it as passed.
                LoggingStream.RegisterMessage(Severity.Message, "Статистика:");
                foreach (var pair in FDataSets)
                {
                    LoggingStream.RegisterMessage(Severity.Message, "набор данных - " + pair + " - успех");
                    FTestPlayerLog.StartTest(FFileName + "." + pair);
                    FTestPlayerLog.TestFinished(FFileName + "." + pair);
                }
                FTestPlayerLog.TestFinished(FFileName);
            }
            // Closes the state that was opened at the start of Run when this action owns its
            // controller.
            if (!FTestControllerInitialized)
                FTestPlayerLog.SetCompletedState();
        }
    }
}
