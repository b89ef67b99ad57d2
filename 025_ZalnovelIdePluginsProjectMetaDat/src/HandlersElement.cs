/*
 * Workspace leaf for a handlers file: loading records the file's path, uses its name as title and
 * sets the handlers icon.
 */
using System.IO;
using Zalnovel.Model;
using Zalnovel.Collections;
using Zalnovel.Core;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class HandlersElement : WorkspaceFile
	{
		
		public override void Load(FileInfo info, ILoggingStream log)
		{
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "handlers.png";
		}
			
		public HandlersElement(IWorkspaceItem parent) : base(parent)
		{
		}
	}
}
