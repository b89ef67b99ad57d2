/*
 * Builds the workspace node for a documentation package directory. Subdirectories other than
 * build-output and version-control folders become Folder nodes, an optional build.config becomes a
 * build-config node, and each top-level .utx file is mapped by name to a specialised element.
 * Children are added in that order: folders, then build.config, then .utx files in the order they
 * are enumerated.
 */
using System;
using Zalnovel.Core;
using Zalnovel.Model;
using Zalnovel.Collections;
using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class DocumentationPackage : WorkspaceFolder
	{
		
		public override void Load(DirectoryInfo info, ILoggingStream log)
		{
			var path=info.FullName;
			this.Title=info.Name;
			this.Icon="documentation.png";

			LoadInternal(path, log);
			
			foreach(var subdir in info.EnumerateDirectories()){
				var subpath=subdir.Name.ToLowerInvariant();
				// Names are lowercased first, so "Bin" or "DEBUG" are skipped too.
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
						var subFolder = new Folder(this);
						subFolder.Load(subdir, log);
						Nodes.Add(subFolder);
						break;
				}
			}
			
			var buildConfig = new FileInfo(info.FullName + System.IO.Path.DirectorySeparatorChar + "build.config");
			if (buildConfig.Exists)
			{
				var ptr = new BuildConfigElement(this);
				ptr.Load(buildConfig,log);
				Nodes.Add(ptr);
			}


			foreach(var utx in info.EnumerateFiles("*.utx", SearchOption.TopDirectoryOnly))
			{
				// These exact, case-sensitive names select a dedicated element type; any other
				// name goes to the default branch.
				switch(utx.Name)
				{
					case "module.utx":
						{
							var ptr = new ModuleDescriptorElement(this);
							ptr.Load(utx,log);
							Nodes.Add(ptr);
							break;
						}
					case "scheme.utx":
						{
							var ptr = new SchemeElement(this);
							ptr.Load(utx,log);
							Nodes.Add(ptr);
							break;
						}
					case "handlers.utx":
						{
							var ptr = new HandlersElement(this);
							ptr.Load(utx,log);
							Nodes.Add(ptr);
							break;
						}
					case "protocol.utx":
						{
							var ptr = new ProtocolElement(this);
							ptr.Load(utx,log);
							Nodes.Add(ptr);
							break;
						}
					case "scenarios.utx":
						{
							var ptr = new ScenarioElement(this);
							ptr.Load(utx,log);
							Nodes.Add(ptr);
							break;
						}
					case "watermark.utx":
						{
							var ptr = new WatermarkElement(this);
							ptr.Load(utx,log);
							Nodes.Add(ptr);
							break;
						}
					default:
						// A file named after the package directory becomes the state machine, e.g.
						// folder "Parser" with "Parser.utx". Otherwise a ".dfs.utx" suffix marks a
						// data format specification, and anything left becomes a generic element.
						if(info.Name + ".utx" == utx.Name)
						{
							var ptr = new StateMachineElement(this);
							ptr.Load(utx, log);
							Nodes.Add(ptr);
						}
						else
							if (utx.Name.EndsWith(".dfs.utx"))
							{
								var dfSpec = new DataFormatSpecificationElement(this);
								dfSpec.Load(utx,log);
								Nodes.Add(dfSpec);
							}
							else
							{
								var restdoc = new Element(this);
								restdoc.Load(utx, log);
								Nodes.Add(restdoc);
							}
						break;
				}
				}
		}

		public DocumentationPackage(IWorkspaceItem parent) : base(parent) {

		}
	}
}
