/*
 * Workspace leaf for a data file: loading records its path, shows the file name as title and sets
 * the data icon.
 */
using System.IO;
using Zalnovel.Model;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData {
	public class DataElement : WorkspaceFile {
		
		public override void Load(FileInfo info, ILoggingStream log) {
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "data.png";
		}
		
		public DataElement (IWorkspaceItem parent) : base (parent) {}
	}
}
