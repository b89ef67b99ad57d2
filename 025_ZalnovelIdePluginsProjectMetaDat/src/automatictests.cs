/*
 * Builds the automated-tests folder node. Recognised subdirectories become test data pool and test
 * procedure nodes, and each top-level .utx file becomes a checklist or a test.
 */
using System;
using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData {
	public class AutomaticTests : WorkspaceFolder {
		
		public AutomaticTests (IWorkspaceItem item) : base (item) {}
		
		public override void Load(DirectoryInfo info, ILoggingStream log) {
			string path=info.FullName;
			this.Title = "Автоматические тесты";
			this.Icon	= "automatic.png";
			
			LoadInternal(path, log);
			
			foreach (var subdir in info.EnumerateDirectories())
			{
				// Only "data" and "include", matched after lowercasing, are loaded; other
				// subdirectories are ignored.
				var subpath = subdir.Name.ToLowerInvariant();
				switch(subpath)
				{
					case "data":
						var data = new TestDataPoolsElement(this);
						data.Load(subdir, log);
						this.Nodes.Add(data);
						break;
					case "include":
						var include = new TestProcedures(this);
						include.Load(subdir, log);
						this.Nodes.Add(include);
						break;
				}
			}
			
			foreach(var utx in info.EnumerateFiles("*.utx", SearchOption.TopDirectoryOnly))
			{
				// File names are matched case-sensitively here: only the exact name
				// "checklist.utx" becomes a checklist, and every other .utx file becomes a test.
				switch(utx.Name)
				{
					case "checklist.utx":
						var checklist = new ChecklistElement(this);
						checklist.Load(utx, log);
						this.Nodes.Add(checklist);
						break;
					default:
						var test = new TestElement(this);
						test.Load(utx, log);
						this.Nodes.Add(test);
						break;
				}
			}
		}
	}
}
