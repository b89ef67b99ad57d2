/*
 * Workspace leaf for a data format specification file, recording its path, taking the file name as
 * title and setting its own icon.
 */
using System.IO;
using Zalnovel.Model;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData {
	public class DataFormatSpecificationElement : WorkspaceFile {
		
		public override void Load(FileInfo info, ILoggingStream log) {
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "dataformatspecification.png";
		}
		
		public DataFormatSpecificationElement (IWorkspaceItem parent) : base (parent) {}
	}
}
