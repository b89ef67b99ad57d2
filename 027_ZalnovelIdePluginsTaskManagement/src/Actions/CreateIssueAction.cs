/*
 * Files one task in the issue tracker for a goal. A REST client is opened with fixed server and
 * account settings. A new task in the UN project gets its summary from the goal id and name, and
 * its description from the goal's statement and success criterion. SaveChanges sends the task to
 * the server.
 */
namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
    using Atlassian.Jira;
    using Zalnovel.Ide.Core;
    using Zalnovel.Meta;

    internal class CreateIssueAction : BackgroundActionBase
    {
        private readonly GoalDescriptor FDescriptor;

        public CreateIssueAction(GoalDescriptor descriptor)
        {
            Name = "Оформление запроса";
            FDescriptor = descriptor;
            StagesCount = 2;
            Stage = 0;
        }

        protected override void Run()
        {
            Details = "Создание запроса в Jira";
            LoggingStream.RegisterMessage(Severity.Information, "Создание проекта в Jira: " + FDescriptor.ComponentName + "." + FDescriptor.Id);

            var jira = Jira.CreateRestClient("http://jira.example:8080", "master", "<jira-password>", null);

            // A null parent makes this a top-level issue, not a sub-task.
            var issue = jira.CreateIssue("UN", null);
            issue.Assignee = "master";
            issue.Reporter = "master";
            issue.Type = "Task";
            issue.Summary = FDescriptor.Id + " : " + FDescriptor.Name;
            issue.Description = "Формулировка: " + System.Environment.NewLine + FDescriptor.Description +
                                System.Environment.NewLine + "Критерий успеха: " + FDescriptor.SuccessCriterio;
            issue.SaveChanges();
        }
    }
}
