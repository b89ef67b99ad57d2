/*
 * Publishes a module descriptor file to a wiki as a background action. The constructor reads the
 * environment folder and the wiki user and password from the controller's options. Run then
 * creates a temp folder, looks up the component name and target, and runs mcl.exe to convert the
 * descriptor into temp.wiki. It then runs WikiJet.exe to upload that page to a productlist address
 * and deletes the temp folder.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions {
	using System.IO;
	using Zalnovel.Ide.Core;
	
	public class UploadModuleDescriptorAction : BackgroundActionBase {
		readonly string FEnvPath;
		readonly string FCreditionals;
		readonly string FFileName;

		public UploadModuleDescriptorAction(string path, IIdeController controller) {

			FFileName = path;
			var name = Path.GetFileNameWithoutExtension(path);
			Name = "Публикация: " + name;
			StagesCount = 4;

			FEnvPath = controller.QueryOption("EnvPath");
			// The leading space lets this be appended straight after the last file argument of the
			// WikiJet command line.
			FCreditionals = " " + controller.QueryOption("WikiUser") + " " +
				controller.QueryOption("WikiPassword");
		}
		
		protected override void Run() {
			var zalnovelcmd = Path.Combine(FEnvPath,"mcl.exe");
			var wikijet = FEnvPath + Path.DirectorySeparatorChar + "WikiJet.exe";

			// The temp folder sits three directory levels above the file, e.g. a\b\c\d\f.xml gives
			// a\b\temp.
			var tmp = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(FFileName))) + "\\temp";
			if (!Directory.Exists(tmp)) { Directory.CreateDirectory(tmp); }
			
			Stage = 1;
			string componentName;
			string componentTarget;
			
			// The same three-levels-up folder identifies the component whose name and target are
			// looked up.
			Zalnovel.Ide.Plugins.ProjectMetaData.WorkspaceData.GetComponentNameAndTarget(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(FFileName))), out componentName, out componentTarget);
			
			var arguments = "\"" + FFileName + "\" \"" + tmp + "\\temp.wiki\" " + componentTarget;
			RunCommandLine(zalnovelcmd, arguments, Path.GetDirectoryName(FFileName));
			
			Stage = 2;
			// Dots in the component name become colons, e.g. "A.B" with target "x" gives
			// "ulr:productlist:A:B:x".
			arguments = "ulr:productlist:" + componentName.Replace(".", ":") + ":" + componentTarget + " \"" + tmp + "\\temp.wiki\"" + FCreditionals;
			RunCommandLine(wikijet, arguments, tmp);
			
			Stage = 3;
			if (Directory.Exists(tmp)) { Directory.Delete(tmp, true); }
		}
	}
}
