/*
 * Builds the manual-tests node of the workspace tree from a folder. After loading its own state,
 * it adds child nodes for the known subfolders, then one node for each top-level .utx file, with
 * the node type chosen by the file name. Subfolders are added before files, and each group follows
 * enumeration order.
 */
using System;
using Zalnovel.Diagnostics;
using System.IO;
namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
    public class ManualTests:WorkspaceFolder
    {
        public ManualTests(IWorkspaceItem item)
            : base(item)
        {
        }

        public override void Load(DirectoryInfo info, ILoggingStream log)
        {
            string p = info.FullName;

            Title = "Ручные тесты";
            Icon = "manualtests.png";

            LoadInternal(p, log);

            foreach (var d in info.EnumerateDirectories())
            {
                // Folder names are lowered first, so "Data" and "DATA" both match. Any other
                // subfolder is skipped and gets no node.
                var s = d.Name.ToLowerInvariant();
                switch (s)
                {
                    case "data":
                        {
                            var i = new TestDataPoolsElement(this);
                            i.Load(d, log);
                            Nodes.Add(i);
                            break;
                        }
                    case "include":
                        {
                            var i = new TestProcedures(this);
                            i.Load(d, log);
                            Nodes.Add(i);
                            break;
                        }
                }
            }

            foreach (var d in info.EnumerateFiles("*.utx",SearchOption.TopDirectoryOnly))
            {
                // Unlike folder names, file names are compared exactly as written. Only the two
                // listed spellings give an environment node, so "Checklist.utx", for example,
                // falls to the default case and loads as an ordinary test.
                switch (d.Name)
                {
                    case "TestEnvironment.utx":
                    case "testenvironment.utx":
                        {
                            var i = new TestEnvironmentElement(this);
                            i.Load(d, log);
                            Nodes.Add(i);
                            break;
                        }
                    case "checklist.utx":
                        {
                            var i = new ChecklistElement(this);
                            i.Load(d, log);
                            Nodes.Add(i);
                            break;
                        }
                    // Every other .utx file in the top directory becomes a test node.
                    default:
                        {
                            var i = new TestElement(this);
                            i.Load(d, log);
                            Nodes.Add(i);
                            break;
                        }
                }
            }
        }
    }
}
