/*
 * Workspace leaf for a component configuration file that records path, title and icon, then hands
 * the file's full path to WorkspaceData.LoadComponent.
 */
using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class ComponentConfigElement : WorkspaceFile
	{
		public override void Load(FileInfo info, ILoggingStream log)
		{
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "componentconfig.png";
			
			WorkspaceData.LoadComponent(info.FullName);
		}
		public ComponentConfigElement(IWorkspaceItem parent) : base(parent) {}
	}
}
