/*
 * Publishes a test file in two external steps run in the EnvPath folder: tcl.exe converts it into
 * a temporary file, then WikiJet.exe receives the page name, that file and the user and password
 * options. A failed conversion is logged and thrown before the second step.
 */
using System;
using System.Windows;
using Zalnovel.Ide.Core;
using System.IO;
using Zalnovel.Meta;

namespace Zalnovel.Ide.Plugins.TestManagement.Actions
{
    class UploadTestAction : BackgroundActionBase
    {
        private readonly string FEnvPath;
        /// <summary>
        /// Starts with a space and separates user and password with one, so it can be appended
        /// directly to the argument string.
        /// </summary>
        private readonly string FCreditionals;
        private readonly string FName;
        private readonly string FPath;
        private readonly string FTestId;
        private readonly string FPage;

        /// <summary>
        /// A test case goes to its own page, named by the first 10 characters of its file name (a
        /// shorter name throws); a checklist names its page.
        /// </summary>
        public UploadTestAction(string path, IIdeController controller, string page = null)
        {
            FPath = path;
            FTestId = page == null ? Path.GetFileNameWithoutExtension(FPath).Substring(0, 10) : Path.GetFileNameWithoutExtension(FPath);
            // With no page given, e.g. file "ABCDEFGHIJKL.utx" gives id "ABCDEFGHIJ" and page
            // "ulr:productlist:testcases:ABCDEFGHIJ".
            FPage = page ?? "ulr:productlist:testcases:" + FTestId;
            Name = "Публикация: " + FTestId;
            StagesCount = 2;
            FEnvPath = controller.QueryOption("EnvPath");
            FCreditionals = " " + controller.QueryOption("WikiUser") + " " + controller.QueryOption("WikiPassword");
            // The conversion output path, written by the first step and read by the second.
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
            // The page name is passed unquoted, followed by the quoted temporary file and the two
            // options.
            args = FPage + " \"" + FName + "\"" + FCreditionals;
            RunCommandLine(oper1, args, FEnvPath);
        }
    }
}
