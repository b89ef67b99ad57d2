/*
 * Hosts a step-by-step console interface inside a WPF user control. Callers build a tree of plan
 * steps and register them with a state machine; the control draws that tree as rows of names with
 * status images, and it puts the active step's presenter into the central content area. Most
 * public members check Dispatcher.CheckAccess and, when called off the UI thread, call themselves
 * again synchronously through Dispatcher.Invoke, so worker threads can drive the UI and still get
 * return values. Layouts reuse two shared grids, one with two rows and one with three, and move
 * elements between them. A background thread can listen on a named pipe and turn each text line it
 * receives into a log, time or timer call on the console plugin.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Zalnovel.StateMachine;
using System.IO.Pipes;

namespace Zalnovel.Console
{
    public partial class EmbeddableConsole : UserControl, IConsoleContext
    {
        #region Plan Item

        /// <summary>
        /// Next free row index in the plan grid. DrawPlan resets it to 0, and AddToPlan increments
        /// it once per drawn step.
        /// </summary>
        private int FRows = 0;
        /// <summary>
        /// Root of the step tree. It is never drawn itself; only its descendants are. AddStep uses
        /// it as the parent when given null.
        /// </summary>
        private PlanStep FMain = new PlanStep();
        /// <summary>
        /// Last width applied to the first column of mainGrid, kept so the getter does not read the
        /// UI.
        /// </summary>
        private int FDistance = 0;
        private bool FFullScreen = false;
        private bool FStatusBarVisible = true;

        /// <summary>
        /// Each grid is created once and reused by every region builder, so each call returns the
        /// same instance with new children.
        /// </summary>
        private readonly GridPresenter FDualGrid;
        private readonly GridPresenter FTripleGrid;

        #endregion

        #region IConsoleContext Members

        /// <summary>
        /// Creates the plugins and the state machine and collapses the status bar. It also
        /// subscribes the pipe handler, which must be attached before StartConsoleProtocolServer
        /// because the listener loop exits at once while no handler is attached.
        /// </summary>
        public EmbeddableConsole()
        {
            InitializeComponent();

            Console = new ConsolePlugin();
            Selector = new SelectorPlugin();
            Wait = new WaitPlugin();
            Progress = new ProgressPlugin();
            // Progress gets the same ConsolePlugin instance that is exposed through the Console
            // property.
            Progress.Console = Console;
            Message = new MessagePlugin();

            ConsoleMachine = new StateMachine<IConsoleContext, DialogEventArgs>();
            ShowStatusBar = false;

            FDualGrid = MakeDualGrid();
            FTripleGrid = MakeTripleGrid();

            DialogTitle = "АВТОМАТИЧЕСКИЙ ТЕРМИНАЛ ОПЛАТЫ";
            TitleAction = "РЕЖИМ АДМИНИСТРАТОРА";
            
            ProtocolMessageRecived += new Func<string, bool>(MainWindow_ProtocolMessageRecived);

            lCopyright.Text = "Copyright © Петров А.А., 1999-2017";
        }

        /// <summary>
        /// Handles one trimmed line from the pipe. Returning false ends reading on the current
        /// connection; returning true keeps reading. It runs on the listener thread, not the UI
        /// thread.
        /// </summary>
        bool MainWindow_ProtocolMessageRecived(string arg)
        {
            // A blank line trims to an empty string and lands here, so it ends the connection just
            // as "term" does.
            if (String.IsNullOrEmpty(arg))
                return false;

            // The command is the text before the first colon, so "error:disk full" gives command
            // "error" and payload "disk full". With no colon, xp is -1 and the whole line is the
            // command. A later Substring(xp + 1) then returns the whole line as well.
            var xp = arg.IndexOf(':');
            var subArg = xp > 0 ? arg.Substring(0, xp) : arg;

            switch (subArg)
            {
                // The listener substitutes "term" when the stream ends, so end of stream and an
                // explicit term both stop the read loop.
                case "term":
                    return false;
                case "message":
                    {
                        var msg = arg.Substring(xp + 1);
                        Console.LogMessage(msg);
                        break;
                    }
                case "error":
                    {
                        var msg = arg.Substring(xp + 1);
                        Console.LogError(msg);
                        break;
                    }
                case "debug":
                    {
                        var msg = arg.Substring(xp + 1);
                        Console.LogDebug(msg);
                        break;
                    }
                case "time":
                    {
                        var wmsg = arg.Substring(xp + 1);
                        Console.WriteTime(wmsg);
                        break;
                    }
                // The payload, if any, is ignored for this command.
                case "pushtimer":
                    {
                        Console.PushTimer();
                        break;
                    }
                case "remtimer":
                    {
                        var form = arg.Substring(xp + 1);
                        Console.RemoveTimer(form);
                        break;
                    }
            }

            // Unknown commands fall through the switch and are skipped, but reading continues.
            return true;
        }

        public IStateMachine<IConsoleContext, DialogEventArgs> ConsoleMachine { get; private set; }

        /// <summary>
        /// Creates a named child step, attaches it under the parent (or the root when parent is
        /// null), and registers it with the state machine. The new step starts with no content page
        /// and shares the parent's presenter.
        /// </summary>
        public SOLVEVANPlanStep AddStep(SOLVEVANPlanStep parent, string name)
        {
            if (Dispatcher.CheckAccess())
            {
                var nSubState = new PlanStep();

                nSubState.ContentPage = null;
                nSubState.Name = name;

                if (parent == null)
                    parent = FMain;

                nSubState.Presenter = parent.Presenter;

                parent.AddSubStep(nSubState);
                ConsoleMachine.AddState(nSubState);
                return nSubState;
            }
            else
            {
                // Off the UI thread, this runs the same method on the UI thread and blocks until
                // it returns the created step.
                return Dispatcher.Invoke(new Func<SOLVEVANPlanStep, string, SOLVEVANPlanStep>(AddStep), parent, name) as SOLVEVANPlanStep;
            }
        }

        public SOLVEVANPlanStep ActiveStep { get; private set; }

        /// <summary>
        /// Records the step as active and then activates it in the state machine with empty event
        /// arguments. Any exception is shown in a message box with the step name and then rethrown
        /// to the caller.
        /// </summary>
        public void ActivateStep(SOLVEVANPlanStep step)
        {
            if (Dispatcher.CheckAccess())
            {
                try
                {
                    // Set before activation so that code running during activation sees this step
                    // as active.
                    ActiveStep = step;
                    step.ActivateState(this, DialogEventArgs.Empty);
                }
                catch (Exception x)
                {
                    MessageBox.Show("Шаг " + step.Name + ": " + x);
                    throw;
                }
            }
            else
            {
                Dispatcher.Invoke(new Action<SOLVEVANPlanStep>(ActivateStep), step);
            }
        }

        /// <summary>
        /// Same as the overload above, except that the caller's event arguments are passed on to
        /// the step.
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
                catch (Exception x)
                {
                    MessageBox.Show("Шаг " + step.Name + ": " + x);
                    throw;
                }
            }
            else
            {
                Dispatcher.Invoke(new Action<SOLVEVANPlanStep, DialogEventArgs>(ActivateStep), step, args);
            }
        }

        /// <summary>
        /// Rebuilds the visible plan from scratch: it resets the row counter, removes all drawn
        /// children and walks the tree from the root's substeps at indent 10.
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
            {
                Dispatcher.Invoke(new Action(DrawPlan));
            }
        }

        public SelectorPlugin CreateSelectorPlugin(string title)
        {
            if (Dispatcher.CheckAccess())
            {
                return new SelectorPlugin { Title = title };
            }
            else
            {
                return Dispatcher.Invoke(
                    new Func<string, SelectorPlugin>(CreateSelectorPlugin),
                    title) as SelectorPlugin;
            }
        }

        /// <summary>
        /// Draws steps depth-first into the two-column plan grid. The name goes in column 0 and the
        /// status image in column 1, one 25-pixel row per step. level is the left indent in pixels.
        /// </summary>
        private void AddToPlan(int level, IEnumerable<SOLVEVANPlanStep> subSteps)
        {
            // Each depth adds 20 pixels of indent: top level 10, children 30, grandchildren 50.
            var sublevel = level + 20;

            // A variative step stays hidden while its status is Planned. Non-variative steps are
            // always considered.
            foreach (var step in subSteps)
                if (!step.IsVariative || step.Status != PlanStepStatus.Planned)
                {
                    // A step with an empty name is not drawn, and neither are any of its substeps,
                    // because the recursion sits inside this check.
                    if (step.Name != "")
                    {
                        stPlanItems.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                        stPlanItems.Children.Add(step.NameLabel);
                        Grid.SetColumn(step.NameLabel, 0);
                        Grid.SetRow(step.NameLabel, FRows);

                        // Top-level names keep a 4-pixel right margin; deeper names get none.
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

                        // Children are drawn right after their parent, so rows follow the tree
                        // order.
                        AddToPlan(sublevel, step.SubSteps);
                    }
                }
        }

        /// <summary>
        /// Moves the call to Close onto the UI thread. Close in this class has an empty body.
        /// </summary>
        public void CloseAsync()
        {
            if (Dispatcher.CheckAccess())
            {
                Close();
            }
            else
            {
                Dispatcher.Invoke(new Action(CloseAsync));
            }
        }

        public void HideAsync()
        {
            if (Dispatcher.CheckAccess())
            {
                Hide();
            }
            else
            {
                Dispatcher.Invoke(new Action(HideAsync));
            }
        }

        /// <summary>
        /// On the UI thread this calls Hide and then ShowDialog. Both have empty bodies here, and
        /// the call returns at once.
        /// </summary>
        public void WaitForCloseAsync()
        {
            if (Dispatcher.CheckAccess())
            {
                Hide();
                ShowDialog();
            }
            else
            {
                Dispatcher.Invoke(new Action(WaitForCloseAsync));
            }
        }

        /// <summary>
        /// This setter writes the label directly, without dispatching, so it must be called on the
        /// UI thread. The constructor satisfies this.
        /// </summary>
        public string DialogTitle
        {
            get { return lMainTitle.Text; }
            set { lMainTitle.Text = value; }
        }

        public string TitleAction
        {
            get { return lSubTitle.Text; }
            set { UpdateTitleAction(value); }
        }

        private void UpdateTitleAction(string value)
        {
            if (Dispatcher.CheckAccess())
            {
                lSubTitle.Text = value;
            }
            else
            {
                Dispatcher.Invoke(new Action<string>(UpdateTitleAction), value);
            }
        }

        /// <summary>
        /// Setting the value resizes the first column of mainGrid to that many pixels, on the UI
        /// thread.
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
            {
                Dispatcher.Invoke(new Action<int>(SetDistance), v);
            }
        }

        public bool ShowStatusBar
        {
            get { return FStatusBarVisible; }
            set
            {
                FStatusBarVisible = value;

                if (FStatusBarVisible)
                {
                    rStatus.Height = new GridLength(30);
                    lCopyright.Visibility = Visibility.Visible;
                    lDateTime.Visibility = Visibility.Visible;
                }
                else
                {
                    rStatus.Height = new GridLength(10);
                    lCopyright.Visibility = Visibility.Hidden;
                    lDateTime.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Setting this only stores the flag on the UI thread; nothing else in this class reads it.
        /// </summary>
        public bool FullScreen
        {
            get { return FFullScreen; }
            set { SetFullScreen(value); }
        }

        private void SetFullScreen(bool v)
        {
            if (Dispatcher.CheckAccess())
            {
                FFullScreen = v;
            }
            else
            {
                Dispatcher.Invoke(new Action<bool>(SetFullScreen), v);
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Builds a fresh MessagePlugin, sets its buttons from the requested set and puts it in the
        /// content area. It returns Ok right after display and does not wait for a button press.
        /// </summary>
        public ConsoleDialogResult ShowMessage(LogMessageKind kind, string details, ConsoleDialogButtons buttons)
        {
            if (!Dispatcher.CheckAccess())
                return (ConsoleDialogResult)Dispatcher.Invoke(
                    new Func<LogMessageKind, string, ConsoleDialogButtons, ConsoleDialogResult>(ShowMessage),
                    kind, details, buttons);

            var msg = new MessagePlugin();
            msg.Kind = kind;
            msg.Details = details;

            // Single-button sets use button 2 only. Two-button sets put the affirmative choice on
            // button 1 and the cancel or exit choice on button 2.
            switch (buttons)
            {
                case ConsoleDialogButtons.None:
                    msg.ShowButton1 = false;
                    msg.ShowButton2 = false;
                    break;
                case ConsoleDialogButtons.Ok:
                    msg.ShowButton1 = false;
                    msg.ShowButton2 = true;

                    msg.Button2Caption = "Ok";
                    msg.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/tick.png"));
                    break;
                case ConsoleDialogButtons.Cancel:
                    msg.ShowButton1 = false;
                    msg.ShowButton2 = true;

                    msg.Button2Caption = "Отменить";
                    msg.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/cross.png"));
                    break;
                case ConsoleDialogButtons.OkCancel:
                    msg.ShowButton1 = true;
                    msg.ShowButton2 = true;

                    msg.Button1Caption = "Ok";
                    msg.Button2Caption = "Отменить";

                    msg.Button1Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/tick.png"));
                    msg.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/cross.png"));
                    break;
                case ConsoleDialogButtons.Exit:
                    msg.ShowButton1 = false;
                    msg.ShowButton2 = true;

                    msg.Button2Caption = "Выход";
                    msg.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/exit.png"));
                    break;
                case ConsoleDialogButtons.ExitNext:
                    msg.ShowButton1 = true;
                    msg.ShowButton2 = true;

                    msg.Button1Caption = "Продолжить";
                    msg.Button2Caption = "Выход";
                    msg.Button1Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/tick.png"));
                    msg.Button2Image = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/exit.png"));
                    break;
                // Any value not listed above throws before the content area is changed.
                default:
                    throw new ArgumentOutOfRangeException("buttons");
            }

            MainContent.Child = msg;

            return ConsoleDialogResult.Ok;
        }
        
        /// <summary>
        /// Reuses the shared Message plugin instead of creating one. It also sets each visible
        /// button's result kind, so the button reports Ok, Cancel or Exit. With showConsole, the
        /// message sits above the console.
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

                // The message is fixed at 200 pixels in the top row, and the console fills the
                // rest of the space below it.
                if (showConsole)
                {
                    // Clearing the content first detaches Message if it is the current child. WPF
                    // lets an element have only one parent, so adding it to the dual grid while it
                    // still belongs to MainContent would throw.
                    MainContent.Child = null;
                    MainContent.Child = MakeDualRegion(Message, Console, 200) as UIElement;
                }
                else
                {
                    MainContent.Child = Message;
                }
            }
            else
            {
                Dispatcher.Invoke(
                    new Action<LogMessageKind, string, ConsoleDialogButtons, bool>(ShowMessage), 
                    kind, details, buttons, showConsole);
            }
        }
        #endregion

        #region Message

        public ConsolePlugin Console { get; set; }

        public SelectorPlugin Selector { get; set; }

        public WaitPlugin Wait { get; set; }

        public ProgressPlugin Progress { get; set; }

        public MessagePlugin Message { get; set; }
        #endregion

        #region MakeRegion

        /// <summary>
        /// Creates a two-row grid whose rows have the default star height until a region builder
        /// sizes them.
        /// </summary>
        public static GridPresenter MakeDualGrid()
        {
            return new GridPresenter
                {
                    RowDefinitions =
                        {
                            new RowDefinition(),
                            new RowDefinition()
                        }
                };
        }

        public static GridPresenter MakeTripleGrid()
        {
            return new GridPresenter
            {
                RowDefinitions =
                    {
                        new RowDefinition(),
                        new RowDefinition(),
                        new RowDefinition()
                    }
            };
        }

        /// <summary>
        /// Places top in a row fixed at h pixels and bottom in a row that fills the rest, then
        /// returns the shared dual grid.
        /// </summary>
        public IStatePresenter<IConsoleContext, DialogEventArgs> MakeDualRegion(UIElement top, UIElement bottom, int h)
        {
            if (Dispatcher.CheckAccess())
            {
                // The elements may still be children of the triple grid from an earlier layout.
                // Removing them first avoids the single-parent error when they are added here.
                FTripleGrid.Children.Remove(bottom);
                FTripleGrid.Children.Remove(top);

                FDualGrid.RowDefinitions[0].Height = new GridLength(h);
                FDualGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);

                // Clearing removes any elements left from the previous layout before the new pair
                // is added.
                FDualGrid.Children.Clear();
                FDualGrid.Children.Add(top);
                Grid.SetRow(top, 0);
                FDualGrid.Children.Add(bottom);
                Grid.SetRow(bottom, 1);
                return FDualGrid;
            }
            else
            {
                return Dispatcher.Invoke(
                    new Func<UIElement, UIElement, int, IStatePresenter<IConsoleContext, DialogEventArgs>>(MakeDualRegion),
                    top, bottom, h) as IStatePresenter<IConsoleContext, DialogEventArgs>;
            }
        }

        /// <summary>
        /// Mirror of MakeDualRegion: the bottom element gets the fixed h-pixel row and the top
        /// element stretches.
        /// </summary>
        public IStatePresenter<IConsoleContext, DialogEventArgs> MakeDualRegionFixedBottom(UIElement top, UIElement bottom, int h)
        {
            if (Dispatcher.CheckAccess())
            {
                FTripleGrid.Children.Remove(bottom);
                FTripleGrid.Children.Remove(top);

                // Row 0 fills the remaining space and row 1 is fixed at h pixels.
                FDualGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                FDualGrid.RowDefinitions[1].Height = new GridLength(h);

                FDualGrid.Children.Clear();
                FDualGrid.Children.Add(top);
                Grid.SetRow(top, 0);
                FDualGrid.Children.Add(bottom);
                Grid.SetRow(bottom, 1);
                return FDualGrid;
            }
            else
            {
                return Dispatcher.Invoke(
                    new Func<UIElement, UIElement, int, IStatePresenter<IConsoleContext, DialogEventArgs>>(MakeDualRegionFixedBottom),
                    top, bottom, h) as IStatePresenter<IConsoleContext, DialogEventArgs>;
            }
        }

        /// <summary>
        /// Places three elements in the shared triple grid: top in a margintop-pixel row, middle in
        /// the centre row and bottom in a marginbottom-pixel row. The elements are first detached
        /// from the dual grid.
        /// </summary>
        public IStatePresenter<IConsoleContext, DialogEventArgs> MakeTripleRegionFixedBottom(UIElement top, UIElement middle, UIElement bottom, int margintop, int marginbottom)
        {
            if (Dispatcher.CheckAccess())
            {
                FDualGrid.Children.Remove(middle);
                FDualGrid.Children.Remove(bottom);
                FDualGrid.Children.Remove(top);

                // Row 1 is never resized, so it keeps its star height and takes all space left
                // after the two fixed rows.
                FTripleGrid.RowDefinitions[0].Height = new GridLength(margintop);
                FTripleGrid.RowDefinitions[2].Height = new GridLength(marginbottom);

                FTripleGrid.Children.Clear();
                FTripleGrid.Children.Add(top);
                Grid.SetRow(top, 0);
                FTripleGrid.Children.Add(middle);
                Grid.SetRow(middle, 1);
                FTripleGrid.Children.Add(bottom);
                Grid.SetRow(bottom, 2);
                return FTripleGrid;
            }
            else
            {
                return Dispatcher.Invoke(
                    new Func<UIElement, UIElement, UIElement, int, int, IStatePresenter<IConsoleContext, DialogEventArgs>>(MakeTripleRegionFixedBottom),
                    top, middle, bottom, margintop, marginbottom) as IStatePresenter<IConsoleContext, DialogEventArgs>;
            }
        }

        /// <summary>
        /// Instantiates the page type with its parameterless constructor and wraps it in a dialog
        /// page with Cancel and Ok buttons. Content that implements SOLVEVANDialogPageContent receives a
        /// back-reference to the page.
        /// </summary>
        public IStatePresenter<IConsoleContext, DialogEventArgs> MakeDialogPage(Type content)
        {
            if (Dispatcher.CheckAccess())
            {
                // Activator.CreateInstance throws if the type has no public parameterless
                // constructor. If the instance is not a UIElement, PageContent is set to null.
                var c = Activator.CreateInstance(content);
                var p = new PageDialogPlugin();
                p.PageContent = c as UIElement;
                p.AddButton(ConsoleDialogResult.Cancel, true);
                p.AddButton(ConsoleDialogResult.Ok, false);
                var i = c as SOLVEVANDialogPageContent;
                if (i != null)
                    i.ParentPage = p;
                return p;
            }
            else
            {
                return Dispatcher.Invoke(
                    new Func<Type, IStatePresenter<IConsoleContext, DialogEventArgs>>(MakeDialogPage),
                    content) as IStatePresenter<IConsoleContext, DialogEventArgs>;
            }
        }

        /// <summary>
        /// Creates an instance of the type on the UI thread and returns it as a UIElement, or null
        /// if it is not one.
        /// </summary>
        public UIElement MakeContentPlugin(Type content)
        {
            if (Dispatcher.CheckAccess())
            {
                var c = Activator.CreateInstance(content);
                return c as UIElement;
            }
            else
            {
                return Dispatcher.Invoke(
                    new Func<Type, UIElement>(MakeContentPlugin),
                    content) as UIElement;
            }
        }
        #endregion

        /// <summary>
        /// When the host closes and the active step shows a selector, its selection is cancelled.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (ActiveStep != null)
            {
                var slc = ActiveStep.Presenter as SelectorPlugin;
                if (slc != null)
                    slc.CancelSelection();
            }
        }

        public void DebugMessage(string msg, params object[] parameters)
        {
        }

        /// <summary>
        /// Runs the delegate on the UI thread and blocks until it finishes. The object returned by
        /// Dispatcher.Invoke is cast back to T.
        /// </summary>
        public T Enter2Log<T>(Func<T> d)
        {
            if (IsInvokeRequiered)
                return (T)Dispatcher.Invoke(d);

            return d.Invoke();
        }

        /// <summary>
        /// Runs the action directly on the UI thread, or through a synchronous Dispatcher.Invoke
        /// from any other thread.
        /// </summary>
        public void Enter2Log(Action d)
        {
            if (IsInvokeRequiered)
            {
                Dispatcher.Invoke(d);
                return;
            }

            d.Invoke();
        }

        public void ErrorMessage(string msg, params object[] parameters)
        {
        }

        /// <summary>
        /// Puts the step's presenter in the content area, first detaching the old child. A step
        /// with no presenter leaves the current content in place.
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
            {
                Dispatcher.Invoke(new Action<IState<IConsoleContext, DialogEventArgs>, IConsoleContext, DialogEventArgs>(BeforeActivatePresenter), step, c, e);
            }
        }

        public void ShowPresenter(UIElement presenter)
        {
            if (Dispatcher.CheckAccess())
            {
                MainContent.Child = null;
                MainContent.Child = presenter as UIElement;
            }
            else
            {
                Dispatcher.Invoke(new Action<UIElement>(ShowPresenter), presenter);
            }
        }

        public void AfterActivatePresenter(IState<IConsoleContext, DialogEventArgs> state, IConsoleContext c, DialogEventArgs e)
        {
        }

        /// <summary>
        /// Records the entering state as active; a state that is not a plan step sets ActiveStep to
        /// null. This is not dispatched.
        /// </summary>
        public void BeforeActivateState(IState<IConsoleContext, DialogEventArgs> state, IConsoleContext c, DialogEventArgs e)
        {
            ActiveStep = state as SOLVEVANPlanStep;
        }

        /// <summary>
        /// Redraws the plan after a variative step or a selector step activates. A variative step
        /// that has left the Planned status becomes visible in AddToPlan only after a redraw. The
        /// redraw is requested through the context passed in.
        /// </summary>
        public void AfterActivateState(IState<IConsoleContext, DialogEventArgs> step, IConsoleContext c, DialogEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                var s = step as SOLVEVANPlanStep;
                if (s.IsVariative || s.Presenter is SelectorPlugin)
                {
                    c.DrawPlan();
                }
            }
            else
            {
                Dispatcher.Invoke(
                    new Action<IState<IConsoleContext, DialogEventArgs>, IConsoleContext, DialogEventArgs>(AfterActivateState), 
                    step, c, e);
            }
        }

        /// <summary>
        /// Always routes the transition handler through the dispatcher, passing the sender and
        /// arguments unchanged.
        /// </summary>
        public void Invoke(EventHandler<RaiseTransitionEventArgs<IConsoleContext, DialogEventArgs>> d, object sender, RaiseTransitionEventArgs<IConsoleContext, DialogEventArgs> e)
        {
            Dispatcher.Invoke(d, sender, e);
        }

        /// <summary>
        /// True whenever the caller is not on the control's UI thread.
        /// </summary>
        public bool IsInvokeRequiered
        {
            get { return !Dispatcher.CheckAccess(); }
        }

        /// <summary>
        /// Called on the listener thread with each received line. Its return value decides whether
        /// reading continues.
        /// </summary>
        private event Func<string, bool> ProtocolMessageRecived = null;

        /// <summary>
        /// Starts a background thread, so the listener does not keep the process alive after the UI
        /// exits.
        /// </summary>
        public void StartConsoleProtocolServer()
        {
            FStarted = true;
            Thread t = new Thread(ConsoleProtocolListener);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Only clears the flag. The listener checks it before each new pipe, so a connection being
        /// read or awaited finishes first.
        /// </summary>
        public void StopConsoleProtocolServer()
        {
            FStarted = false;
        }

        /// <summary>
        /// Volatile so the listener thread sees a stop request made on another thread.
        /// </summary>
        private volatile bool FStarted = false;

        /// <summary>
        /// Serves one client at a time on an inbound named pipe with at most one server instance.
        /// After each client finishes, it creates a new pipe for the next one.
        /// </summary>
        private void ConsoleProtocolListener()
        {
            while (FStarted && ProtocolMessageRecived != null)
                using (var pipeServer =
                    new NamedPipeServerStream("SparkConsole", PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    // Blocks until a client connects. The loop condition is not rechecked while it
                    // waits.
                    pipeServer.WaitForConnection();

                    using (var sr = new StreamReader(pipeServer))
                    {
                        string temp = "term";
                        // A null from ReadLine means the client closed the stream and becomes
                        // "term", which the handler answers with false, ending this connection.
                        while (ProtocolMessageRecived(temp = (sr.ReadLine() ?? "term").Trim()))
                        { }
                    }

                    // Disconnect is called only if the client is still connected after reading
                    // stops.
                    if (pipeServer.IsConnected)
                        pipeServer.Disconnect();
                }
        }

        /// <summary>
        /// Show, Hide and Close have empty bodies and ShowDialog returns null, so the Async
        /// wrappers above only move these calls onto the UI thread.
        /// </summary>
        public void Show()
        { }

        public void Hide()
        { }

        public void Close()
        { }

        public bool? ShowDialog()
        {
            return null;
        }

        /// <summary>
        /// Turns a plan indent into a scroll offset at 25 pixels per unit after removing the
        /// top-level indent of 10. For example, 30 scrolls to 500 pixels, and 10 or less scrolls to
        /// the top.
        /// </summary>
        public void ScrollPlanTo(int level)
        {
            level -= 10;

            if (level > 0)
            {
                planScroll.ScrollToVerticalOffset(level * 25);
            }
            else
            {
                planScroll.ScrollToVerticalOffset(0);
            }
        }
    }
}
