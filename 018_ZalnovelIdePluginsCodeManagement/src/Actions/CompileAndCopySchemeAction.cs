/*
 * Packs a scheme folder the same way the declarative-unit copy action does. The unit compiler runs
 * with the console host path appended and writes the package to Debug, then an overwriting copy
 * places it in EnvPath.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;
    using Zalnovel.Platform;

    internal class CompileAndCopySchemeAction : BackgroundActionBase
    {
        private readonly string FEnvPath;

        private readonly string FFileName;

        public CompileAndCopySchemeAction(string path, IIdeController controller)
        {
            FFileName = path;
            var name = Path.GetFileName(Path.GetDirectoryName(this.FFileName));
            this.Name = "Компиляция схемы: " + name;
            this.StagesCount = 2;
            this.FEnvPath = controller.QueryOption("EnvPath");
        }

        protected override void Run()
        {
            var ch = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
            var uc = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.UnitCompiler.exe");

            // For C:\ws\Scheme.X\scheme.utx this yields C:\ws\Scheme.X\Debug\Scheme.X.utc, which
            // is later copied to <EnvPath>\Scheme.X.utc.
            var localFile = Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".utc";
            var compiledFile = Path.GetDirectoryName(this.FFileName) + "\\Debug\\" + localFile;

            var arguments = " -mode pack -inputdir " + "\"" + Path.GetDirectoryName(this.FFileName) + "\" " + "-output "
                            + "\"" + compiledFile + "\"" + " \"" + ch + "\"";
            this.RunCommandLine(uc, arguments, Path.GetDirectoryName(this.FFileName));
            // Stage 1 of 2 marks the compile as done before the copy starts; the copy target below
            // is a file path despite the variable name.
            this.Stage = 1;
            var compiledFolder = Path.Combine(this.FEnvPath, localFile);
            File.Copy(compiledFile, compiledFolder, true);
        }
    }
}
