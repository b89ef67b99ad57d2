/*
 * Packs a protocol folder by running the console host with the UtxTransformer scheme as its main
 * entry. It then passes the Debug package and its target path in EnvPath to Document.Copy, in two
 * progress stages.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;
    using Zalnovel.Platform;

    internal class CompileAndCopyProtocolAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FFileName;

        public CompileAndCopyProtocolAction(string path, IIdeController controller)
        {
            FFileName = path;
            var name = Path.GetFileNameWithoutExtension(FFileName);
            // The progress name uses the file name without extension, unlike the unit and scheme
            // actions, which show the folder name.
            this.Name = "Компиляция: " + name;
            this.StagesCount = 2;
            this.FEnvPath = controller.QueryOption("EnvPath");
        }

        protected override void Run()
        {
            var command = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
            var localFile = Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".utc";
            var compiledPath = Path.GetDirectoryName(this.FFileName) + "\\Debug\\" + localFile;
            // Despite its name this holds a file path: for folder Foo.Bar it is
            // <EnvPath>\Foo.Bar.utc, matching the package name built above.
            var targetFolder = Path.Combine(this.FEnvPath, localFile);
            var arguments = " -main Eldavel.Framework.UtxTransformer.Scheme "
                            + " -mode pack" + " -inputdir \"" + Path.GetDirectoryName(this.FFileName) + "\" " + "-output \""
                            + compiledPath + "\"";
            this.RunCommandLine(command, arguments, Path.GetDirectoryName(this.FFileName));
            this.Stage = 1;
            Document.Copy(compiledPath, targetFolder);
        }
    }
}
