using System.IO;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.TestManagement.Actions;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// Runs a test script with all its data sets, or every script of an automatic tests folder.
	/// </summary>
	public class TestRunner : IBackgroundActionFactory
	{
		public IBackgroundAction Run(IIdeController controller, string fileName)
		{
			if (Directory.Exists(fileName)) return new ExecuteTestCasesAction(fileName, controller, true);
			return new ExecuteAllDatasetsAction(fileName, controller);
		}

		/// <summary>
		/// Scripts whose last run succeeded are not run again.
		/// </summary>
		public IBackgroundAction RunFailedOrNotExecuted(IIdeController controller, string fileName)
		{
			if (Directory.Exists(fileName)) return new ExecuteTestCasesAction(fileName, controller, false);
			return new ExecuteAllDatasetsAction(fileName, controller, false);
		}

		/// <summary>
		/// Forgets the last result of the script, or of every script of the folder; there is nothing
		/// to run in the background.
		/// </summary>
		public IBackgroundAction ResetStatus(IIdeController controller, string fileName)
		{
			var files = Directory.Exists(fileName) ? Directory.GetFiles(fileName, "*.utx") : new[] { fileName };
			foreach (var file in files) StatusCache.Instance.SetStatus(file, TestStatus.Unknown);
			return null;
		}
	}
}
