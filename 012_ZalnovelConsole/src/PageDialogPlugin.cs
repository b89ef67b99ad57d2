/*
 * Hosts one content element above a row of action buttons and acts as the presenter for a
 * state-machine state. ActivateState keeps the DialogEventArgs it receives and passes it to the
 * content. A button click writes that button's ConsoleDialogResult into the same object, lets the
 * content add to it, and raises it through Proceed. The AddButton overloads build buttons at run
 * time and index them by kind, so Enable and Disable can toggle them later. Each public method
 * that touches controls re-runs itself on the control's dispatcher thread when it is called from
 * another thread.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Zalnovel.StateMachine;

#endregion

namespace Zalnovel.Console {
public partial class PageDialogPlugin : UserControl, SOLVEVANDialogPage, IStatePresenter<IConsoleContext, DialogEventArgs> {
    #region Public Properties

    /// <summary>
    /// Content goes into the lContent decorator. If it implements SOLVEVANDialogPageContent, it
    /// also takes part in activation and click handling.
    /// </summary>
    public UIElement PageContent {
        get { return lContent.Child; }
        set { lContent.Child = value; }
    }
    #endregion

    #region Private Fields

    /// <summary>
    /// Holds one button per result kind. Enable and Disable look buttons up here.
    /// </summary>
    private readonly Dictionary<ConsoleDialogResult, Button> FButtons
        = new Dictionary<ConsoleDialogResult, Button>();

    #endregion

    #region Constructors

    /// <summary>
    /// Creates new PageDialogPlugin object
    /// </summary>
    public PageDialogPlugin() {
        InitializeComponent();
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// True once any handler is attached to Proceed.
    /// </summary>
    public bool HasHandler() {
        return Proceed != null;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Add button with custom caption and picture
    /// </summary>
    /// <param name="caption">Button text</param>
    /// <param name="image">Button image path</param>
    /// <param name="kind">Button kind</param>
    /// <param name="isEnabled">Button state: false=disabled</param>
    public void AddButton( string caption,
                           string image,
                           ConsoleDialogResult kind,
                           bool isEnabled ) {
        // When called off the UI thread, the method re-enters itself through Dispatcher.Invoke,
        // which blocks the caller until the button exists.
        if( Dispatcher.CheckAccess() ) {
            var bt = new Button();
            bt.Margin = new Thickness( 4 );
            bt.BorderThickness = new Thickness( 1 );
            // Every dynamic button shares one handler. The clicked button's Tag, set below, tells
            // the handler which kind to report.
            bt.Click += button1_Click;
            bt.HorizontalAlignment = HorizontalAlignment.Right;

            #region content

            var gr = new Grid();
            bt.Content = gr;
            gr.ColumnDefinitions.Add( new ColumnDefinition() );
            // The caption column takes the remaining width, and the icon sits in a fixed 40-pixel
            // column on the right of a button fixed at 140 pixels.
            gr.ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 40 ) } );

            // The image string goes to the Uri constructor as is, so it must be an absolute URI
            // like the pack URIs used by the other overloads. A relative path makes the
            // constructor throw UriFormatException.
            var img = new Image {
                                    Source = new BitmapImage( new Uri( image ) ),
                                    Width = 28
                                };

            gr.Children.Add( img );
            Grid.SetColumn( img, 1 );

            var tb = new TextBlock();
            Grid.SetColumn( tb, 0 );
            gr.Children.Add( tb );
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.TextAlignment = TextAlignment.Center;
            tb.FontSize = 13;
            tb.FontWeight = FontWeights.Medium;
            tb.Text = caption;

            #endregion

            bt.Tag = kind;
            bt.IsEnabled = isEnabled;
            bt.Width = 140;

            // Registered before the button joins the panel. Adding the same kind twice makes
            // Dictionary.Add throw ArgumentException, and the second button never appears.
            FButtons.Add( kind, bt );

            stButtons.Children.Add( bt );
        } else {
            Dispatcher.Invoke(
                new Action<string, string, ConsoleDialogResult, bool>( AddButton ),
                new object[ ] {caption, image, kind, isEnabled} );
        }
    }

    /// <summary>
    /// Add button with custom caption and default picture
    /// </summary>
    /// <param name="caption">Button text</param>
    /// <param name="kind">Button kind</param>
    /// <param name="isEnabled">Button state: false=disabled</param>
    public void AddButton( string caption,
                           ConsoleDialogResult kind,
                           bool isEnabled ) {
        // Picks the stock icon for the kind and delegates to the four-argument overload. Kinds
        // other than Ok, Cancel and Exit throw ArgumentOutOfRangeException.
        if( Dispatcher.CheckAccess() ) {
            switch( kind ) {
                case ConsoleDialogResult.Ok:
                    AddButton( caption,
                               "pack://application:,,,/Zalnovel.Console;component/tick.png",
                               kind,
                               isEnabled );
                    break;
                case ConsoleDialogResult.Cancel:
                    AddButton( caption,
                               "pack://application:,,,/Zalnovel.Console;component/cross.png",
                               kind,
                               isEnabled );
                    break;
                case ConsoleDialogResult.Exit:
                    AddButton( caption,
                               "pack://application:,,,/Zalnovel.Console;component/exit.png",
                               kind,
                               isEnabled );
                    break;
                default:
                    throw new ArgumentOutOfRangeException( "kind" );
            }
        } else {
            Dispatcher.Invoke(
                new Action<string, ConsoleDialogResult, bool>( AddButton ),
                new object[ ] {caption, kind, isEnabled} );
        }
    }

    /// <summary>
    /// Add button with default caption and picture
    /// </summary>
    /// <param name="kind">Button kind</param>
    /// <param name="isEnabled">Button state: false=disabled</param>
    public void AddButton( ConsoleDialogResult kind,
                           bool isEnabled ) {
        // Works like the previous overload but also supplies the stock caption for each kind.
        if( Dispatcher.CheckAccess() ) {
            switch( kind ) {
                case ConsoleDialogResult.Ok:
                    AddButton( "Продолжить",
                               "pack://application:,,,/Zalnovel.Console;component/tick.png",
                               kind,
                               isEnabled );
                    break;
                case ConsoleDialogResult.Cancel:
                    AddButton( "Отменить",
                               "pack://application:,,,/Zalnovel.Console;component/cross.png",
                               kind,
                               isEnabled );
                    break;
                case ConsoleDialogResult.Exit:
                    AddButton( "Выход",
                               "pack://application:,,,/Zalnovel.Console;component/exit.png",
                               kind,
                               isEnabled );
                    break;
                default:
                    throw new ArgumentOutOfRangeException( "kind" );
            }
        } else {
            Dispatcher.Invoke(
                new Action<ConsoleDialogResult, bool>( AddButton ),
                new object[ ] {kind, isEnabled} );
        }
    }

    /// <summary>
    /// A kind with no button is ignored, so calling this before the button is added has no effect.
    /// </summary>
    public void Enable( ConsoleDialogResult btns ) {
        if( Dispatcher.CheckAccess() ) {
            Button bt;
            if( FButtons.TryGetValue( btns, out bt ) ) {
                bt.IsEnabled = true;
            }
        } else {
            Dispatcher.Invoke( new Action<ConsoleDialogResult>( Enable ),
                               new object[ ] {btns} );
        }
    }

    public void Disable( ConsoleDialogResult btns ) {
        if( Dispatcher.CheckAccess() ) {
            Button bt;
            if( FButtons.TryGetValue( btns, out bt ) ) {
                bt.IsEnabled = false;
            }
        } else {
            Dispatcher.Invoke( new Action<ConsoleDialogResult>( Disable ),
                               new object[ ] {btns} );
        }
    }

    #endregion

    #region Event Handling Methods

    /// <summary>
    /// Holds the argument object received in ActivateState. Clicks reuse and modify this instance
    /// rather than creating a new one, so ActivateState must run before a click can be reported.
    /// </summary>
    private DialogEventArgs FArgument;

    private void button1_Click( object sender, RoutedEventArgs e ) {
        // e.Source is the Button that raised Click, and its Tag holds the kind stored by
        // AddButton.
        FArgument.Kind = (ConsoleDialogResult)((Button)e.Source).Tag;
        // Gets information if any
        var content = PageContent as SOLVEVANDialogPageContent;
        if( content != null ) {
            content.UpdateDialogEventArgs( FArgument );
        }
        // Reset after the content update so each raise starts as unhandled, whatever an earlier
        // click left in the shared object.
        FArgument.IsHandled = false;
        // Raise Event Up 
        if( Proceed != null ) {
            Proceed( FArgument );
        }
    }

    #endregion
    #region Public Events

    public event Action<DialogEventArgs> Proceed;

    #endregion

    #region Implementation of IStatePresenter<IConsoleContext,DialogEventArgs>

    /// <summary>
    /// Starting and stopping the state change nothing on the page.
    /// </summary>
    public void OnStart( IConsoleContext c, DialogEventArgs e ) {
    }

    public void OnStop( IConsoleContext c, DialogEventArgs e ) {
    }

    /// <summary>
    /// Keeps the incoming argument for later clicks and lets the content page prepare itself from
    /// it.
    /// </summary>
    public void ActivateState( IConsoleContext c, DialogEventArgs e ) {
        FArgument = e;
        var content = PageContent as SOLVEVANDialogPageContent;
        if( content != null ) {
            content.OnActivate( e );
        }
    }

    /// <summary>
    /// Returns the argument unchanged. Any click result has already been written into it by
    /// button1_Click.
    /// </summary>
    public DialogEventArgs DeactivateState( IConsoleContext c, DialogEventArgs e ) {
        return e;
    }

    #endregion
}
}
