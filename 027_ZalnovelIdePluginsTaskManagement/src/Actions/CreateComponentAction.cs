/*
 * Base background action that creates a component goal through an external console host. Run calls
 * the host to create the goal, then to check it out, and, if the overridable Generate step returns
 * true, to check it in. A stage label is set before each step. The workspace, SVN client,
 * credentials and environment path are read from the controller's options once in the constructor
 * and shared with subclasses through protected fields. The base Generate returns false, so a plain
 * instance creates and checks out without publishing.
 */
namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
    using System.IO;
    using Zalnovel.Ide.Core;

    public class CreateComponentAction : BackgroundActionBase
    {
        protected readonly string EnvPath;
        protected readonly string ComponentName;
        protected readonly string Goal;
        protected readonly string Workspace;

        private readonly string FSvnPath;		// svn
        private readonly string FSvnUser;
        private readonly string FSvnPassword;

        public CreateComponentAction(string componentName, string goal, IIdeController controller)
        {
            Name = "Создание заготовки модуля";
            ComponentName = componentName;
            Goal = goal;
            // Four stages, one for each labelled step in Run: create, check out, generate and
            // publish.
            StagesCount = 4;

            // Options are read here, so later changes to them don't affect an action already
            // built.
            Workspace = controller.QueryOption("Workspace");
            FSvnPath = controller.QueryOption("SvnPath");
            FSvnUser = controller.QueryOption("SvnUser");
            FSvnPassword = controller.QueryOption("SvnPassword");
            EnvPath = controller.QueryOption("EnvPath");
        }

        private void CreateComponent(string componentName, string target, string prPath)
        {
            // The three repository commands differ only in the -target value: create, checkout or
            // checkin. Each passes name, goal, workspace, SVN client path, user and password as
            // quoted arguments.
            var parameters = "-main Eldavel.ComponentBuilder.Repository.Scheme -name \"" + componentName + "\" -goal \"" + target +
                             "\" -workspace \"" + Workspace + "\" -svnroot \"svn://svn.example/repository\" -target \"create\" " +
                             "-svnclient \"" + FSvnPath + "\" -user \"" + FSvnUser + "\" -password \"" + FSvnPassword + "\"";
            RunCommandLine(prPath, parameters, EnvPath);
        }

        private void CheckOutComponent(string componentName, string target, string prPath)
        {
            var parameters = "-main Eldavel.ComponentBuilder.Repository.Scheme -name \"" + componentName + "\" -goal \"" + target +
                             "\" -workspace \"" + Workspace + "\" -svnroot \"svn://svn.example/repository\" -target \"checkout\" " +
                             "-svnclient \"" + FSvnPath + "\" -user \"" + FSvnUser + "\" -password \"" + FSvnPassword + "\"";
            RunCommandLine(prPath, parameters, EnvPath);
        }

        protected void CheckInComponent(string componentName, string target, string prPath)
        {
            var parameters = "-main Eldavel.ComponentBuilder.Repository.Scheme -name \"" + componentName + "\" -goal \"" + target +
                             "\" -workspace \"" + Workspace + "\" -svnroot \"svn://svn.example/repository\" -target \"checkin\" " +
                             "-svnclient \"" + FSvnPath + "\" -user \"" + FSvnUser + "\" -password \"" + FSvnPassword + "\"";
            RunCommandLine(prPath, parameters, EnvPath);
        }

        protected override void Run()
        {
            // Console host executable in the EnvPath directory; every step of Run goes through it.
            var tool = Path.Combine(EnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");

            Details = "Создание скелета:" + ComponentName + "." + Goal;
            CreateComponent(ComponentName, Goal, tool);

            SetNextAction("Скачивание в рабочую копию:" + ComponentName + "." + Goal);
            CheckOutComponent(ComponentName, Goal, tool);

            SetNextAction("Генерация заготовки");
            // Generate runs after checkout, so subclasses write into the freshly checked-out goal
            // folder before it is published.
            if(Generate(tool))
            {
                SetNextAction("Публикация изменений в SVN:" + ComponentName + "." + Goal);
                CheckInComponent(ComponentName, Goal, tool);
            }
        }

        /// <summary>
        /// Subclasses return true to have Run check in what they produced.
        /// </summary>
        protected virtual bool Generate(string tool)
        {
            return false;
        }
    }
}
