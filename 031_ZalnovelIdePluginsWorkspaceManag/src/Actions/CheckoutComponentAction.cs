/*
 * Background action that checks out a component for a goal by running the environment's console
 * host with a checkout command line. The constructor reads the workspace, SVN client path,
 * credentials and environment path from the controller's options. Run then joins them into one
 * quoted argument string, escaping each value with EscapeArgument, and passes it to
 * RunCommandLine.
 */
namespace Zalnovel.Ide.Plugins.WorkspaceManagement.Actions {
    using System.IO;
    using System.Text.RegularExpressions;

    using Zalnovel.Ide.Core;

    internal class CheckoutComponentAction : BackgroundActionBase {

        protected readonly string EnvPath;
        protected readonly string ComponentName;
        protected readonly string Goal;

        protected readonly string Workspace;
        private readonly string FSvnPath;
        private readonly string FSvnUser;
        private readonly string FSvnPassword;

        public CheckoutComponentAction(string componentName, string goal, IIdeController controller) {
            Name = "Скачивание компонента";
            ComponentName = componentName;
            Goal = goal;
            StagesCount = 4;

            // Options are read only once, here, so a change made after the action is queued does
            // not reach Run.
            Workspace = controller.QueryOption("Workspace");
            FSvnPath = controller.QueryOption("SvnPath");
            FSvnUser = controller.QueryOption("SvnUser");
            FSvnPassword = controller.QueryOption("SvnPassword");
            EnvPath = controller.QueryOption("EnvPath");
        }


        protected override void Run() {
            var appPath = Path.Combine(EnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
            var workspace = Workspace;
            // Only one trailing backslash is removed: C:\ws\ becomes C:\ws, and C:\ws\\ becomes
            // C:\ws\.
            if (workspace.EndsWith("\\")) workspace = workspace.Substring(0, workspace.Length - 1);
            Details = ComponentName + " : " + Goal;
            var arguments = " -main Eldavel.ComponentBuilder.Repository.Scheme -name \"" + EscapeArgument(ComponentName) + "\" -goal \"" + EscapeArgument(Goal) + "\" -workspace \"" + EscapeArgument(workspace) + "\" -svnroot \"svn://svn.example/payments\" -target \"checkout\" -svnclient \"" + EscapeArgument(FSvnPath) + "\" -user \"" + EscapeArgument(FSvnUser) + "\" -password \"" + EscapeArgument(FSvnPassword) + "\"";
            RunCommandLine(appPath, arguments, EnvPath);
        }

        private static string EscapeArgument(string value) {
            if (string.IsNullOrEmpty(value)) return value;
            // Backslashes just before a quote are doubled and the quote gets a backslash of its
            // own, so a"b becomes a\"b and the quote stays inside the argument. The second pass
            // doubles trailing backslashes, so x\ becomes x\\ and does not escape the closing
            // quote that Run appends.
            var escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            return Regex.Replace(escaped, "(\\\\+)$", "$1$1");
        }

    }

}
