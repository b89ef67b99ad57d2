/*
 * Plugs goal management into the IDE. Load keeps the controller and the "Workspace" option, loads
 * the goal list of TaskList.Instance from that folder, and adds its commands to the Create and
 * Service menus. The dialog commands add or change a goal, save the list and rebuild the goals
 * submenu, then queue background actions that do the file and issue work. The export, statistics
 * and report commands only queue actions built over TaskList.Instance. Load must run before any
 * menu item is used, because FController, FRoot and FGoals are set there.
 */
namespace Zalnovel.Ide.Plugins.TaskManagement
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    using Zalnovel.Diagnostics;
    using Zalnovel.Ide.Core;
    using Zalnovel.Ide.Plugins.TaskManagement.Actions;
    using Zalnovel.Ide.Plugins.TaskManagement.Dialogs;
    using Zalnovel.Model;

    /// <summary>
    /// Loads the workspace's goal list and opens the goal dialogs and actions from the Create and
    /// Service menus.
    /// </summary>
    public class PlugIn : ITaskManager
    {
        /// <summary>
        /// Set by Load and cleared by Unload, so Instance is null before Load and after Unload.
        /// </summary>
        private static PlugIn FInstance;
        private IIdeController FController;
        /// <summary>
        /// The workspace folder from Load: the goal list is loaded from it, and goal export and the
        /// branch options read it.
        /// </summary>
        private string FRoot;
        /// <summary>
        /// The "Цели" submenu, whose items UpdateGoalsMenu rebuilds after each change of the list.
        /// </summary>
        private MenuItem FGoals;

        public string Name {
            get { return "Управление целями"; }
        }

        public string Copyright {
            get { return string.Empty; }
        }

        public string Version {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public IEnumerable<string> Dependencies {
            // A new empty list on each read, because the plugin declares no dependencies.
            get { return new List<string>(); }
        }

        public static PlugIn Instance {
            get { return FInstance; }
        }

        public void Load(IIdeController controller, ILoggingStream log)
        {
            FInstance = this;
            FController = controller;
            FRoot = controller.QueryOption("Workspace");
            // Must come before the menus are built, because UpdateGoalsMenu below reads
            // TaskList.Instance.Goals.
            TaskList.Instance.LoadGoalList(FRoot);

            MenuItem create = controller.QueryNamedMenuItem("Create");
            create.Items.Add(new Separator());
            CreateMenuItem(create.Items, "Продукт", delegate { AddProduct(); });
            CreateMenuItem(create.Items, "Модуль", delegate { AddUnit(); });
            CreateMenuItem(create.Items, "Ветку модуля", delegate { BranchUnit(); });

            MenuItem service = controller.QueryNamedMenuItem("Service");
            service.Items.Add(new Separator());
            // Takes no handler because the item only holds the submenu of goals.
            FGoals = CreateMenuItem(service.Items, "Цели", null);
            UpdateGoalsMenu();
            // Each Service command queues a background action when it is clicked. The report
            // actions read DateTime.Today inside the delegate, so they use the day of the click,
            // not the day of Load.
            CreateMenuItem(service.Items, "Обновить статус целей", delegate { controller.AddBackgroundAction(new ExportGoalsAction(FRoot, TaskList.Instance, controller)); });
            CreateMenuItem(service.Items, "Обновить статистику", delegate { controller.AddBackgroundAction(new ExportStatisticsAction(TaskList.Instance, controller)); });
            CreateMenuItem(service.Items, "Дневная нагрузка", delegate { controller.AddBackgroundAction(new GenerateDayLoadAction(DateTime.Today, TaskList.Instance, controller)); });
            CreateMenuItem(service.Items, "Дневной отчет", delegate { controller.AddBackgroundAction(new GenerateDailyReportAction(DateTime.Today, TaskList.Instance, controller)); });
            CreateMenuItem(service.Items, "Разослать дневной отчет", delegate { controller.AddBackgroundAction(new SendDailyReportAction(DateTime.Today, TaskList.Instance, controller)); });
        }

        public void Unload()
        {
            FInstance = null;
        }

        public string CreateNewGoalId()
        {
            return TaskList.Instance.CreateNewGoalId();
        }

        internal void OpenDailyReport(string file)
        {
            Process.Start(file);
        }

        private static MenuItem CreateMenuItem(ItemCollection parent, string name, RoutedEventHandler handler)
        {
            var item = new MenuItem { Header = name };
            // A null handler leaves the item with no Click handler, as for the goals submenu.
            if (handler != null)
                item.Click += handler;
            parent.Add(item);
            return item;
        }

        /// <summary>
        /// One item per goal under "Цели"; each opens EditGoal for its goal.
        /// </summary>
        private void UpdateGoalsMenu()
        {
            // Cleared first, so a rebuild after AddGoal or EditGoal does not add the goals twice.
            FGoals.Items.Clear();
            foreach (var goal in TaskList.Instance.Goals)
            {
                // Each item's delegate captures its own goal through this local.
                var d = goal;
                CreateMenuItem(FGoals.Items, d.Id + " : " + d.Name, delegate { EditGoal(d); });
            }
        }

        /// <summary>
        /// The list is saved before the menu is rebuilt, so the submenu matches the saved goals.
        /// </summary>
        private void AddGoal(GoalDescriptor d)
        {
            TaskList.Instance.AddGoal(d);
            TaskList.Instance.SaveGoals();
            UpdateGoalsMenu();
        }

        private void AddProduct()
        {
            var dialog = new AddProduct();
            // The dialog starts with the next free id. The goal it returns is added and saved
            // before the issue action is queued.
            dialog.Id = CreateNewGoalId();
            if (dialog.ShowDialog()) {
                var goal = dialog.QueryGoalDescriptor();
                AddGoal(goal);
                FController.AddBackgroundAction(new CreateIssueAction(goal));
            }
        }

        private void AddUnit()
        {
            var dialog = new AddUnit();
            dialog.Id = CreateNewGoalId();
            if (dialog.ShowDialog()) {
                var goal = dialog.QueryGoalDescriptor();
                AddGoal(goal);
                // Only the template and documentation actions whose options were ticked in the
                // dialog are queued. The unit issues action is always queued.
                if (dialog.CreateProtocolTemplate) FController.AddBackgroundAction(new CreateProtocolAction(dialog.Protocol, goal.Id, goal.ComponentName, dialog.ProtocolId, FController));
                if (dialog.CreateUnitTemplate) FController.AddBackgroundAction(new CreateUnitAction(goal.ComponentName, goal.Id, dialog.Protocol, dialog.ProtocolId, FController));
                if (dialog.MakeProtocolDocumentation) FController.AddBackgroundAction(new CreateDocumentationPagesAction(dialog.Protocol, goal.Id, FController));
                if (dialog.MakeUnitDocumentation) FController.AddBackgroundAction(new CreateDocumentationPagesAction(goal.ComponentName, goal.Id, FController));
                FController.AddBackgroundAction(new CreateUnitIssuesAction(goal));
            }
        }

        /// <summary>
        /// The unit is copied from its OldId goal; the dependencies whose goal is changed in
        /// EditBranchOptions are retargeted in the copy's component.config.
        /// </summary>
        private void BranchUnit()
        {
            var dialog = new BranchUnit();
            dialog.Id = CreateNewGoalId();
            // Cancelling either dialog returns before AddGoal, so the goal list stays unchanged.
            if (!dialog.ShowDialog())
                return;
            var goal = dialog.QueryGoalDescriptor();
            var options = new EditBranchOptions();
            options.Init(FRoot, goal.ComponentName, dialog.OldId);
            if (!options.ShowDialog())
                return;
            AddGoal(goal);
            // The Dependency names the unit and its old goal, which is the source of the copy.
            // goal.Id is the goal of the new branch.
            FController.AddBackgroundAction(new BranchUnitAction(FController, new Dependency { Name = goal.ComponentName, Goal = dialog.OldId }, goal.Id, options.ToBranch));
        }

        private void EditGoal(GoalDescriptor d)
        {
            var dialog = new EditGoal();
            // On OK the list is saved and the submenu rebuilt, so any changed name shows in the
            // menu.
            dialog.ShowGoal(d);
            if (dialog.ShowDialog()) {
                TaskList.Instance.SaveGoals();
                UpdateGoalsMenu();
            }
        }

        public MetaTextLine QueryChangesLog()
        {
            // The plugin supplies no changes log, splash image or settings descriptor, so these
            // return null or an empty string.
            return null;
        }

        public string QuerySplashImage()
        {
            return string.Empty;
        }

        public MetaTextLine QuerySettingsDescriptor()
        {
            return null;
        }
    }
}
