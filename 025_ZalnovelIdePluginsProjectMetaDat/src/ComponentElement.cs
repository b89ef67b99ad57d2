/*
 * Builds the workspace node for a component directory, adding child folders for its modules and
 * tests and finally its configuration file.
 */
using System;
using System.IO;
using Zalnovel.Core;
using Zalnovel.Model;
using Zalnovel.Collections;
using Zalnovel.Parsing;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class ComponentElement : WorkspaceItemBase
	{
		
		public void Load(DirectoryInfo info, FileInfo component, ILoggingStream log)
		{
			var path=info.FullName;
			this.Title = info.Name;
			this.Icon="component.png";
			
			LoadInternal(path,log);
			// Subdirectory names are lowercased before matching, so "Modules" or "TESTS" also
			// match; any other subdirectory is left out of the tree.
			foreach(var subdir in info.EnumerateDirectories())
			{
				var subpath=subdir.Name.ToLowerInvariant();
				switch(subpath)
				{
					case "modules":
						var modules=new ModulesFolderElement(this);
						modules.Load(subdir, log);
						Nodes.Add(modules);
						break;
					case "tests":
						var tests=new TestsFolderElement(this);
						tests.Load(subdir, log);
						Nodes.Add(tests);
						break;
				}
			}
			
			// The config node is added last, after all folder children.
			var config = new ComponentConfigElement(this);
			config.Load(component, log);
			Nodes.Add(config);
		}
		
		public ComponentElement(IWorkspaceItem parent) : base(parent) {}
	}
}
