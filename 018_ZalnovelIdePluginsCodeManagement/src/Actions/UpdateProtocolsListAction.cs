/*
 * Publishes a wiki index of workspace protocols. It writes a page to a temporary file, with one
 * line per protocol id and conflicting names marked. It then passes the file to WikiJet together
 * with the wiki user and password from the IDE options. Stage 1 covers the export, stage 2 the
 * upload, and stage 3 is set once RunCommandLine returns.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using Zalnovel.Ide.Core;
    using Zalnovel.Meta;
    using Zalnovel.Ide.Plugins.ProjectMetaData;

    internal class UpdateProtocolsListAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FCreditionals;
        private readonly string FTemporary;

        public UpdateProtocolsListAction(IIdeController controller)
        {
            this.Name = "Публикация списка протоколов";
            this.StagesCount = 3;
            this.FEnvPath = controller.QueryOption("EnvPath");
            // Built with leading spaces so it can be appended straight onto the argument line as
            // two extra arguments.
            this.FCreditionals = " " + controller.QueryOption("WikiUser") + " "
                                 + controller.QueryOption("WikiPassword");
            this.FTemporary = controller.QueryTemporaryFileName("wiki");
        }

        protected override void Run()
        {
            var program = this.FEnvPath + Path.DirectorySeparatorChar + "WikiJet.exe";
            var temp = FTemporary;
            // The writer opens with FileMode.CreateNew, which throws if the file exists, so a
            // leftover file from an earlier run is removed first.
            if (File.Exists(temp))
                File.Delete(temp);

            this.Stage = 1;
            LoggingStream.RegisterMessage(Severity.Trace, "Экспортируем индекс протоколов");
            
            using (var wiki = new StreamWriter(File.Open(temp, FileMode.CreateNew), Encoding.GetEncoding(1251)))
            {
                wiki.WriteLine("====== Protocols ======");
                var dictionary = new Dictionary<string, string>();
                var boolDictionary = new Dictionary<string, string>();
                foreach (var pd in WorkspaceData.ProtocolDescriptors)
                {
                    // Descriptors with this id are left out of the index.
                    if (pd.ProtocolId == 9990)
                        continue;

                    // Keys are padded to three digits, so 7 and 42 become 007 and 042 and sort in
                    // numeric order. Ids with four or more digits stay unpadded and compare
                    // character by character, so 1000 sorts before 999.
                    var key = pd.ProtocolId.ToString().PadLeft(3, '0');
                    // The first descriptor for an id owns the line, and its name is kept in
                    // boolDictionary. A later descriptor with a different name appends a conflict
                    // link; one with the same name adds nothing.
                    if (dictionary.ContainsKey(key))
                    {
                        if(boolDictionary[key] != pd.Name)
                            dictionary[key] = dictionary[key] + ", <color red>**конфликтует**</color> с [[ulr:productlist:Eldavel:InterchangeFormats:" + pd.Name.Replace(".", ":") + "]]";
                    }
                    else
                    {
                        boolDictionary[key] = pd.Name;
                        dictionary[key] = " - [[ulr:productlist:Eldavel:InterchangeFormats:" + pd.Name.Replace(".", ":") + "]]";
                    }
                }

                var keys = new List<KeyValuePair<string, string>>();
                keys.AddRange(dictionary);
                // Ordinal comparison keeps the order independent of the current culture.
                keys.Sort((x, y) => string.Compare(x.Key, y.Key, System.StringComparison.Ordinal));
                foreach (var node in keys)
                {
                    wiki.WriteLine("  * " + node.Key + node.Value);
                }
            }

            this.Stage = 2;
            var arguments = "ulr:productlist:protocols \"" + temp + "\"" + this.FCreditionals;

            this.RunCommandLine(program, arguments, FEnvPath);
            this.Stage = 3;
        }
    }
}
