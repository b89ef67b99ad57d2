/*
 * Publishes one wiki dependency page per workspace component. Each component descriptor is parsed
 * for its Component, Goal and Dependencies nodes, and a table is written to a shared temporary
 * file. That file is uploaded with WikiJet before the next component reuses it. The stage count
 * grows with the number of components found.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;
    using System.Text;

    using Zalnovel.Ide.Core;
    using Zalnovel.Ide.Plugins.ProjectMetaData;
    using Zalnovel.Meta;
    using Zalnovel.Model;

    internal class UpdateUnitsDependenciesAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FCreditionals;
        private readonly string FTemporary;

        public UpdateUnitsDependenciesAction(IIdeController controller)
        {
            this.Name = "Обновление списка зависимостей";
            this.StagesCount = 3;
            this.FEnvPath = controller.QueryOption("EnvPath");
            this.FCreditionals = " " + controller.QueryOption("WikiUser") + " "
                                + controller.QueryOption("WikiPassword");
            this.FTemporary = controller.QueryTemporaryFileName("wiki");
        }

        protected override void Run()
        {
            var program = this.FEnvPath + Path.DirectorySeparatorChar + "WikiJet.exe";

            LoggingStream.RegisterMessage(Severity.Informational, "Поиск описателей компонент");
            this.Stage = 1;
            var components = WorkspaceData.Select<ComponentConfigElement>();

            this.Stage = 2;
            // Stage counting is rebuilt once the components are known: with 4 components
            // StagesCount becomes 6, and each component that reaches the end of the loop moves
            // Stage one step past 2.
            this.StagesCount = components.Count + 2;

            foreach (var component in components)
            {
                LoggingStream.RegisterMessage(Severity.Informational, "Загрузка описателя:" + component.Path);
                var mtl = Zalnovel.Parsing.MetaTextParser.ParseFile(component.Path, Diagnostics.Terminator.Instance);
                // Descriptors that fail to parse, or lack any of the three nodes, are not
                // published.
                if (mtl != null)
                {
                    var componentName = mtl.QueryNode("Component");
                    var target = mtl.QueryNode("Goal");
                    var dependencies = mtl.QueryNode("Dependencies");
                    if (componentName != null && target != null && dependencies != null)
                    {
                        // A component still carrying the placeholder name is not published.
                        if (componentName.KeyValue == "%Component%")
                            continue;
                        this.CreateWikiDependencies(componentName.KeyValue, target.KeyValue, dependencies, program);
                    }
                }

                this.Stage++;
            }
        }

        /// <summary>
        /// Writes the table for one component and uploads it. The page name turns dots in the
        /// component name into colons, so Foo.Bar with goal release goes to
        /// ulr:productlist:Foo:Bar:release:dependencies.
        /// </summary>
        private void CreateWikiDependencies(string componentName, string target, MetaTextLine dependencies, string jetPath)
        {
            LoggingStream.RegisterMessage(Severity.Informational, "Оформление в Wiki " + componentName + " " + target);

            // The same temporary file serves every component, and CreateNew needs it to be absent,
            // so it is deleted before each write.
            if (File.Exists(FTemporary))
                File.Delete(FTemporary);

            using (var wiki = new StreamWriter(File.Open(FTemporary, FileMode.CreateNew), Encoding.GetEncoding(1251)))
            {
                wiki.WriteLine("====== Зависимости {0} ======", componentName);
                wiki.WriteLine("^Компонент^Цель^");

                if (dependencies != null)
                {
                    foreach (var node in dependencies.Nodes)
                    {
                        // Each dependency becomes a row linking its product page and its goal: key
                        // Foo.Bar with value release gives |[[ulr:productlist:Foo:Bar|Foo.Bar]]|
                        // [[ulr:goal:cpp:release|release]] |.
                        wiki.WriteLine("|[[ulr:productlist:{0}|{1}]]| [[ulr:goal:cpp:" + node.KeyValue + "|" + node.KeyValue + "]] |", node.Key.Replace(".", ":"), node.Key);
                    }
                }
            }

            // The credentials already carry their leading spaces, so they simply follow the quoted
            // file path.
            var arguments = "ulr:productlist:" + componentName.Replace(".", ":") + ":" + target + ":dependencies \""
                            + FTemporary + "\" " + this.FCreditionals;

            this.RunCommandLine(jetPath, arguments, FEnvPath);
        }
    }
}
