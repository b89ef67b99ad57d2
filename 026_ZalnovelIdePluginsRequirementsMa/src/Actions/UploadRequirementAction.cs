/*
 * Publishes one requirement as a two-stage background action. The constructor reads the
 * environment folder, wiki user and password from the controller and reserves a temporary file
 * name. Run first calls rcl.exe with the group file, the temporary file and the index, then calls
 * WikiJet.exe with a page key built from the index, that temporary file and the credentials.
 */
using Zalnovel.Ide.Core;
using System.IO;

namespace Zalnovel.Ide.Plugins.RequirementsManagement.Actions
{
	public class UploadRequirementAction : BackgroundActionBase
	{
		private readonly string FEnvPath;
		private readonly string FCreditionals;
		private readonly string FName;
		private readonly string FGroupPath;
		private readonly string FIndex;

		public UploadRequirementAction(string groupPath, string index, IIdeController controller)
		{
			Name = "Публикация: " + index;
			FGroupPath = groupPath;
			FIndex = index;
			StagesCount = 2;

			FEnvPath = controller.QueryOption("EnvPath");
			// The leading space lets this string be added directly to the end of the WikiJet
			// argument line.
			FCreditionals = " " + controller.QueryOption("WikiUser") + " " + controller.QueryOption("WikiPassword");
			FName = controller.QueryTemporaryFileName("wiki");
		}

		protected override void Run()
		{
			string exe = Path.Combine(FEnvPath, "rcl.exe");
			string wiki = FEnvPath + Path.DirectorySeparatorChar + "WikiJet.exe";
			string args;

			args = "\"" + FGroupPath + "\" \"" + FName + "\" " + FIndex;
			RunCommandLine(exe, args, FEnvPath);
			// Marks the first of the two stages as finished before the upload starts.
			Stage = 1;

			args = "ulr:productlist:requirements:" + FIndex + " \"" + FName + "\"" + FCreditionals;
			RunCommandLine(wiki, args, FEnvPath);
		}
	}
}
