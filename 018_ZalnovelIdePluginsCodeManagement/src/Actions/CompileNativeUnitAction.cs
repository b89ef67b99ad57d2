/*
 * Compiles a native unit by moving to its second stage and running the native resource compile
 * synchronously on the same logging stream. The resource action does all the command-line work.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;
    using Zalnovel.Platform;

    internal class CompileNativeUnitAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FFileName;
        private readonly IIdeController FController;

        public CompileNativeUnitAction(string path, IIdeController controller)
        {
            FFileName = path;
            this.FController = controller;
            var name = Path.GetFileName(Path.GetDirectoryName(this.FFileName));
            this.Name = "Компиляция модуля: " + name;
            this.StagesCount = 2;
            this.FEnvPath = controller.QueryOption("EnvPath");
        }

        protected override void Run()
        {
            // The next-action text and Stage are set before the resource action starts, so
            // progress shows the resource step while it runs.
            this.SetNextAction("Компиляция ресурсов");
            Stage = 1;

            new CompileNativeUnitResourcesAction(this.FFileName, this.FController)
            { LoggingStream = LoggingStream }.StartSync();
        }
    }
}
