using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// Test script; its icon follows the status kept in StatusCache: failed.png, success.png, or
	/// test.png for any other status.
	/// </summary>
	public class TestElement : WorkspaceFile
	{
		public override void Load(FileInfo info, ILoggingStream log)
		{
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			Update();
		}

		public override void Update()
		{
			switch (StatusCache.Instance.GetStatus(Path))
			{
				case TestStatus.Failed:
					Icon = "failed.png";
					break;
				case TestStatus.Success:
					Icon = "success.png";
					break;
				default:
					Icon = "test.png";
					break;
			}
		}

		public TestElement(IWorkspaceItem parent) : base(parent) {}
	}
}
