/*
 * Publishes a protocol file to a wiki as a background action, using the environment folder and
 * wiki user and password read from the controller's options. Run has the UniDoc host of the
 * console tool render the protocol into a temp folder. It then asks Protocol.GetProtocolUri for
 * the wiki addresses. For each address, it uploads two files with WikiJet.exe: the protocol_ page
 * to the address itself and the tables_protocol_ page to the address with ":atoms" appended. The
 * temp folder is removed at the end.
 */
using System.IO;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;

namespace Zalnovel.Ide.Plugins.CodeManagement.Actions {

	internal class UploadProtocolAction : BackgroundActionBase {
		readonly string FEnvPath;
		readonly string FCreditionals;
		readonly string FFileName;

		public UploadProtocolAction(string path, IIdeController controller) {

			FFileName = path;
			var name = Path.GetFileNameWithoutExtension(path);
			Name = "Публикация: " + name;
			StagesCount = 2;

			FEnvPath = controller.QueryOption("EnvPath");
			FCreditionals = " " + controller.QueryOption("WikiUser") + " " +
				controller.QueryOption("WikiPassword");
		}

		protected override void Run() {
			var unidoc = Path.Combine(FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
			var wikijet = FEnvPath + Path.DirectorySeparatorChar + "WikiJet.exe";

			// The temp folder is three directory levels above the protocol file, e.g.
			// a\b\c\d\p.xml gives a\b\temp.
			var tmp = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(FFileName))) + "\\temp";
			if (!Directory.Exists(tmp)) { Directory.CreateDirectory(tmp); }

			var arguments = "  -host Eldavel.Framework.Kernel.UniDoc -protocol \"" + FFileName + "\" -out \"" + tmp + "\"";
			RunCommandLine(unidoc, arguments, Path.GetDirectoryName(FFileName));

			var uris = Protocol.GetProtocolUri(FFileName, "");

			Stage = 1;

			foreach (var uri in uris) {
				// File names in the temp folder are keyed by each address's UniDocName, so two
				// addresses with the same UniDocName upload the same files.
				arguments = uri.Uri + " \"" + tmp + "\\protocol_"+uri.UniDocName+"\"" + FCreditionals;
				RunCommandLine(wikijet, arguments, tmp);

				arguments = uri.Uri + ":atoms \"" + tmp + "\\tables_protocol_" + uri.UniDocName + "\"" + FCreditionals;
				RunCommandLine(wikijet, arguments, tmp);
			}

			if (Directory.Exists(tmp)) { Directory.Delete(tmp, true);}
		}
	}
}
