/*
 * Files a parent task and six sub-tasks for a new module in the issue tracker, through a REST
 * client with fixed server and account settings. The parent gets its summary from the goal id and
 * name and is saved before any sub-task, because each sub-task is created under the parent's key.
 * The sub-tasks carry fixed Russian summaries and descriptions for the stages of module work:
 * scenarios, protocol and state machine; checklist and automated tests; implementation; then three
 * checking steps. One of those checking steps goes to a different assignee.
 */
namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
    using Atlassian.Jira;
    using Zalnovel.Ide.Core;
    using Zalnovel.Meta;

    internal class CreateUnitIssuesAction : BackgroundActionBase
    {
        private readonly GoalDescriptor FDescriptor;

        public CreateUnitIssuesAction(GoalDescriptor descriptor)
        {
            Name = "Оформление запросов";
            FDescriptor = descriptor;
            StagesCount = 3;
            Stage = 0;
        }

        protected override void Run()
        {
            Details = "Создание запроса в Jira";
            LoggingStream.RegisterMessage(Severity.Information, "Создание запросов в Jira: " + FDescriptor.ComponentName + "." + FDescriptor.Id);
            var jira = Jira.CreateRestClient("http://jira.example:8080", "master", "<jira-password>", null);

            // Unlike the single-issue action, this parent gets no description.
            var issue = jira.CreateIssue("UN", null);
            issue.Assignee = "master";
            issue.Reporter = "master";
            issue.Type = "Task";
            issue.Summary = FDescriptor.Id + " : " + FDescriptor.Name;
            issue.SaveChanges();

            // The parent's key, available after its save above, links each sub-task to that
            // parent.
            var subTask = jira.CreateIssue("UN", issue.Key.Value);
            subTask.Assignee = "master";
            subTask.Reporter = "master";
            subTask.Type = "Sub-task";
            subTask.Summary = "Разработать сценарии использования модуля, протокол модуля и конечный автомат";
            // First sub-task covers usage scenarios, the protocol and its library, and the state
            // machine, each to be put into SVN and the component registry. Lines in the
            // description are separated by \n.
            subTask.Description = "Разработать сценарии использования модуля в формате UniText и выложить их в репозиторий Svn.\n Выложить сценарии использования модуля в реестр компонент (Galrira).\n Разработать протокол модуля и выложить его в репозиторий Svn и в реестр компонент (Galrira).\n Реализовать библиотеку протокола и выложить ее в репозиторий Svn.\n Разработать конечный автомат модуля и выложить его в репозиторий Svn и в реестр компонент (Galrira).";
            subTask.SaveChanges();

            var subTask2 = jira.CreateIssue("UN", issue.Key.Value);
            subTask2.Assignee = "master";
            subTask2.Reporter = "master";
            subTask2.Type = "Sub-task";
            subTask2.Summary = "Разработать чек-лист для тестирования модуля и автоматические тесты";
            // Second sub-task covers the test checklist, its registry entry, automated tests and
            // running the tests.
            subTask2.Description = "Разработать чек-лист для тестирования модуля в формате UniText и выложить его в репозиторий Svn.\n Выложить чек-лист в реестр компонент (Galrira).\n Разработать автоматические тесты для модуля.\n Выполнить тестирование модуля.";
            subTask2.SaveChanges();

            var subTask3 = jira.CreateIssue("UN", issue.Key.Value);
            subTask3.Assignee = "master";
            subTask3.Reporter = "master";
            subTask3.Type = "Sub-task";
            subTask3.Summary = "Реализовать код модуля";
            // Third sub-task covers writing the module code, make files and component.config.
            subTask3.Description = "Реализовать код модуля и выложить его в репозиторий Svn. Оформить make-файлы и component.config";
            subTask3.SaveChanges();

            var subTask4 = jira.CreateIssue("UN", issue.Key.Value);
            subTask4.Assignee = "master";
            subTask4.Reporter = "master";
            subTask4.Type = "Sub-task";
            subTask4.Summary = "Выполнить ревью сценария, протокола, автомата и оформления";
            // Fourth sub-task asks for a check of the scenarios, protocol and state machine, and
            // of how the registry entry is laid out.
            subTask4.Description = "Выполнить ревью сценариев, протокола и автомата модуля. Проверить оформление в реестре компонент.";
            subTask4.SaveChanges();

            var subTask5 = jira.CreateIssue("UN", issue.Key.Value);
            // This is the only sub-task whose assignee differs from the rest.
            subTask5.Assignee = "reviewer";
            subTask5.Reporter = "master";
            subTask5.Type = "Sub-task";
            subTask5.Summary = "Выполнить ревью кода";
            subTask5.Description = "Выполнить ревью кода модуля.";
            subTask5.SaveChanges();

            var subTask6 = jira.CreateIssue("UN", issue.Key.Value);
            subTask6.Assignee = "master";
            subTask6.Reporter = "master";
            subTask6.Type = "Sub-task";
            // Last sub-task asks for a check of the test coverage.
            subTask6.Summary = "Выполнить ревью тестового покрытия";
            subTask6.Description = "Выполнить ревью тестового покрытия.";
            subTask6.SaveChanges();
        }
    }
}
