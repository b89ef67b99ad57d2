using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// Workspace root; its children are the top nodes of the tree. The component context starts
	/// empty on every load, so a reload does not inherit the names of the last scanned branch.
	/// </summary>
	public class RootFolder : Folder
	{
		public override void Load(DirectoryInfo info, ILoggingStream log)
		{
			WorkspaceData.ContextComponent = "";
			WorkspaceData.ContextGoal = "";
			base.Load(info, log);
		}

		public RootFolder(IWorkspaceItem parent) : base(parent) {}
	}
}
