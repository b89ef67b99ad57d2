/*
 * Workspace leaf for a checklist file: loading records the file's path, shows its name as title
 * and sets the checklist icon.
 */
using System.IO;
using Zalnovel.Model;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData {
	public class ChecklistElement : WorkspaceFile {
		
		public override void Load(FileInfo info, ILoggingStream log) {
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "checklist.png";
		}
		
		public ChecklistElement (IWorkspaceItem parent) : base (parent) {}
	}
}
