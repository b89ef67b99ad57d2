/*
 * Uses the same marker-file checks as the plain compile action, but queues the chosen action on
 * the controller instead of running it. Run therefore returns once the action is added, and the
 * queued action is not given this action's logging stream. Protocol, declarative and scheme
 * folders get the compile-and-copy variants. Native units get the ordinary native compile, which
 * has no copy step.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;

    internal class CompileAndCopyAction : BackgroundActionBase
    {
        private readonly string FFileName;
        private readonly IIdeController FController;

        public CompileAndCopyAction(string path, IIdeController controller)
        {
            FFileName = path;
            var shortname = Path.GetFileNameWithoutExtension(FFileName);
            this.Name = "Сборка: " + shortname;
            this.StagesCount = 1;
            this.FController = controller;
        }

        protected override void Run()
        {
            this.LoggingStream.RegisterMessage(Meta.Severity.Trace, "Автоматический выбор тулчейна");
            var path = Path.GetDirectoryName(this.FFileName);
            // Order matters here: a native marker wins over everything else, and protocol.utx is
            // checked before handlers.utx when both sit beside module.utx.
            if (File.Exists(path + "\\machine.cpp")
                || File.Exists(path + "\\" + Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".vcproj"))
                this.FController.AddBackgroundAction(new CompileNativeUnitAction(this.FFileName, this.FController));
            else if (File.Exists(path + "\\module.utx") && File.Exists(path + "\\protocol.utx"))
                this.FController.AddBackgroundAction(new CompileAndCopyProtocolAction(this.FFileName, this.FController));
            else if (File.Exists(path + "\\module.utx") && File.Exists(path + "\\handlers.utx"))
                this.FController.AddBackgroundAction(new CompileAndCopyDeclarativeUnitAction(this.FFileName, this.FController));
            else
                this.FController.AddBackgroundAction(new CompileAndCopySchemeAction(this.FFileName, this.FController));
        }
    }
}
