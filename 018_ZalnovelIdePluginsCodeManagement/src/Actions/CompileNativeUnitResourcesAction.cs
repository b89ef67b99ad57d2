/*
 * Packs a native unit's resources with the unit compiler in native mode. It then copies the
 * package from Debug up into the unit folder, but only when the unit has a machine.h.
 * CompileNativeUnitAction runs it synchronously, so both compile entry actions reach it for native
 * folders.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.Diagnostics;
    using System.IO;

    using Zalnovel.Ide.Core;
    using Zalnovel.Platform;

    internal class CompileNativeUnitResourcesAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FFileName;

        public CompileNativeUnitResourcesAction(string path, IIdeController controller)
        {
            FFileName = path;
            var name = Path.GetFileName(Path.GetDirectoryName(this.FFileName));
            this.Name = "Компиляция ресурсов модуля: " + name;
            this.StagesCount = 1;
            this.FEnvPath = controller.QueryOption("EnvPath");
        }

        protected override void Run()
        {
            var ch = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
            var uc = Path.Combine(this.FEnvPath, "Eldavel.Framework.Kernel.UnitCompiler.exe");
            // Both paths come from the folder name: C:\ws\Foo.Bar\machine.cpp gives
            // C:\ws\Foo.Bar\Debug\Foo.Bar.utc as the build output and C:\ws\Foo.Bar\Foo.Bar.utc as
            // the final location.
            var compiledFile = Path.GetDirectoryName(this.FFileName) + "\\Debug\\"
                               + Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".utc";
            var finaltFile = Path.GetDirectoryName(this.FFileName) + "\\"
                               + Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".utc";

            // The -native flag, placed after the console host path, is the only difference from
            // the scheme and declarative argument lines.
            var arguments = " -mode pack -inputdir " + "\"" + Path.GetDirectoryName(this.FFileName) + "\" " + "-output "
                        + "\"" + compiledFile + "\"" + " \"" + ch + "\"" + " -native";
            this.RunCommandLine(uc, arguments, Path.GetDirectoryName(this.FFileName));
            // The copy happens only when the compiler produced a package and the folder has
            // machine.h; otherwise the package stays in Debug.
            if (File.Exists(compiledFile) && File.Exists(Path.GetDirectoryName(this.FFileName) + "\\machine.h"))
            {
                LoggingStream.RegisterMessage(Meta.Severity.Informational, "Копируем ресурсы из " + compiledFile + " в " + finaltFile);

                // File.Copy without overwrite throws if the target exists, so an older package is
                // deleted first.
                if (File.Exists(finaltFile))
                    File.Delete(finaltFile);
                File.Copy(compiledFile, finaltFile);
            }
        }
    }
}
