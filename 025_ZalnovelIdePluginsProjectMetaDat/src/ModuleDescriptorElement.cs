/*
 * Workspace node for a module descriptor file. Loading it registers a unit named after the file's
 * folder and passes the file to WorkspaceData, and QueryCommandLine builds the arguments for
 * packing that folder.
 */
using Zalnovel.Model;
using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
    public class ModuleDescriptorElement:WorkspaceFile
    {
        #region Functions
        public override void Load(FileInfo info, ILoggingStream log)
        {
            LoadInternal(info.FullName, log);
            Title = info.Name;
            Icon = "moduledescriptor.png";
            WorkspaceData.RegisterUnit(System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(info.FullName)));
            WorkspaceData.LoadModuleDescriptor(info.FullName);
        }

        public override string QueryCommandLine()
        {
            // Path here is the node's own property, which is why System.IO.Path is written out in
            // full. For .../Foo/module.utx the output is .../Foo\Debug\Foo.utc.
            var dir = System.IO.Path.GetDirectoryName(Path);
            return "-mode \"pack\" -inputdir \"" + dir + "\" -output \"" + dir + "\\Debug\\" + System.IO.Path.GetFileName(dir) + ".utc\" \"w:\\release\\Eldavel.Framework.Kernel.ConsoleHost.exe\"";
        }
        #endregion
        public ModuleDescriptorElement(IWorkspaceItem parent)
            : base(parent)
        {
        }
    }
}
