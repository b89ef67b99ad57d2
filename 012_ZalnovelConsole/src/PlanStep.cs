/*
 * Represents one plan step as a state of the Zalnovel.StateMachine state machine, together with
 * the two WPF elements that show it: a name label and a status icon. Assigning Status redraws both
 * on the label's dispatcher thread, and a Skipped status is pushed down to the sub-steps. The
 * state-machine overrides drive the status: activation marks the step Running, a cancelled
 * transition restores Running, and deactivation maps the dialog result to Completed, Warning or
 * Planned. A double click on the name raises OnClick.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zalnovel.StateMachine;

#endregion

namespace Zalnovel.Console {
[Serializable]
public class PlanStep : State<IConsoleContext, DialogEventArgs>, SOLVEVANPlanStep {
    #region Private Fields

    private String FName;
    /// <summary>
    /// Planned is the starting value, but this initializer bypasses UpdateStatus. The constructor
    /// sets the bullet icon itself so the display matches.
    /// </summary>
    private PlanStepStatus FStatus = PlanStepStatus.Planned;
    /// <summary>
    /// Child steps in insertion order. SubSteps returns this list itself, so callers can change it
    /// directly as well as through AddSubStep and ClearSubSteps.
    /// </summary>
    private readonly List<SOLVEVANPlanStep> FSteps = new List<SOLVEVANPlanStep>();

    #endregion

    #region Constructors

    public PlanStep() {
        StateTimeOut = -1;
        IsVariative = false;
        // The label and icon are created here, so they belong to the thread that constructs the
        // step. UpdateStatus and OnActivateState reach that thread through the label's dispatcher.
        NameLabel = new TextBlock();
        NameLabel.FontSize = 14D;
        NameLabel.FontWeight = FontWeights.Medium;
        NameLabel.TextTrimming = TextTrimming.CharacterEllipsis;
        NameLabel.MouseLeftButtonDown += NameLabelLeftMouseButtonDown;
        var bullet = new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/bullet.png" ) );
        StatusImage = new Image();
        StatusImage.Source = bullet;
        StatusImage.Width = 16;
    }

    /// <summary>
    /// Raises OnClick on a double click
    /// </summary>
    private void NameLabelLeftMouseButtonDown( object sender, MouseButtonEventArgs e ) {
        // A ClickCount above 1 is the second press of a double click. Single clicks are ignored.
        if( e.ClickCount > 1 && OnClick != null ) {
            OnClick( this );
        }
    }

    #endregion

    #region Public Properties

    public String Name {
        get { return FName; }
        // The full name also becomes the tooltip, because the label cuts long text off with an
        // ellipsis.
        set {
            FName = value;
            NameLabel.Text = FName;
            NameLabel.ToolTip = FName;
        }
    }

    public bool IsVariative { get; set; }

    public IList<SOLVEVANPlanStep> SubSteps {
        get { return FSteps; }
    }

    public int SubStepsCount {
        get { return FSteps.Count; }
    }

    public void AddSubStep( SOLVEVANPlanStep p ) {
        FSteps.Add( p );
    }

    public void ClearSubSteps() {
        FSteps.Clear();
    }

    public PlanStepStatus Status {
        get { return FStatus; }
        set {
            FStatus = value;
            UpdateStatus();
        }
    }

    /// <summary>
    /// Off the label's thread, the method re-runs itself synchronously through that dispatcher. The
    /// new status is already stored in the field when the redraw happens.
    /// </summary>
    private void UpdateStatus() {
        if( NameLabel.Dispatcher.CheckAccess() ) {
            switch( FStatus ) {
                case PlanStepStatus.Completed:
                    var ok = new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/ok.png" ) );
                    StatusImage.Source = ok;

                    NameLabel.FontWeight = FontWeights.Bold;
                    NameLabel.Foreground = Brushes.Black;
                    break;
                case PlanStepStatus.Planned:
                case PlanStepStatus.Unknown:
                    var bullet = new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/bullet.png" ) );
                    StatusImage.Source = bullet;
                    NameLabel.FontWeight = FontWeights.Normal;
                    NameLabel.Foreground = Brushes.Black;
                    break;
                case PlanStepStatus.Skipped:
                    var skip = new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/skip.png" ) );
                    StatusImage.Source = skip;

                    // Each sub-step is set to Skipped through its own Status setter, so for
                    // PlanStep children the cascade continues down the whole tree.
                    foreach( var step in SubSteps ) {
                        step.Status = PlanStepStatus.Skipped;
                    }

                    NameLabel.FontWeight = FontWeights.Normal;
                    NameLabel.Foreground = Brushes.Gray;
                    break;
                case PlanStepStatus.Failed:
                    var error = new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/error.png" ) );
                    StatusImage.Source = error;

                    NameLabel.FontWeight = FontWeights.Bold;
                    NameLabel.Foreground = Brushes.Firebrick;
                    break;
                case PlanStepStatus.Warning:
                    var warning = new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/warning.png" ) );
                    StatusImage.Source = warning;

                    NameLabel.FontWeight = FontWeights.Bold;
                    NameLabel.Foreground = Brushes.Orange;
                    break;
                case PlanStepStatus.Running:
                    var clock = new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/clock.png" ) );
                    StatusImage.Source = clock;

                    NameLabel.FontWeight = FontWeights.Bold;
                    NameLabel.Foreground = Brushes.BlueViolet;
                    break;
                // An unlisted status throws, but the field keeps the new value because the setter
                // stored it first.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        } else {
            NameLabel.Dispatcher.Invoke( new Action( UpdateStatus ) );
        }
    }

    public PlanStepKind Kind { get; set; }

    #endregion

    #region Implementation of SOLVEVANPlanStep

    public TextBlock NameLabel { get; set; }

    public Image StatusImage { get; set; }

    public UIElement ContentPage { get; set; }

    public void Activate() {
        Status = PlanStepStatus.Running;
        NameLabel.FontWeight = FontWeights.Bold;
    }
    #endregion

    #region Base Overrides

    /// <summary>
    /// Actions to take when state is activated
    /// </summary>
    /// <param name="context"></param>
    /// <param name="e"></param>
    protected override void OnActivateState( IConsoleContext context, DialogEventArgs e ) {
        // Both the base activation and the redraw run on the label's dispatcher thread.
        if( NameLabel.Dispatcher.CheckAccess() ) {
            base.OnActivateState( context, e );
            Status = PlanStepStatus.Running;
            NameLabel.FontWeight = FontWeights.Bold;
        } else {
            NameLabel.Dispatcher.Invoke( new Action<IConsoleContext, DialogEventArgs>( OnActivateState ), new object[ ] {context, e} );
        }
    }

    /// <summary>
    /// Actions to take when move to next state is cancelled
    /// </summary>
    /// <param name="context"></param>
    /// <param name="e"></param>
    protected override void OnTransitionCancelled( IConsoleContext context, DialogEventArgs e ) {
        // A refused transition leaves this step current, so its icon goes back to Running.
        Status = PlanStepStatus.Running;
    }

    /// <summary>
    /// A Cancel result first marks the step and all sub-steps Skipped. After the base call, unless
    /// the returned argument reports a time-out, its kind sets the final status: Ok gives
    /// Completed, Cancel turns this step into Warning while the sub-steps stay Skipped, and Exit
    /// returns it to Planned. For example, a Cancel without time-out ends as Warning with skipped
    /// children, while a timed-out Cancel stays Skipped. A null argument changes nothing.
    /// </summary>
    protected override DialogEventArgs OnDeactivateState( IConsoleContext context, DialogEventArgs e ) {
        if( e != null ) {
            if( e.Kind == ConsoleDialogResult.Cancel ) {
                Status = PlanStepStatus.Skipped;
            }
            e = base.OnDeactivateState( context, e );
            if( !e.IsTimeOut ) {
                switch( e.Kind ) {
                    case ConsoleDialogResult.Ok:
                        Status = PlanStepStatus.Completed;
                        break;
                    case ConsoleDialogResult.Cancel:
                        Status = PlanStepStatus.Warning;
                        break;
                    case ConsoleDialogResult.Exit:
                        Status = PlanStepStatus.Planned;
                        break;
                    default:
                        break;
                }
            }
        }
        return e;
    }

    #endregion

    #region Public Events

    /// <summary>
    /// Raised only by a double click on the name label, with this step as the argument.
    /// </summary>
    public event Action<SOLVEVANPlanStep> OnClick;

    #endregion

    #region Implementation of SOLVEVANPlanStep

    public int Index { get; set; }

    public object Tag { get; set; }

    #endregion
}
}
