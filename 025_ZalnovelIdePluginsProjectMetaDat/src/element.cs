/*
 * Generic workspace leaf for a file with no more specific type, recording its path and name and
 * using a plain text icon.
 */
using System.IO;
using Zalnovel.Model;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData {
	public class Element : WorkspaceFile {
		
		public override void Load(FileInfo info, ILoggingStream log) {
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "unitext.png";
		}
		
		public Element (IWorkspaceItem parent) : base (parent) {}
	}
}
