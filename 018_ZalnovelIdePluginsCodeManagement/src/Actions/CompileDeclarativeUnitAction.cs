/*
 * Packs a declarative unit folder with the unit compiler into Debug\<folder>.utc and leaves the
 * package there without copying it. CompileAction runs this synchronously.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;

    internal class CompileDeclarativeUnitAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FFileName;

        public CompileDeclarativeUnitAction(string path, IIdeController controller)
        {
            FFileName = path;
            var name = Path.GetFileName(Path.GetDirectoryName(this.FFileName));
            this.Name = "Компиляция модуля: " + name;
            this.StagesCount = 1;
            this.FEnvPath = controller.QueryOption("EnvPath");
        }

        protected override void Run()
        {
            var ch = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
            var uc = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.UnitCompiler.exe");
            // Example: for C:\ws\Foo.Bar\module.utx the output is C:\ws\Foo.Bar\Debug\Foo.Bar.utc.
            // The compiler runs in the source folder and receives the console host path as its
            // last argument.
            var compiledFile = Path.GetDirectoryName(this.FFileName) + "\\Debug\\"
                           + Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".utc";
            var arguments = " -mode pack -inputdir " + "\"" + Path.GetDirectoryName(this.FFileName) + "\" " + "-output "
                        + "\"" + compiledFile + "\"" + " \"" + ch + "\"";
            this.RunCommandLine(uc, arguments, Path.GetDirectoryName(this.FFileName));
        }
    }
}
