/*
 * Runs one test script with a single data set by launching the console host from the EnvPath
 * folder, then records the outcome in StatusCache and in a controller that CreateActionPage must
 * create before Run. On failure it marks the script Failed, completes the controller and then
 * throws, so the action ends in error after the display is already updated.
 */
using Zalnovel.Ide.Core;
using System.IO;
using Zalnovel.Meta;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using System;
using System.Windows;

namespace Zalnovel.Ide.Plugins.TestManagement.Actions
{
	class ExecuteTestCaseAction : BackgroundActionBase
	{
		private readonly string FEnvPath;
		protected readonly string FFileName;
		private readonly string FDataSet;

		private TestingController FTestPlayerLog = null;

		public ExecuteTestCaseAction(string path, string set, IIdeController controller)
		{
			Image = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/testing.png";
			FFileName = path;
			FDataSet = set;
			var ext = Path.GetFileNameWithoutExtension(FFileName);
			Name = "Запуск теста: " + ext;
			StagesCount = 1;
			FEnvPath = controller.QueryOption("EnvPath");
		}

		public override UIElement CreateActionPage()
		{
			FTestPlayerLog = new TestingController();
			return FTestPlayerLog;
		}
		protected override void Run()
		{
			FTestPlayerLog.AddTest(FFileName);

			FTestPlayerLog.SetRunState();
			StatusCache.Instance.SetStatus(FFileName, TestStatus.Running);
			var oper = Path.Combine(FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
			var args = " -main Eldavel.Framework.Kernel.Tester -script \"" + FFileName +
					   "\" -dataset \"" + (FDataSet == null ? null : FDataSet.Replace("\"", "\\\"")) + "\"";
			// The status and controller updates come before the throw because nothing after it
			// runs.
			if (!RunCommandLine(oper, args, FEnvPath))
			{
				LoggingStream.RegisterMessage(Severity.Error, "Ошибка исполнения теста");
				StatusCache.Instance.SetStatus(FFileName, TestStatus.Failed);
				FTestPlayerLog.TestFailed(FFileName);
				FTestPlayerLog.SetCompletedState();
				throw new Exception("Ошибка исполнения теста");
			}
			StatusCache.Instance.SetStatus(FFileName, TestStatus.Success);
			FTestPlayerLog.SetCompletedState();
			FTestPlayerLog.TestFinished(FFileName);
		}
	}
}
