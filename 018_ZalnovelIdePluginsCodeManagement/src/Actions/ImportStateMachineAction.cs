/*
 * Produces a state machine description from the statemachine.vsd model in the file's folder by
 * running VisioExporter from EnvPath. Output is written into that same folder, and a failed run is
 * logged and then thrown as an exception.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;
    using Zalnovel.Meta;

    internal class ImportStateMachineAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        protected readonly string FFileName;

        public ImportStateMachineAction(string path, IIdeController controller)
        {
            FFileName = path;
            var name = Path.GetFileNameWithoutExtension(this.FFileName);
            this.Name = "Генерация мета-описания машины состояний по модели: " + name;
            this.StagesCount = 1;
            this.FEnvPath = controller.QueryOption("EnvPath");
        }

        protected override void Run()
        {
            var exe = Path.Combine(this.FEnvPath, "VisioExporter.exe");
            var dir = Path.GetDirectoryName(this.FFileName);
            var arguments = "-model \"" + dir + "\\statemachine.vsd\" -out \"" + dir + "\"";
            if (!this.RunCommandLine(exe, arguments, this.FEnvPath))
            {
                LoggingStream.RegisterMessage(Severity.Error, "Ошибка генерации хидера");
                throw new System.Exception("Ошибка генерации описания машины состояний");
            }
        }
    }
}
