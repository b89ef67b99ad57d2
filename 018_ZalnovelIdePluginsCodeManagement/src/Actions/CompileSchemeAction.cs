/*
 * Packs a scheme folder with the unit compiler into Debug\<folder>.utc. CompileAction falls back
 * to it when no native, protocol or declarative markers are found.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;

    internal class CompileSchemeAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FFileName;

        public CompileSchemeAction(string path, IIdeController controller)
        {
            FFileName = path;
            var name = Path.GetFileName(Path.GetDirectoryName(this.FFileName));
            this.Name = "Компиляция схемы: " + name;
            this.StagesCount = 1;
            this.FEnvPath = controller.QueryOption("EnvPath");
        }

        protected override void Run()
        {
            var ch = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
            var uc = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.UnitCompiler.exe");
            // Example: C:\ws\Scheme.X\scheme.utx yields C:\ws\Scheme.X\Debug\Scheme.X.utc. The
            // arguments match the declarative unit compile, with the console host path last and no
            // -native flag.
            var compiledFile = Path.GetDirectoryName(this.FFileName) + "\\Debug\\"
                               + Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".utc";
            var arguments = " -mode pack -inputdir " + "\"" + Path.GetDirectoryName(this.FFileName) + "\" " + "-output "
                            + "\"" + compiledFile + "\"" + " \"" + ch + "\"";
            this.RunCommandLine(uc, arguments, Path.GetDirectoryName(this.FFileName));
        }
    }
}
