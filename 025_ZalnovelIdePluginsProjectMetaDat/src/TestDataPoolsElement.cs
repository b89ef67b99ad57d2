using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// Test data folder; each top-level .utx file is a data pool.
	/// </summary>
	public class TestDataPoolsElement : WorkspaceFolder
	{
		public override void Load(DirectoryInfo info, ILoggingStream log)
		{
			Title = "Данные";
			Icon = "datapools.png";
			LoadInternal(info.FullName, log);
			foreach (var f in info.EnumerateFiles("*.utx", SearchOption.TopDirectoryOnly))
			{
				var data = new DataElement(this);
				data.Load(f, log);
				Nodes.Add(data);
			}
		}

		public TestDataPoolsElement(IWorkspaceItem parent) : base(parent) {}
	}
}
