/*
 * Workspace leaf for a build configuration file: loading records its path, takes the file name as
 * title and sets its icon.
 */
using System.IO;
using Zalnovel.Model;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData {
	public class BuildConfigElement : WorkspaceFile {
		
		public override void Load(FileInfo info, ILoggingStream log) {
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "buildconfig.png";
		}
		
		public BuildConfigElement (IWorkspaceItem parent) : base (parent) {}
	}
}
