using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// Module folder (it holds module.utx); its files load as in a documentation package.
	/// </summary>
	public class Solution : DocumentationPackage
	{
		public override void Load(DirectoryInfo info, ILoggingStream log)
		{
			base.Load(info, log);
			this.Icon = "solution.png";
		}

		public Solution(IWorkspaceItem parent) : base(parent) {}
	}
}
