using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// The tests folder of a component: "automatic" and "manual" subfolders (any case) become the
	/// automatic and manual test nodes; other subfolders are skipped.
	/// </summary>
	public class TestsFolderElement : WorkspaceFolder
	{
		public override void Load(DirectoryInfo info, ILoggingStream log)
		{
			Title = "Тесты";
			Icon = "tests.png";
			LoadInternal(info.FullName, log);
			foreach (var d in info.EnumerateDirectories())
			{
				switch (d.Name.ToLowerInvariant())
				{
					case "automatic":
						var automatic = new AutomaticTests(this);
						automatic.Load(d, log);
						Nodes.Add(automatic);
						break;
					case "manual":
						var manual = new ManualTests(this);
						manual.Load(d, log);
						Nodes.Add(manual);
						break;
				}
			}
		}

		public TestsFolderElement(IWorkspaceItem parent) : base(parent) {}
	}
}
