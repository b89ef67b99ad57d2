/*
 * Shows one log-style message whose frame colours, heading and icon depend on its kind, plus up to
 * two buttons whose captions, images and visibility the caller sets. Each button carries a
 * ConsoleDialogResult. A click wraps that value in a new DialogEventArgs and passes it to Proceed
 * subscribers, so the host learns which choice was taken. The properties write straight into the
 * named XAML elements, so they work only after InitializeComponent has run in the constructor.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#endregion

namespace Zalnovel.Console {
public partial class MessagePlugin {
    #region Private Fields

    /// <summary>
    /// Backing delegate for the Proceed event. The event's add and remove accessors combine into
    /// it, and both click handlers invoke it.
    /// </summary>
    private EventHandler<DialogEventArgs> FOnProceed;
    /// <summary>
    /// Only a field initializer: the Kind setter does not run at construction, so the frame colours
    /// and icon stay as the markup defines them until Kind is assigned.
    /// </summary>
    private LogMessageKind FKind = LogMessageKind.Warning;

    #endregion

    #region Constructors

    public MessagePlugin() {
        InitializeComponent();
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Детали сообщения 
    /// </summary>
    public string Details {
        get { return lDetails.Text; }
        set { lDetails.Text = value; }
    }

    /// <summary>
    /// Each assignment restyles the frame, the heading text, both text colours and the icon. A
    /// value other than Error, FatalError, Warning or Success throws ArgumentOutOfRangeException
    /// after the field is already stored, so the getter then returns that value while the visuals
    /// still show the previous kind.
    /// </summary>
    public LogMessageKind Kind {
        get { return FKind; }
        set {
            FKind = value;
            switch( FKind ) {
                case LogMessageKind.Error:
                    lMessageBorder.Background = Brushes.MistyRose;
                    lMessageBorder.BorderBrush = Brushes.OrangeRed;
                    lText.Foreground = Brushes.Firebrick;
                    lDetails.Foreground = Brushes.Firebrick;
                    lText.Text = "ОШИБКА";
                    // Icons come from resources of the Zalnovel.Console assembly, addressed by
                    // pack URIs.
                    icoImage.Source =
                        new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/cross.png" ) );
                    break;
                case LogMessageKind.FatalError:
                    lMessageBorder.Background = Brushes.LightCoral;
                    lMessageBorder.BorderBrush = Brushes.Red;
                    lText.Foreground = Brushes.White;
                    lDetails.Foreground = Brushes.White;
                    lText.Text = "ФАТАЛЬНАЯ ОШИБКА";
                    icoImage.Source =
                        new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/messagebox_critical.png" ) );
                    break;
                case LogMessageKind.Warning:
                    lMessageBorder.Background = Brushes.LightYellow;
                    lMessageBorder.BorderBrush = Brushes.Moccasin;
                    lText.Foreground = Brushes.OrangeRed;
                    lText.Text = "ПРЕДУПРЕЖДЕНИЕ";
                    lDetails.Foreground = Brushes.Firebrick;
                    icoImage.Source =
                        new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/warn.png" ) );
                    break;
                case LogMessageKind.Success:
                    lMessageBorder.Background = Brushes.MintCream;
                    lMessageBorder.BorderBrush = Brushes.LightGreen;
                    lDetails.Foreground = Brushes.Black;
                    lText.Text = "УСПЕХ";
                    lText.Foreground = Brushes.DarkGreen;
                    icoImage.Source =
                        new BitmapImage( new Uri( "pack://application:,,,/Zalnovel.Console;component/tick.png" ) );
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Первая кнопка видима?
    /// </summary>
    public bool ShowButton1 {
        // The getter is true only for Visible, so a button collapsed in markup also reports false.
        // Setting false uses Hidden rather than Collapsed, so the button keeps its layout space.
        get { return button1.Visibility == Visibility.Visible; }
        set {
            button1.Visibility = (value)
                                     ? Visibility.Visible
                                     : Visibility.Hidden;
        }
    }

    /// <summary>
    /// Вторая кнопка видима?
    /// </summary>
    public bool ShowButton2 {
        get { return button2.Visibility == Visibility.Visible; }
        set {
            button2.Visibility = (value)
                                     ? Visibility.Visible
                                     : Visibility.Hidden;
        }
    }

    /// <summary>
    /// Картинка на первой кнопке
    /// </summary>
    public ImageSource Button1Image {
        get { return imButton1.Source; }
        set { imButton1.Source = value; }
    }

    /// <summary>
    /// Картинка на второй кнопке
    /// </summary>
    public ImageSource Button2Image {
        get { return imButton2.Source; }
        set { imButton2.Source = value; }
    }

    /// <summary>
    /// Надпись на первой кнопке
    /// </summary>
    public string Button1Caption {
        get { return button1Caption.Text; }
        set { button1Caption.Text = value; }
    }

    /// <summary>
    /// Надпись на второй кнопке
    /// </summary>
    public string Button2Caption {
        get { return button2Caption.Text; }
        set { button2Caption.Text = value; }
    }

    /// <summary>
    /// Тип кнопки 1
    /// </summary>
    public ConsoleDialogResult Button1Kind { get; set; }

    /// <summary>
    /// Тип кнопки 2
    /// </summary>
    public ConsoleDialogResult Button2Kind { get; set; }

    #endregion

    #region Event Handling Methods

    /// <summary>
    /// Wraps Button1Kind in a new argument object and raises Proceed. With no subscribers the click
    /// does nothing. If Button1Kind was never set, subscribers receive the enum's default value.
    /// </summary>
    private void button1_Click( object sender, RoutedEventArgs e ) {
        var args = new DialogEventArgs( Button1Kind );
        if( FOnProceed != null ) {
            FOnProceed( this, args );
        }
    }

    /// <summary>
    /// Subscribers are kept in FOnProceed, which lets the click handlers test it for null and
    /// invoke it directly.
    /// </summary>
    public event EventHandler<DialogEventArgs> Proceed {
        add { FOnProceed += value; }
        remove { FOnProceed -= value; }
    }

    /// <summary>
    /// Mirrors the first handler but reports Button2Kind.
    /// </summary>
    private void button2_Click( object sender, RoutedEventArgs e ) {
        var args = new DialogEventArgs( Button2Kind );
        if( FOnProceed != null ) {
            FOnProceed( this, args );
        }
    }

    #endregion
}
}
