/*
 * Builds the modules node of the workspace tree, adding one child for each subfolder except the
 * listed build, output, documentation and version-control folders. The node type for each kept
 * folder is chosen by the marker file it contains.
 */
using System;
using System.IO;
using Zalnovel.Model;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
    public class ModulesFolderElement:WorkspaceFolder
    {

        #region Functions
        /// <summary>
        /// Title and icon are set before LoadInternal, and children are appended in directory
        /// enumeration order.
        /// </summary>
        public override void Load(DirectoryInfo info, ILoggingStream log)
        {
            var p = info.FullName;
            Title = "Модули";
            Icon = "modules.png";

            LoadInternal(p, log);


            foreach (var d in info.EnumerateDirectories())
            {
                var s = d.Name.ToLowerInvariant();
                // Names are lowered first, so "Debug" and "BIN" are skipped as well.
                if (s != "temp"
                    && s != "debug"
                    && s != ".svn"
                    && s != "release"
                    && s != "references"
                    && s != "doc"
                    && s != "bin")
                {
                    // module.utx takes precedence over scenarios.utx when both exist. A folder
                    // with neither file still gets a plain Folder node, so no kept subfolder is
                    // dropped.
                    if (File.Exists(d.FullName + System.IO.Path.DirectorySeparatorChar + "module.utx"))
                    {
                        var p1 = new Solution(this);
                        p1.Load(d, log);
                        Nodes.Add(p1);
                    }
                    else
                    {
                        if (File.Exists(d.FullName + System.IO.Path.DirectorySeparatorChar + "scenarios.utx"))
                        {
                            var p1 = new DocumentationPackage(this);
                            p1.Load(d, log);
                            Nodes.Add(p1);
                        } else
                        {
                            var f = new Folder(this);
                            f.Load(d, log);
                            Nodes.Add(f);
                        }
                    }
                }
            }
        }
        
        #endregion
        public ModulesFolderElement(IWorkspaceItem parent)
            : base(parent)
        {
        }
    }
}
