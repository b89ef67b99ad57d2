/*
 * Generates a header from a protocol description by running the console host with the protocol
 * generator as its main entry. A failed run is logged and then turned into an exception.
 * GenerateHeaderAndCopyAction builds on this and adds a copy step.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;
    using Zalnovel.Meta;

    public class GenerateHeaderAction : BackgroundActionBase
    {
        /// <summary>
        /// Protected so the copying subclass can rebuild the header path from the same file.
        /// </summary>
        protected readonly string FFileName;

        private readonly string FEnvPath;

        public GenerateHeaderAction(string path, IIdeController controller)
        {
            FFileName = path;
            var name = Path.GetFileNameWithoutExtension(this.FFileName);
            this.Name = "Генерация заголовочного файла: " + name;
            this.StagesCount = 1;
            this.FEnvPath = controller.QueryOption("EnvPath");
        }

        protected override void Run()
        {
            var jar = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
            // The output goes three levels above the file: for
            // root\A\B\v2\modules\A.B\protocol.utx, headers are written to root\A\B\v2\include.
            var dir = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(this.FFileName))) + "\\include";
            var arguments = " -main Eldavel.Framework.Kernel.ProtocolGenerator " + "-protocol \"" + this.FFileName
                            + "\" -out \"" + dir + "\"";
            // The exception ends the action, so a subclass that calls base.Run never reaches its
            // copy step after a failed generation.
            if (!this.RunCommandLine(jar, arguments, this.FEnvPath))
            {
                LoggingStream.RegisterMessage(Severity.Error, "Ошибка генерации хидера");
                throw new System.Exception("Ошибка генерации хидера");
            }
        }
    }
}
