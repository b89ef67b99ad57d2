/*
 * Builds a workspace folder node recursively. Component directories become product or component
 * nodes, other subdirectories become nested Folder nodes, and top-level .utx and .config files
 * become leaf elements. While walking, it sets the shared WorkspaceData context component and goal
 * for each child and restores them afterwards. ElementFactory picks the element type for a .utx
 * file from its exact name.
 */
using System;
using System.IO;
using Zalnovel.Model;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class Folder : WorkspaceFolder
	{
		public override void Load(DirectoryInfo info, ILoggingStream log)
		{
			var path=info.FullName;
			this.Title=info.Name;
			this.Icon="folder.png";

			LoadInternal(path, log);
			
			// The incoming context is saved so that each child starts from the same values,
			// whatever a sibling set.
			var previousComponent = WorkspaceData.ContextComponent;
			var previousGoal = WorkspaceData.ContextGoal;
			
			foreach(var subdir in info.EnumerateDirectories())
			{
				var subpath=subdir.Name.ToLowerInvariant();
				switch(subpath)
				{
					case "temp":
					case "debug":
					case ".svn":
					case "release":
					case "references":
					case "doc":
					case "bin":
						//ignored
						break;
					default:
					var cmp = subdir.FullName + System.IO.Path.DirectorySeparatorChar + "component.config";
					var cmpInfo = new FileInfo(cmp);
					// A subdirectory holding component.config is a component; if it also holds
					// product.requirements it is loaded as a product instead. During that load the
					// goal context is the lowercased directory name.
					if (cmpInfo.Exists)
					{
						WorkspaceData.ContextGoal = subpath;
						var req = subdir.FullName + System.IO.Path.DirectorySeparatorChar + "product.requirements";
						var requirement = new FileInfo(req);
						if (requirement.Exists)
						{
							var product = new ProductElement(this);
							product.Load(subdir, cmpInfo, requirement, log);
							this.Nodes.Add(product);
						}
						else
						{
							var component = new ComponentElement(this);
							component.Load(subdir, cmpInfo, log);
							this.Nodes.Add(component);
						}
						WorkspaceData.ContextComponent = previousComponent;
						WorkspaceData.ContextGoal = previousGoal;
					}
					else
					{
						// A plain subfolder extends the component context with its name in
						// original case, e.g. "Core" under context "App" gives "App.Core".
						WorkspaceData.ContextComponent = previousComponent + '.' +subdir.Name;
						var folder = new Folder(this);
						folder.Load(subdir, log);
						this.Nodes.Add(folder);
						WorkspaceData.ContextComponent = previousComponent;
						WorkspaceData.ContextGoal = previousGoal;
					}
					break;
				}
			}
			
			foreach(var utx in info.EnumerateFiles("*.utx", SearchOption.TopDirectoryOnly))
			{
				Nodes.Add(ElementFactory.Load(utx, log, this));
			}
			
			// Every top-level .config file is shown as a generic element.
			foreach(var cfg in info.EnumerateFiles("*.config", SearchOption.TopDirectoryOnly))
			{
				var config = new Element(this);
				config.Load(cfg, log);
				Nodes.Add(config);
			}
		}

		public Folder(IWorkspaceItem parent) : base(parent)
	{
	}
	}

	class ElementFactory
	{
		public static IWorkspaceItem Load (FileInfo f, ILoggingStream log, IWorkspaceItem parent)
		{
			switch (f.Name) {
				case "scenarios.utx":
					{
						var element = new ScenarioElement(parent); 
						element.Load (f, log);
						return element;
					}
				case "handlers.utx":
					{
						var element = new HandlersElement(parent); 
						element.Load (f, log);
						return element;
					}
				case "checklist.utx":
				{
					var element = new ChecklistElement(parent); 
					element.Load (f, log);
					return element;
				}
				default:
					{
						var element = new Element(parent); 
						element.Load (f, log);
						return element;
					}
			}
		}
	}
}
