/*
 * Packs a declarative unit folder with the unit compiler into the folder's Debug subfolder, then
 * copies the package into the environment folder. Progress is reported in two stages: compile,
 * then copy.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;
    using Zalnovel.Platform;

    internal class CompileAndCopyDeclarativeUnitAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FFileName;

        public CompileAndCopyDeclarativeUnitAction(string path, IIdeController controller)
        {
            FFileName = path;
            var name = Path.GetFileName(Path.GetDirectoryName(this.FFileName));
            this.Name = "Компиляция модуля: " + name;
            this.StagesCount = 2;
            this.FEnvPath = controller.QueryOption("EnvPath");
        }

        protected override void Run()
        {
            var ch = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
            var uc = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.UnitCompiler.exe");

            // The package name comes from the folder, not the file: C:\ws\Foo.Bar\module.utx gives
            // Debug\Foo.Bar.utc, which is copied to <EnvPath>\Foo.Bar.utc.
            var localFile = Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".utc";
            var compiledFile = Path.GetDirectoryName(this.FFileName) + "\\Debug\\" + localFile;

            // The console host path is passed last, as a plain quoted argument to the unit
            // compiler; the source folder is also the working directory.
            var arguments = " -mode pack -inputdir " + "\"" + Path.GetDirectoryName(this.FFileName) + "\" " + "-output "
                        + "\"" + compiledFile + "\"" + " \"" + ch + "\"";
            this.RunCommandLine(uc, arguments, Path.GetDirectoryName(this.FFileName));
            this.Stage = 1;
            var targetFile = Path.Combine(this.FEnvPath, localFile);
            // Overwrite is on, so a previous package of the same name in EnvPath is replaced;
            // File.Copy throws if the compiler left no package in Debug.
            File.Copy(compiledFile, targetFile, true);
        }
    }
}
