/*
 * Packs a protocol folder by running the console host with the UtxTransformer scheme as its main
 * entry. The result is written to Debug\<folder>.utc in the source folder and is not copied
 * anywhere else.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;

    public class CompileProtocolAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FFileName;

        public CompileProtocolAction(string path, IIdeController controller)
        {
            FFileName = path;
            var name = Path.GetFileNameWithoutExtension(FFileName);
            this.Name = "Компиляция: " + name;
            this.StagesCount = 1;
            this.FEnvPath = controller.QueryOption("EnvPath");
        }

        protected override void Run()
        {
            var ch = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
            // For C:\ws\Proto.X\protocol.utx the package is C:\ws\Proto.X\Debug\Proto.X.utc; the
            // host runs with the source folder as its working directory.
            var compiledFile = Path.GetDirectoryName(this.FFileName) + "\\Debug\\" + Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".utc";
            var arguments = " -main Eldavel.Framework.UtxTransformer.Scheme " + " -mode pack" + " -inputdir \"" + Path.GetDirectoryName(this.FFileName) + "\" " + "-output \"" + compiledFile + "\"";
            this.RunCommandLine(ch, arguments, Path.GetDirectoryName(this.FFileName));
        }
    }
}
