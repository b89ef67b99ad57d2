/*
 * Shows and changes the workflow status of one goal inside a custom property editor. Edit finds
 * the goal in the TaskList singleton by the Id child of the data node and then refreshes the
 * controls. Each of the three buttons changes that shared GoalDescriptor in place, raises Changed
 * and refreshes the controls again. The main button moves a goal one stage forward and stamps the
 * stage just finished with the current time. The pause and cancel buttons set those statuses
 * directly.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Zalnovel.Dialogs;

namespace Zalnovel.Ide.Plugins.TaskManagement
{
    /// <summary>
    /// Interaction logic for StatusEditor.xaml
    /// </summary>
    public partial class StatusEditor : UserControl, ICustomEditor
    {
        /// <summary>
        /// The same object that TaskList holds, so the changes made here are what
        /// TaskList.SaveGoals later writes.
        /// </summary>
        private GoalDescriptor FDescriptor;

        public StatusEditor()
        {
            InitializeComponent();
        }

        #region ICustomEditor

        /// <summary>
        /// Reported to the host as a constant, whatever the status shown.
        /// </summary>
        public int DesiredHeight {
            get { return 50; }
        }

        /// <summary>
        /// The node argument is not used. QueryGoal returns null when no goal has the Id taken from
        /// data, so the goal must already be in TaskList before Edit is called.
        /// </summary>
        public void Edit(Zalnovel.Model.MetaTextLine node, Zalnovel.Model.MetaTextLine data)
        {
            String t = data.QueryNode("Id").KeyValue;
            FDescriptor = TaskList.Instance.QueryGoal(t);
            UpdateStatusEditingControls();
        }

        System.Windows.Thickness ICustomEditor.Margin {
            get => this.Margin;
            set => this.Margin = value;
        }
        object ICustomEditor.Tag {
            get => this.Tag;
            set => this.Tag = value;
        }

        /// <summary>
        /// Backing delegate for Changed; the click handlers call it directly after each status
        /// change.
        /// </summary>
        private Action bt;

        public event Action Changed
        {
            // Reads the current delegate, builds the combined one, and swaps it in only if no
            // other thread changed bt in between; otherwise it retries with the newer value.
            // Remove uses the same loop with subtraction.
            add { Action bt2; Action bt1 = bt; do { bt2 = bt1; bt1 = System.Threading.Interlocked.CompareExchange<Action>(ref bt, bt2 + value, bt1); } while (bt1 != bt2); }
            remove { Action bt2; Action bt1 = bt; do { bt2 = bt1; bt1 = System.Threading.Interlocked.CompareExchange<Action>(ref bt, bt2 - value, bt1); } while (bt1 != bt2); }
        }

        #endregion

        /// <summary>
        /// Initial has no case, so a goal in that status leaves the label and buttons as they were.
        /// Completed and Cancelled hide all three buttons, and Paused hides only the pause button.
        /// </summary>
        private void UpdateStatusEditingControls()
        {
            switch (this.FDescriptor.Status)
            {
                case GoalStatus.Acceptance:
                    lStatus.Text = "Приемка";
                    btnChangeStatus.Content = "Завершить";
                    btnChangeStatus.Visibility = System.Windows.Visibility.Visible;
                    toPause.Visibility = System.Windows.Visibility.Visible;
                    toCancel.Visibility = System.Windows.Visibility.Visible;
                    break;
                case GoalStatus.Cancelled:
                    lStatus.Text = "Отменена";
                    btnChangeStatus.Visibility = System.Windows.Visibility.Collapsed;
                    toPause.Visibility = System.Windows.Visibility.Collapsed;
                    toCancel.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case GoalStatus.Completed:
                    lStatus.Text = "Завершена";
                    btnChangeStatus.Visibility = System.Windows.Visibility.Collapsed;
                    toPause.Visibility = System.Windows.Visibility.Collapsed;
                    toCancel.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case GoalStatus.Define:
                    lStatus.Text = "Постановка";
                    btnChangeStatus.Content = "Перейти к планированию";
                    btnChangeStatus.Visibility = System.Windows.Visibility.Visible;
                    toPause.Visibility = System.Windows.Visibility.Visible;
                    toCancel.Visibility = System.Windows.Visibility.Visible;
                    break;
                case GoalStatus.Design:
                    lStatus.Text = "Проектирование";
                    btnChangeStatus.Content = "Перейти к разработке";
                    btnChangeStatus.Visibility = System.Windows.Visibility.Visible;
                    toPause.Visibility = System.Windows.Visibility.Visible;
                    toCancel.Visibility = System.Windows.Visibility.Visible;
                    break;
                case GoalStatus.Development:
                    lStatus.Text = "Разработка";
                    btnChangeStatus.Content = "Передать на ревью";
                    btnChangeStatus.Visibility = System.Windows.Visibility.Visible;
                    toPause.Visibility = System.Windows.Visibility.Visible;
                    toCancel.Visibility = System.Windows.Visibility.Visible;
                    break;
                case GoalStatus.Paused:
                    lStatus.Text = "На паузе";
                    btnChangeStatus.Content = "Возобновить";
                    btnChangeStatus.Visibility = System.Windows.Visibility.Visible;
                    toPause.Visibility = System.Windows.Visibility.Collapsed;
                    toCancel.Visibility = System.Windows.Visibility.Visible;
                    break;
                case GoalStatus.Planned:
                    lStatus.Text = "Запланирована";
                    btnChangeStatus.Content = "Начать работы";
                    btnChangeStatus.Visibility = System.Windows.Visibility.Visible;
                    toPause.Visibility = System.Windows.Visibility.Visible;
                    toCancel.Visibility = System.Windows.Visibility.Visible;
                    break;
                case GoalStatus.Planning:
                    lStatus.Text = "Планирование";
                    btnChangeStatus.Content = "Перейти к проектированию";
                    btnChangeStatus.Visibility = System.Windows.Visibility.Visible;
                    toPause.Visibility = System.Windows.Visibility.Visible;
                    toCancel.Visibility = System.Windows.Visibility.Visible;
                    break;
                case GoalStatus.Review:
                    lStatus.Text = "На ревью";
                    btnChangeStatus.Content = "Перейти к приемке";
                    btnChangeStatus.Visibility = System.Windows.Visibility.Visible;
                    toPause.Visibility = System.Windows.Visibility.Visible;
                    toCancel.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Each working stage stamps its own date field and moves to the next stage. For example, a
        /// click in Development stores the current time in Development and sets Status to Review.
        /// Completed and Cancelled do nothing here, and their button is hidden anyway.
        /// </summary>
        private void BtnChangeStatus_OnClick(object sender, RoutedEventArgs e)
        {
            switch (this.FDescriptor.Status)
            {
                case GoalStatus.Acceptance:
                    this.FDescriptor.Status = GoalStatus.Completed;
                    this.FDescriptor.Acceptance = DateTime.Now.ToString(CultureInfo.CurrentCulture);
                    break;
                case GoalStatus.Cancelled:
                    break;
                case GoalStatus.Completed:
                    break;
                // Leaving Define stamps Statement rather than Definition.
                case GoalStatus.Define:
                    this.FDescriptor.Statement = DateTime.Now.ToString(CultureInfo.CurrentCulture);
                    this.FDescriptor.Status = GoalStatus.Planning;
                    break;
                case GoalStatus.Design:
                    this.FDescriptor.Design = DateTime.Now.ToString(CultureInfo.CurrentCulture);
                    this.FDescriptor.Status = GoalStatus.Development;
                    break;
                case GoalStatus.Development:
                    this.FDescriptor.Development = DateTime.Now.ToString(CultureInfo.CurrentCulture);
                    this.FDescriptor.Status = GoalStatus.Review;
                    break;
                // Resuming always goes to Planned, whatever stage the goal was paused in, so a
                // second click is needed to reach a working stage again.
                case GoalStatus.Paused:
                    this.FDescriptor.Status = GoalStatus.Planned;
                    break;
                // Work resumes at the first stage without a date, as it does when the goal is loaded.
                case GoalStatus.Planned:
                    this.FDescriptor.Status = this.FDescriptor.ParseStatus("Active");
                    break;
                case GoalStatus.Planning:
                    this.FDescriptor.Planning = DateTime.Now.ToString(CultureInfo.CurrentCulture);
                    this.FDescriptor.Status = GoalStatus.Design;
                    break;
                case GoalStatus.Review:
                    this.FDescriptor.Review = DateTime.Now.ToString(CultureInfo.CurrentCulture);
                    this.FDescriptor.Status = GoalStatus.Acceptance;
                    break;
            }

            // Listeners are told after the descriptor changes and before the controls are redrawn;
            // nothing in this class saves the change to disk.
            if (bt != null) bt();

            UpdateStatusEditingControls();
        }

        /// <summary>
        /// No stage field is touched, so the dates already stamped survive the pause.
        /// </summary>
        private void ToPause_OnClick(object sender, RoutedEventArgs e)
        {
            this.FDescriptor.Status = GoalStatus.Paused;
            if (bt != null) bt();

            UpdateStatusEditingControls();
        }

        /// <summary>
        /// Once cancelled, the goal has no way forward from this editor: all buttons are hidden,
        /// and the main handler ignores Cancelled.
        /// </summary>
        private void ToCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.FDescriptor.Status = GoalStatus.Cancelled;
            if (bt != null) bt();

            UpdateStatusEditingControls();
        }
    }
}
