/*
 * Publishes a wiki index of workspace units. The folder holding each module descriptor gives a
 * unit name, and the names are filtered, deduplicated and sorted. The resulting bullet list is
 * written to a temporary file and uploaded to the units page with WikiJet.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Zalnovel.Ide.Core;
    using Zalnovel.Ide.Plugins.ProjectMetaData;
    using Zalnovel.Meta;

    internal class UpdateUnitsListAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FCreditionals;
        private readonly string FTemporary;

        public UpdateUnitsListAction(IIdeController controller)
        {
            this.Name = "Публикация списка модулей";
            this.StagesCount = 3;
            this.FEnvPath = controller.QueryOption("EnvPath");
            this.FCreditionals = " " + controller.QueryOption("WikiUser") + " "
                                 + controller.QueryOption("WikiPassword");
            this.FTemporary = controller.QueryTemporaryFileName("wiki");
        }

        protected override void Run()
        {
            var program = this.FEnvPath + Path.DirectorySeparatorChar + "WikiJet.exe";
            var temp = FTemporary;
            // CreateNew fails on an existing file, so a leftover temporary file is deleted first.
            if (File.Exists(temp))
                File.Delete(temp);
            this.Stage = 1;

            LoggingStream.RegisterMessage(Severity.Trace, "Экспортируем индекс модулей");

            var folders = new List<string>();
            using (var wiki = new StreamWriter(File.Open(temp, FileMode.CreateNew), Encoding.GetEncoding(1251)))
            {
                wiki.WriteLine("====== Units ======");
                foreach (var md in WorkspaceData.Select<ModuleDescriptorElement>())
                {
                    // The unit name is the descriptor's parent folder:
                    // C:\ws\A\B\Foo.Bar\module.utx gives Foo.Bar.
                    var folder = md.Path;
                    folder = Path.GetDirectoryName(folder);
                    folder = Path.GetFileName(folder);

                    // Interchange-format, Temporal and bare Eldavel folders are kept out of the
                    // list.
                    if (!folder.StartsWith("Eldavel.InterchangeFormats.")
                        && !folder.StartsWith("Temporal.")
                        && folder != "Eldavel")
                    {
                        folders.Add(folder);
                    }
                }

                // Several descriptors can share a folder name, so duplicates are removed before
                // sorting; the sort uses the default string comparer.
                folders = folders.Distinct().ToList();
                folders.Sort();

                foreach (var folder in folders)
                {
                    // Dots become colons in the page link, so Foo.Bar is listed as
                    // [[ulr:productlist:Foo:Bar]].
                    wiki.WriteLine("  * [[ulr:productlist:" + folder.Replace(".", ":") + "]]");
                }
            }

            this.Stage = 2;
            // The credentials field already starts with a space, so it can follow the quoted path
            // directly.
            var arguments = "ulr:productlist:units \"" + temp + "\"" + this.FCreditionals;

            this.RunCommandLine(program, arguments, FEnvPath);
        }
    }
}
