/*
 * Serves as the console window and as the context object for a state machine whose states are plan
 * steps. Steps form a tree under a hidden root step. DrawPlan lays that tree out as rows in the
 * plan grid. The machine's activation hooks put each step's presenter into MainContent. Most
 * public members marshal themselves onto the UI thread by calling Dispatcher.Invoke on themselves
 * and blocking until it finishes. A background thread reads text lines from a named pipe and turns
 * them into console log and timer calls; a clock ticker and a format converter support the XAML
 * bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Zalnovel.StateMachine;

namespace Zalnovel.Console
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IConsoleContext, IMachineContext<IConsoleContext, DialogEventArgs>
    {
        /// <summary>
        /// Holds the next free row index in the plan grid. DrawPlan resets it to zero and AddToPlan
        /// advances it by one for each step it draws.
        /// </summary>
        private int FRows;
        private int FDistance;
        /// <summary>
        /// The hidden root of the step tree. AddStep attaches steps here when no parent is given,
        /// and DrawPlan draws only its descendants, never the root itself.
        /// </summary>
        private readonly PlanStep FMain = new PlanStep();
        private bool FFullScreen;
        /// <summary>
        /// Volatile because the caller thread writes it and the listener thread reads it in its
        /// loop condition.
        /// </summary>
        private volatile bool FStarted;
        bool FStatusBarVisible = true;
        /// <summary>
        /// One shared two-row grid that every MakeDualRegion call reuses, so a new dual region
        /// replaces the children of the previous one. It is built by a static method because a
        /// field initializer cannot call instance members.
        /// </summary>
        private readonly GridPresenter FDualGrid = MakeDualGrid();

        public MainWindow()
        {
            InitializeComponent();
            Console = new ConsolePlugin();
            Selector = new SelectorPlugin();
            Wait = new WaitPlugin();
            Progress = new ProgressPlugin();
            // The progress plugin gets the same ConsolePlugin instance that the window shows.
            Progress.Console = Console;
            Message = new MessagePlugin();
            ConsoleMachine = new StateMachine<IConsoleContext, DialogEventArgs>();
            ShowStatusBar = false;
            DialogTitle = "АВТОМАТИЧЕСКИЙ ТЕРМИНАЛ ОПЛАТЫ";
            TitleAction = "РЕЖИМ АДМИНИСТРАТОРА";
            // This subscription makes the event non-null, which the listener loop requires; with
            // no handler the listener thread would end at once.
            ProtocolMessageRecived += MainWindow_ProtocolMessageRecived;
            lCopyright.Text = "Copyright © Сидоров П.П., 1999-2017";
        }

        /// <summary>
        /// Runs on the listener thread, once per trimmed line. A line is either a bare command or
        /// "command:payload", and the payload is everything after the first colon, so "message:a:b"
        /// logs "a:b". It returns false only for an empty line or "term", which ends reading for
        /// the current client. Unknown commands are ignored and the connection stays open.
        /// </summary>
        bool MainWindow_ProtocolMessageRecived(string arg)
        {
            if (string.IsNullOrEmpty(arg)) return false;

            var divider = arg.IndexOf(':');
            // A colon at index 0, or no colon at all, makes the whole line the command.
            string command = divider > 0 ? arg.Substring(0, divider) : arg;

            switch (command)
            {
                case "term":
                    return false;
                case "message":
                    // When a payload command arrives without a colon, divider is -1 and
                    // Substring(0) yields the whole line, so a bare "message" logs the word
                    // "message".
                    var msg = arg.Substring(divider + 1);
                    Console.LogMessage(msg);
                    break;
                case "error":
                    var error = arg.Substring(divider + 1);
                    Console.LogError(error);
                    break;
                case "debug":
                    var debug = arg.Substring(divider + 1);
                    Console.LogDebug(debug);
                    break;
                case "time":
                    var time = arg.Substring(divider + 1);
                    Console.WriteTime(time);
                    break;
                case "pushtimer":
                    Console.PushTimer();
                    break;
                case "remtimer":
                    var timer = arg.Substring(divider + 1);
                    Console.RemoveTimer(timer);
                    break;
            }

            return true;
        }

        public IStateMachine<IConsoleContext, DialogEventArgs> ConsoleMachine
        {
            get; private set;
        }

        /// <summary>
        /// Creates a named step with no content page. The step starts with its parent's presenter
        /// and is registered with the state machine so it can be activated. Callers on other
        /// threads block until the UI thread has built the step, then receive it through the cast.
        /// </summary>
        public SOLVEVANPlanStep AddStep(SOLVEVANPlanStep parent, string name)
        {
            if (Dispatcher.CheckAccess())
            {
                var res = new PlanStep
                {
                    ContentPage = null,
                    Name = name
                };
                if (parent == null)
                    parent = FMain;
                // The new step shows the same presenter as its parent until the caller assigns
                // another.
                res.Presenter = parent.Presenter;
                parent.AddSubStep(res);
                // The step is registered only after it has been linked into the tree.
                ConsoleMachine.AddState(res);
                return res;
            }
            else
                return Dispatcher.Invoke(new Func<SOLVEVANPlanStep, string, SOLVEVANPlanStep>(AddStep),
                    parent, name) as SOLVEVANPlanStep;
        }

        public SOLVEVANPlanStep ActiveStep
        {
            get; private set;
        }

        /// <summary>
        /// Sets ActiveStep and activates the step with empty event arguments. If activation throws,
        /// the step name and the exception are shown in a message box, and the exception is
        /// rethrown.
        /// </summary>
        public void ActivateStep(SOLVEVANPlanStep step)
        {
            if (Dispatcher.CheckAccess())
            {
                try
                {
                    ActiveStep = step;
                    step.ActivateState(this, DialogEventArgs.Empty);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Шаг " + step.Name + ": " + e);
                    throw;
                }
            }
            else
                Dispatcher.Invoke(new Action<SOLVEVANPlanStep>(ActivateStep), step);
        }

        /// <summary>
        /// Same as the other overload, but passes the caller's event arguments to the step's
        /// activation.
        /// </summary>
        public void ActivateStep(SOLVEVANPlanStep step, DialogEventArgs args)
        {
            if (Dispatcher.CheckAccess())
            {
                try
                {
                    ActiveStep = step;
                    step.ActivateState(this, args);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Шаг " + step.Name + ": " + e);
                    throw;
                }
            }
            else
                Dispatcher.Invoke(new Action<SOLVEVANPlanStep, DialogEventArgs>(ActivateStep), step, args);
        }

        /// <summary>
        /// Rebuilds the plan display: clears the row counter and the children, then redraws the
        /// whole tree starting at an indent of 10.
        /// </summary>
        public void DrawPlan()
        {
            if (Dispatcher.CheckAccess())
            {
                FRows = 0;
                stPlanItems.Children.Clear();
                AddToPlan(10, FMain.SubSteps);
            }
            else
                Dispatcher.Invoke(new Action(DrawPlan));
        }

        /// <summary>
        /// The selector is built on the dispatcher thread because a WPF control belongs to the
        /// thread that creates it.
        /// </summary>
        public SelectorPlugin CreateSelectorPlugin(string title)
        {
            if (Dispatcher.CheckAccess())
            {
                return new SelectorPlugin { Title = title };
            }
            else
                return Dispatcher.Invoke(new Func<string, SelectorPlugin>(CreateSelectorPlugin),
                    title) as SelectorPlugin;
        }

        /// <summary>
        /// Walks the tree depth first. Each drawn step takes a 25-unit row, with its name label in
        /// column 0 and its status image in column 1. The indent grows by 20 per level: 10, then
        /// 30, then 50. A skipped step also hides its whole subtree, because the recursion comes
        /// after the continue.
        /// </summary>
        private void AddToPlan(int level, IEnumerable<SOLVEVANPlanStep> subSteps)
        {
            int nextlevel = level + 20;
            foreach (var step in subSteps)
            {
                // A variative step stays hidden until its status leaves Planned.
                if (step.IsVariative && step.Status == PlanStepStatus.Planned)
                    continue;
                if (step.Name == "")
                    continue;
                stPlanItems.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                stPlanItems.Children.Add(step.NameLabel);
                Grid.SetColumn(step.NameLabel, 0);
                Grid.SetRow(step.NameLabel, FRows);
                // Top-level and nested rows differ only in the right margin of the name label, 4
                // versus 0.
                if (level == 10)
                {
                    step.NameLabel.Margin = new Thickness(level, 4, 4, 0);
                    step.StatusImage.Margin = new Thickness(4, 4, 4, 0);
                }
                else
                {
                    step.NameLabel.Margin = new Thickness(level, 4, 0, 0);
                    step.StatusImage.Margin = new Thickness(4, 4, 4, 0);
                }
                stPlanItems.Children.Add(step.StatusImage);
                Grid.SetColumn(step.StatusImage, 1);
                Grid.SetRow(step.StatusImage, FRows);
                FRows++;

                AddToPlan(nextlevel, step.SubSteps);
            }
        }

        /// <summary>
        /// Despite the name, this runs synchronously: a caller on another thread blocks until Close
        /// has finished.
        /// </summary>
        public void CloseAsync()
        {
            if (Dispatcher.CheckAccess())
                Close();
            else
                Dispatcher.Invoke(new Action(CloseAsync));
        }

        public void HideAsync()
        {
            if (Dispatcher.CheckAccess())
                Hide();
            else
                Dispatcher.Invoke(new Action(HideAsync));
        }

        /// <summary>
        /// Hides the window, then reopens it as a modal dialog, and blocks the caller until it
        /// closes. The Hide comes first because WPF does not allow ShowDialog on a window that is
        /// already visible.
        /// </summary>
        public void WaitForCloseAsync()
        {
            if (Dispatcher.CheckAccess())
            {
                Hide();
                ShowDialog();
            }
            else
                Dispatcher.Invoke(new Action(WaitForCloseAsync));
        }

        /// <summary>
        /// These explicit interface members forward straight to Window methods without checking the
        /// dispatcher, so they must be called on the UI thread.
        /// </summary>
        void IConsoleContext.Show()
        {
            Show();
        }

        void IConsoleContext.Hide()
        {
            Hide();
        }

        void IConsoleContext.Close()
        {
            Close();
        }

        bool? IConsoleContext.ShowDialog()
        {
            return ShowDialog();
        }

        /// <summary>
        /// Sets both the header text and the window caption. There is no dispatcher check.
        /// </summary>
        public string DialogTitle
        {
            get { return lMainTitle.Text; }
            set
            {
                lMainTitle.Text = value;
                Title = value;
            }
        }

        public string TitleAction
        {
            get { return lSubTitle.Text; }
            set { UpdateTitleAction(value); }
        }

        private void UpdateTitleAction(string value)
        {
            if (Dispatcher.CheckAccess())
                lSubTitle.Text = value;
            else
                Dispatcher.Invoke(new Action<string>(UpdateTitleAction), value);
        }

        /// <summary>
        /// The width, in device-independent units, of the first column of mainGrid; for example,
        /// 300 makes column 0 exactly 300 wide. The getter returns the cached field, not the live
        /// column width.
        /// </summary>
        public int Distance
        {
            get { return FDistance; }
            set { SetDistance(value); }
        }

        private void SetDistance(int v)
        {
            if (Dispatcher.CheckAccess())
            {
                FDistance = v;
                mainGrid.ColumnDefinitions[0].Width = new GridLength(FDistance);
            }
            else
                Dispatcher.Invoke(new Action<int>(SetDistance), v);
        }

        /// <summary>
        /// Has no dispatcher check, so it is used from the UI thread only. Collapsing keeps a
        /// 10-unit strip instead of removing the row.
        /// </summary>
        public bool ShowStatusBar
        {
            get { return FStatusBarVisible; }
            set
            {
                FStatusBarVisible = value;
                if (FStatusBarVisible)
                {
                    rStatus.Height = new GridLength(30.0);
                    lCopyright.Visibility = Visibility.Visible;
                    lDateTime.Visibility = Visibility.Visible;
                }
                else
                {
                    rStatus.Height = new GridLength(10.0);
                    lCopyright.Visibility = Visibility.Hidden;
                    lDateTime.Visibility = Visibility.Hidden;
                }
            }
        }

        public bool FullScreen
        {
            get { return FFullScreen; }
            set { SetFullScreen(value); }
        }

        /// <summary>
        /// On true, maximizes the window and removes its border; on false, restores a normal window
        /// with a single border.
        /// </summary>
        private void SetFullScreen(bool v)
        {
            if (Dispatcher.CheckAccess())
            {
                FFullScreen = v;
                if (FFullScreen)
                {
                    WindowState = WindowState.Maximized;
                    WindowStyle = WindowStyle.None;
                }
                else
                {
                    WindowState = WindowState.Normal;
                    WindowStyle = WindowStyle.SingleBorderWindow;
                }
            }
            else
                Dispatcher.Invoke(new Action<bool>(SetFullScreen), v);
        }

        /// <summary>
        /// Builds a new message plugin on each call and sets the captions and images for the
        /// requested button set. It then makes that plugin the sole main content. An unknown button
        /// value throws before the content changes.
        /// </summary>
        public ConsoleDialogResult ShowMessage(LogMessageKind kind, string details, ConsoleDialogButtons buttons)
        {
            if (!Dispatcher.CheckAccess())
                return (ConsoleDialogResult)Dispatcher.Invoke(
                    new Func<LogMessageKind, string, ConsoleDialogButtons, ConsoleDialogResult>(ShowMessage),
                    kind, details, buttons);

            // It returns Ok at once and does not wait for a button press.
            var dlg = new MessagePlugin();
            dlg.Kind = kind;
            dlg.Details = details;
            switch (buttons)
            {
                case ConsoleDialogButtons.None:
                    dlg.ShowButton1 = false;
                    dlg.ShowButton2 = false;
                    break;
                case ConsoleDialogButtons.Ok:
                    dlg.ShowButton1 = false;
                    dlg.ShowButton2 = true;
                    dlg.Button2Caption = "Ok";
                    dlg.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/tick.png"));
                    break;
                case ConsoleDialogButtons.Cancel:
                    dlg.ShowButton1 = false;
                    dlg.ShowButton2 = true;
                    dlg.Button2Caption = "Отменить";
                    dlg.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/cross.png"));
                    break;
                case ConsoleDialogButtons.OkCancel:
                    dlg.ShowButton1 = true;
                    dlg.ShowButton2 = true;
                    dlg.Button1Caption = "Ok";
                    dlg.Button2Caption = "Отменить";
                    dlg.Button1Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/tick.png"));
                    dlg.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/cross.png"));
                    break;
                case ConsoleDialogButtons.Exit:
                    dlg.ShowButton1 = false;
                    dlg.ShowButton2 = true;
                    dlg.Button2Caption = "Выход";
                    dlg.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/exit.png"));
                    break;
                case ConsoleDialogButtons.ExitNext:
                    dlg.ShowButton1 = true;
                    dlg.ShowButton2 = true;
                    dlg.Button1Caption = "Продолжить";
                    dlg.Button2Caption = "Выход";
                    dlg.Button1Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/tick.png"));
                    dlg.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/exit.png"));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("buttons");
            }

            MainContent.Child = dlg;
            return ConsoleDialogResult.Ok;
        }

        /// <summary>
        /// Reuses the shared Message plugin and also sets each button's result kind, so every
        /// button maps to a ConsoleDialogResult. With showConsole, the message sits above the
        /// console in the shared dual grid, in a top row 200 units high.
        /// </summary>
        public void ShowMessage(LogMessageKind kind, string details, ConsoleDialogButtons buttons, bool showConsole)
        {
            if (Dispatcher.CheckAccess())
            {
                Message.Kind = kind;
                Message.Details = details;
                switch (buttons)
                {
                    case ConsoleDialogButtons.None:
                        Message.ShowButton1 = false;
                        Message.ShowButton2 = false;
                        break;
                    case ConsoleDialogButtons.Ok:
                        Message.ShowButton1 = false;
                        Message.ShowButton2 = true;
                        Message.Button2Kind = ConsoleDialogResult.Ok;
                        Message.Button2Caption = "Ok";
                        Message.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/tick.png"));
                        break;
                    case ConsoleDialogButtons.Cancel:
                        Message.ShowButton1 = false;
                        Message.ShowButton2 = true;
                        Message.Button2Caption = "Отменить";
                        Message.Button2Kind = ConsoleDialogResult.Cancel;
                        Message.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/cross.png"));
                        break;
                    case ConsoleDialogButtons.OkCancel:
                        Message.ShowButton1 = true;
                        Message.ShowButton2 = true;
                        Message.Button1Caption = "Ok";
                        Message.Button2Caption = "Отменить";
                        Message.Button1Kind = ConsoleDialogResult.Ok;
                        Message.Button2Kind = ConsoleDialogResult.Cancel;
                        Message.Button1Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/tick.png"));
                        Message.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/cross.png"));
                        break;
                    case ConsoleDialogButtons.Exit:
                        Message.ShowButton1 = false;
                        Message.ShowButton2 = true;
                        Message.Button2Kind = ConsoleDialogResult.Exit;
                        Message.Button2Caption = "Выход";
                        Message.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/exit.png"));
                        break;
                    case ConsoleDialogButtons.ExitNext:
                        Message.ShowButton1 = true;
                        Message.ShowButton2 = true;
                        Message.Button1Caption = "Продолжить";
                        Message.Button2Caption = "Выход";
                        Message.Button1Kind = ConsoleDialogResult.Ok;
                        Message.Button2Kind = ConsoleDialogResult.Exit;
                        Message.Button1Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/tick.png"));
                        Message.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/exit.png"));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("buttons");
                }

                if (showConsole)
                {
                    // Clearing the child first detaches the current content, so Message, Console
                    // or the dual grid can be reparented without still belonging to the border.
                    MainContent.Child = null;
                    MainContent.Child = MakeDualRegion(Message, Console, 200) as UIElement;
                }
                else
                    MainContent.Child = Message; 
            }
            else
                Dispatcher.Invoke(new Action<LogMessageKind, string, ConsoleDialogButtons, bool>(ShowMessage), kind, details, buttons, showConsole);
        }

        public ConsolePlugin Console { get; set; }

        public SelectorPlugin Selector
        { get; set; }

        public WaitPlugin Wait
        { get; set; }

        public ProgressPlugin Progress
        { get; set; }

        public MessagePlugin Message
        { get; set; }

        /// <summary>
        /// Creates two star-sized rows; MakeDualRegion later gives the first one a fixed height.
        /// </summary>
        public static GridPresenter MakeDualGrid()
        {
            return new GridPresenter
            {
                RowDefinitions = { new RowDefinition(), new RowDefinition() }
            };
        }

        /// <summary>
        /// Puts top in a fixed row of height h and bottom in the row below it, which takes the
        /// remaining space. The children are replaced on every call, and the same shared grid
        /// instance is returned each time.
        /// </summary>
        public IStatePresenter<IConsoleContext, DialogEventArgs> MakeDualRegion(UIElement top, UIElement bottom, int h)
        {
            if (Dispatcher.CheckAccess())
            {
                FDualGrid.RowDefinitions[0].Height = new GridLength(h);
                FDualGrid.Children.Clear();
                FDualGrid.Children.Add(top);
                Grid.SetRow(top, 0);
                FDualGrid.Children.Add(bottom);
                Grid.SetRow(bottom, 1);
                return FDualGrid;
            }
            else
                return Dispatcher.Invoke(new Func<UIElement, UIElement, int, IStatePresenter<IConsoleContext, DialogEventArgs>>(MakeDualRegion),
                    top, bottom, h) as IStatePresenter<IConsoleContext, DialogEventArgs>;
        }

        /// <summary>
        /// content needs a public parameterless constructor for Activator.CreateInstance. If the
        /// instance is not a UIElement, PageContent is null. Pages implementing
        /// SOLVEVANDialogPageContent get a back-reference to the dialog.
        /// </summary>
        public IStatePresenter<IConsoleContext, DialogEventArgs> MakeDialogPage(Type content)
        {
            if (Dispatcher.CheckAccess())
            {
                var page = Activator.CreateInstance(content);
                var res = new PageDialogPlugin { PageContent = page as UIElement };
                // Cancel is added before Ok, each with its own flag value.
                res.AddButton(ConsoleDialogResult.Cancel, true);
                res.AddButton(ConsoleDialogResult.Ok, false);
                var contentTest = page as SOLVEVANDialogPageContent;
                if (contentTest != null)
                    contentTest.ParentPage = res;
                return res;
            }
            else
                return Dispatcher.Invoke(new Func<Type, IStatePresenter<IConsoleContext, DialogEventArgs>>(MakeDialogPage),
                    content) as IStatePresenter<IConsoleContext, DialogEventArgs>;
        }

        /// <summary>
        /// Creates the instance on the UI thread and returns null when the type is not a UIElement.
        /// </summary>
        public UIElement MakeContentPlugin(Type content)
        {
            if (Dispatcher.CheckAccess())
            {
                var page = Activator.CreateInstance(content);
                return page as UIElement;
            }
            else
                return Dispatcher.Invoke(new Func<Type, UIElement>(MakeContentPlugin),
                    content) as UIElement;
        }

        /// <summary>
        /// When the window closes while the active step's presenter is a selector, this cancels
        /// that selector's pending selection.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (ActiveStep != null)
                if (ActiveStep.Presenter as SelectorPlugin != null)
                    (ActiveStep.Presenter as SelectorPlugin).CancelSelection();
        }

        public void DebugMessage(string msg, params object[] parameters)
        {
            
        }

        /// <summary>
        /// Runs the delegate on the UI thread and returns its result. The call is direct when
        /// already on that thread and a blocking dispatcher call otherwise.
        /// </summary>
        public T Enter2Log<T>(Func<T> d)
        {
            if (IsInvokeRequiered)
                return (T)Dispatcher.Invoke(d);
            else
                return d();
        }

        public void Enter2Log(Action d)
        {
            if (IsInvokeRequiered)
                Dispatcher.Invoke(d);
            else
                d();
        }

        public void ErrorMessage(string msg, params object[] parameters)
        {
            
        }

        /// <summary>
        /// Swaps the main content to the state's presenter. A state with no presenter leaves the
        /// previous content on screen.
        /// </summary>
        public void BeforeActivatePresenter(IState<IConsoleContext, DialogEventArgs> step, IConsoleContext c, DialogEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                if (step.Presenter != null)
                {
                    MainContent.Child = null;
                    MainContent.Child = step.Presenter as UIElement;
                }
            }
            else
                Dispatcher.Invoke(
                    new Action<IState<IConsoleContext, DialogEventArgs>, IConsoleContext, DialogEventArgs>(
                        BeforeActivatePresenter), step, c, e);
        }

        public void AfterActivatePresenter(IState<IConsoleContext, DialogEventArgs> state, IConsoleContext c, DialogEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs on whatever thread the machine calls from, because it touches no UI elements.
        /// </summary>
        public void BeforeActivateState(IState<IConsoleContext, DialogEventArgs> state, IConsoleContext c, DialogEventArgs e)
        {
            // ActiveStep becomes null when the state is not an SOLVEVANPlanStep.
            ActiveStep = (state as SOLVEVANPlanStep);
        }

        /// <summary>
        /// Redraws the plan only after a variative or selector step. AddToPlan hides variative
        /// steps while they are Planned, so their activation can change which rows are drawn.
        /// </summary>
        public void AfterActivateState(IState<IConsoleContext, DialogEventArgs> step, IConsoleContext c, DialogEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                var nstep = step as SOLVEVANPlanStep;
                if (nstep.IsVariative || nstep.Presenter is SelectorPlugin)
                c.DrawPlan();
            }
            else
                Dispatcher.Invoke(
                    new Action<IState<IConsoleContext, DialogEventArgs>, IConsoleContext, DialogEventArgs>(
                        AfterActivateState), step, c, e);
        }

        /// <summary>
        /// Always goes through the dispatcher synchronously, even when already on the UI thread.
        /// </summary>
        public void Invoke(EventHandler<RaiseTransitionEventArgs<IConsoleContext, DialogEventArgs>> d, object sender, RaiseTransitionEventArgs<IConsoleContext, DialogEventArgs> e)
        {
            Dispatcher.Invoke(d, sender, e);
        }

        /// <summary>
        /// True when the caller is not on the window's dispatcher thread.
        /// </summary>
        public bool IsInvokeRequiered
        {
            get { return !Dispatcher.CheckAccess(); }
        }

        /// <summary>
        /// Private event with the single handler added in the constructor. Its boolean result
        /// decides whether the listener keeps reading lines from the current client.
        /// </summary>
        private event Func<string, bool> ProtocolMessageRecived; 

        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive after the
        /// window's application ends.
        /// </summary>
        public void StartConsoleProtocolServer()
        {
            FStarted = true;
            var t = new Thread(ConsoleProtocolListener);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Only clears the flag. The listener notices it the next time it loops back after a client
        /// session ends.
        /// </summary>
        public void StopConsoleProtocolServer()
        {
            FStarted = false;
        }

        /// <summary>
        /// Creates one inbound, byte-mode pipe server instance per client and blocks until a client
        /// connects. It reads lines until the stream ends or the handler returns false, then
        /// disconnects and loops to wait for the next client.
        /// </summary>
        private void ConsoleProtocolListener()
        {
            while (FStarted && ProtocolMessageRecived != null)
                using (var pipe = new NamedPipeServerStream("SparkConsole", PipeDirection.In,
                        1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    pipe.WaitForConnection();

                    using (var sr = new StreamReader(pipe))
                    {
                        // This initial value is overwritten by the first ReadLine before anything
                        // reads it.
                        string temps = "term";
                        do
                        {
                            temps = sr.ReadLine();
                        } while (temps != null && ProtocolMessageRecived(temps.Trim()));
                    }

                    if (pipe.IsConnected)
                        pipe.Disconnect();
                }
        }
    }

    /// <summary>
    /// Raises PropertyChanged for DateTime once a second, so bound text re-reads DateTime.Now. The
    /// DispatcherTimer ticks on the dispatcher of the thread that constructs the ticker.
    /// </summary>
    public class ClockTicker : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime DateTime
        {
            get { return DateTime.Now; }
        }

        public ClockTicker()
        {
            var dt = new DispatcherTimer();
            dt.Tick += TimerOnTick;
            dt.Interval = TimeSpan.FromSeconds(1);
            dt.Start();
        }

        private void TimerOnTick(object sender, EventArgs args) 
        { 
            if (PropertyChanged != null) 
                PropertyChanged(this,
                    new PropertyChangedEventArgs("DateTime"));
        }
    }

    /// <summary>
    /// A binding converter: when the converter parameter is a string, it is used as a composite
    /// format, so the parameter "{0:HH:mm}" with a DateTime gives hours and minutes. Any other
    /// parameter falls back to ToString.
    /// </summary>
    public class FormattedTextConverter : IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, CultureInfo culture)
        {
            if (param is string) return string.Format(param as string, value);
            return value.ToString();
        }

        /// <summary>
        /// Returns null, so the converter only supports one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type typeTarget, object param, CultureInfo culture)
        {
            return null;
        }

    }


}
