/*
 * Picks a toolchain for the file's folder by checking for marker files. It then runs the matching
 * compile action synchronously, inside this action and on its logging stream. Native units are
 * tested first, then protocols, then declarative units. Anything else is compiled as a scheme.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;

    internal class CompileAction : BackgroundActionBase
    {
        private readonly string FFileName;
        private readonly IIdeController FController;

        public CompileAction(string path, IIdeController controller)
        {
            FFileName = path;
            var shortname = Path.GetFileNameWithoutExtension(FFileName);
            this.Name = "Компиляция: " + shortname;
            this.StagesCount = 1;
            this.FController = controller;
        }

        protected override void Run()
        {
            this.LoggingStream.RegisterMessage(Meta.Severity.Trace, "Автоматический выбор тулчейна");
            var path = Path.GetDirectoryName(this.FFileName);
            // The project-file test uses the folder's own name: for C:\ws\Foo.Bar\module.utx it
            // looks for C:\ws\Foo.Bar\Foo.Bar.vcproj. A folder holding module.utx with both
            // protocol.utx and handlers.utx is compiled as a protocol, because that branch is
            // tested first.
            if (File.Exists(path + "\\machine.cpp")
                || File.Exists(path + "\\" + Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".vcproj"))
                new CompileNativeUnitAction(this.FFileName, this.FController) { LoggingStream = LoggingStream }.StartSync();
            else if (File.Exists(path + "\\module.utx") && File.Exists(path + "\\protocol.utx"))
                new CompileProtocolAction(this.FFileName, this.FController) { LoggingStream = LoggingStream }.StartSync();
            else if (File.Exists(path + "\\module.utx") && File.Exists(path + "\\handlers.utx"))
                new CompileDeclarativeUnitAction(this.FFileName, this.FController) { LoggingStream = LoggingStream }.StartSync();
            else
                new CompileSchemeAction(this.FFileName, this.FController) { LoggingStream = LoggingStream }.StartSync();
        }
    }
}
