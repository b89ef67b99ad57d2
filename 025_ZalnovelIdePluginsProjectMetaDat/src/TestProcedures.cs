/*
 * Builds the procedures branch: the folder node loads itself, then adds one TestProcedureElement
 * leaf for each .utx file directly inside the folder. Each leaf gets a fixed icon, and files in
 * subfolders are not listed.
 */
using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// The include folder of a test suite; each top-level .utx file is a test procedure.
	/// </summary>
	public class TestProcedures : WorkspaceFolder
	{
		public override void Load(DirectoryInfo info, ILoggingStream log)
		{
			Title = "Процедуры";
			Icon = "procedures.png";
			LoadInternal(info.FullName, log);
			foreach (var f in info.EnumerateFiles("*.utx", SearchOption.TopDirectoryOnly))
			{
				var procedure = new TestProcedureElement(this);
				procedure.Load(f, log);
				Nodes.Add(procedure);
			}
		}

		public TestProcedures(IWorkspaceItem parent) : base(parent) {}
	}

	public class TestProcedureElement : WorkspaceFile
	{
		/// <summary>
		/// Unlike TestElement, this leaf's icon does not follow a test status.
		/// </summary>
		public override void Load(FileInfo info, ILoggingStream log)
		{
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "testprocedure.png";
		}

		public TestProcedureElement(IWorkspaceItem parent) : base(parent) {}
	}
}
