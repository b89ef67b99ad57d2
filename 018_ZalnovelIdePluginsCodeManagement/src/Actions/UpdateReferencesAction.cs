/*
 * Refreshes a module's references folder with headers for the protocols it depends on. It parses
 * the module descriptor and determines the descriptor's context. For each dependency that is a
 * protocol, it starts a generate-and-copy header action aimed at the references folder.
 * Dependencies are read from the descriptor's second top-level node.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;
    using Zalnovel.Ide.Plugins.ProjectMetaData;
    using Zalnovel.Model;

    public class UpdateReferencesAction : BackgroundActionBase
    {
        private readonly string FFileName;
        private readonly string FWorkspaceRoot;
        private readonly IIdeController FController;

        public UpdateReferencesAction(string file, IIdeController controller)
        {
            FFileName = file;
            this.StagesCount = 3;
            this.FWorkspaceRoot = controller.QueryOption("Workspace");
            this.FController = controller;
        }

        protected override void Run()
        {
            this.LoggingStream.RegisterMessage(Meta.Severity.Informational, "Загрузка описателя модуля");
            var mtl = Zalnovel.Parsing.MetaTextParser.ParseFile(FFileName, Diagnostics.Terminator.Instance);
            // A descriptor that cannot be parsed ends the action after a fatal log, and no headers
            // are touched.
            if (mtl == null)
            {
                this.LoggingStream.RegisterMessage(Meta.Severity.Fatal, "Загрузить описатель не удалось");
                return;
            }

            this.Stage = 1;

            this.LoggingStream.RegisterMessage(Meta.Severity.Informational, "Определение контекста");
            var contextVersion = Zalnovel.Core.ProjectInfrastructure.ContextOf(FFileName);
            this.LoggingStream.RegisterMessage(Meta.Severity.Trace, "Контекст: " + contextVersion);
            this.Stage = 2;
            var outputDir = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(this.FFileName))) + "\\references";

            this.LoggingStream.RegisterMessage(Meta.Severity.Informational, "Определение зависимостей");
            // Only the second top-level node is searched, so a descriptor with a single node
            // produces nothing.
            if (mtl.Nodes.Count > 1)
            {
                var dependencies = mtl.Nodes[1].QueryNode("Dependencies");
                if (dependencies != null)
                {
                    LoggingStream.RegisterMessage(Meta.Severity.Informational, "Определение контекста");
                    foreach (var module in dependencies.Nodes)
                    {
                        // Ищем протоколы
                        if (WorkspaceData.IsProtocol(module.Key))
                        {
                            // The result becomes a folder name in the source path; a null or empty
                            // result skips this protocol.
                            var pd = WorkspaceData.DetectContext(contextVersion, module.Key);
                            if (!string.IsNullOrEmpty(pd))
                            {
                                // Example: key Eldavel.Proto with context v2 gives
                                // <Workspace>\Eldavel\Proto\v2\modules\Eldavel.Proto\protocol.utx.
                                var source = this.FWorkspaceRoot + "\\" + module.Key.Replace(".", "\\") + "\\" + pd
                                             + "\\modules\\" + module.Key + "\\protocol.utx";
                                // Each header action shares this action's logging stream and is
                                // started with Start, not the StartSync used by the compile
                                // actions.
                                new GenerateHeaderAndCopyAction(source, outputDir, FController) { LoggingStream = LoggingStream }.Start();
                            }
                        }
                    }
                }
            }
        }
    }
}
