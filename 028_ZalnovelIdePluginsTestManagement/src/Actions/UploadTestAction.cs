using System;
using System.Windows;
using Zalnovel.Ide.Core;
using System.IO;
using Zalnovel.Meta;

namespace Zalnovel.Ide.Plugins.TestManagement.Actions
{
    /// <summary>
    /// Publishes a test case in two steps: convert the script to a temporary file with tcl.exe,
    /// then upload it with WikiJet.exe.
    /// </summary>
    class UploadTestAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        private readonly string FCreditionals;
        private readonly string FName;
        private readonly string FPath;
        private readonly string FTestId;

        public UploadTestAction(string path, IIdeController controller)
        {
            FPath = path;
            // Substring throws if the file name without extension is shorter than 10 characters;
            // the first 10 characters form the wiki page id.
            FTestId = Path.GetFileNameWithoutExtension(FPath).Substring(0, 10);
            Name = "Публикация: " + FTestId;
            StagesCount = 2;
            FEnvPath = controller.QueryOption("EnvPath");
            // User and password are appended unquoted, so a value containing a space splits into
            // extra arguments.
            FCreditionals = " " + controller.QueryOption("WikiUser") + " " + controller.QueryOption("WikiPassword");
            FName = controller.QueryTemporaryFileName("wiki");
        }

        protected override void Run()
        {
            var oper = Path.Combine(FEnvPath, "tcl.exe");
            var oper1 = FEnvPath + Path.DirectorySeparatorChar + "WikiJet.exe";
            string args = "\"" + FPath + "\" \"" + FName + "\" ";
            if (!RunCommandLine(oper, args, FEnvPath))
            {
                LoggingStream.RegisterMessage(Severity.Error, "Ошибка конверсии тест-кейса");
                throw new System.Exception("Ошибка конверсии тест-кейса");
            }
            Stage = 1;
            args = "ulr:productlist:testcases:" + FTestId + " \"" + FName + "\"" + FCreditionals;
            // The upload result is not checked, so a failed upload does not fail the action.
            RunCommandLine(oper1, args, FEnvPath);
        }
    }
}
