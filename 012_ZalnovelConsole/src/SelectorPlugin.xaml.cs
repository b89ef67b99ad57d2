/*
 * Presents a list of choices as a state in a state machine. ActivateState stores the
 * DialogEventArgs for the state, and each click fills in that same object and raises Proceed with
 * it. A choice button sets Kind to Ok and a "Choise" property to the button's index. The back
 * button sets Kind to Cancel and the exit button sets it to Exit. DeactivateState returns the
 * stored object. AddChoise builds each entry in code as a grid row, and Clear removes all rows and
 * resets the counters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Zalnovel.StateMachine;
using System.Windows.Media;

namespace Zalnovel.Console
{
    /// <summary>
    /// Interaction logic for SelectorPlugin.xaml
    /// </summary>
    public partial class SelectorPlugin : UserControl, IStatePresenter<IConsoleContext, DialogEventArgs>
    {
        public SelectorPlugin()
        {
            this.InitializeComponent();
            // Hides the back button until a caller sets ShowBack.
            ShowBack = false;
        }

        /// <summary>
        /// Not marshalled to the UI thread, unlike the other setters here.
        /// </summary>
        public string Title
        {
            get
            {
                return lTitle.Text;
            }
            set
            {
                lTitle.Text = value;
            }
        }

        /// <summary>
        /// Backing delegate for Proceed. It is null when no handler is attached, and the back and
        /// exit buttons check for that before they do anything.
        /// </summary>
        event Action<DialogEventArgs> FOperationEvent;

        public bool HasHandler()
        {
            return FOperationEvent != null;
        }

        /// <summary>
        /// Resets both counters along with the grid, so the next AddChoise starts again at row 0
        /// with index 0.
        /// </summary>
        public void Clear()
        {
            if (Dispatcher.CheckAccess())
            {
                lSelector.Children.Clear();
                lSelector.RowDefinitions.Clear();
                FRowsCount = 0;
                FChoises = 0;
            }
            else
            {
                this.Dispatcher.Invoke(new Action(Clear));
            }
        }

        public bool ShowBack
        {
            get
            {
                return btnBack.Visibility == Visibility.Visible;
            }
            set
            {
                SetBackVisibility(value ? Visibility.Visible : Visibility.Hidden);
            }
        }

        private void SetBackVisibility(Visibility visibility)
        {
            if (Dispatcher.CheckAccess())
            {
                btnBack.Visibility = visibility;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<Visibility>(SetBackVisibility), visibility);
            }
        }

        /// <summary>
        /// FRowsCount is the next free grid row. It grows by two for each choice because a spacer
        /// row follows every button.
        /// </summary>
        int FRowsCount;
        /// <summary>
        /// FChoises is the number of choices added, which is also the zero-based index given to the
        /// next choice.
        /// </summary>
        int FChoises;

        /// <summary>
        /// The first call puts its button in row 0 with a spacer in row 1, tags the button 0 and
        /// returns 1. The second call uses row 2, tags 1 and returns 2. The return value is
        /// therefore the count of choices, one more than the tag.
        /// </summary>
        public int AddChoise(string text, string details, BitmapImage icon)
        {
            if (Dispatcher.CheckAccess())
            {
                RowDefinition g = new RowDefinition();
                g.Height = new GridLength(50);
                lSelector.RowDefinitions.Add(g);

                Button c = new Button();
                c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                lSelector.Children.Add(c);
                Grid.SetRow(c, FRowsCount);
                c.BorderThickness = new Thickness(1);

                // Inside the button, a fixed 40-pixel column holds the icon and the second column
                // holds the text grid.
                Grid sp = new Grid();
                c.Content = sp;
                sp.Margin = new Thickness(0);

                ColumnDefinition c0 = new ColumnDefinition();
                c0.Width = new GridLength(40);
                sp.ColumnDefinitions.Add(c0);

                ColumnDefinition c1 = new ColumnDefinition();
                sp.ColumnDefinitions.Add(c1);

                Image i = new Image();
                i.Source = icon;
                i.Width = 28;
                sp.Children.Add(i);

                // The text grid has a 20-pixel row for the title and a row for the grey detail
                // text that takes the remaining height.
                Grid gg = new Grid();
                sp.Children.Add(gg);
                Grid.SetColumn(gg, 1);

                gg.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                gg.RowDefinitions.Add(new RowDefinition());

                TextBlock t2 = new TextBlock();
                t2.VerticalAlignment = VerticalAlignment.Center;
                t2.TextAlignment = TextAlignment.Left;
                t2.FontSize = 13;
                t2.FontWeight = FontWeights.Medium;
                t2.Text = text;

                TextBlock t3 = new TextBlock();
                t3.VerticalAlignment = VerticalAlignment.Center;
                t3.FontSize = 13;
                t3.Text = details;
                t3.Foreground = new SolidColorBrush(Color.FromRgb(128, 128, 128));

                gg.Children.Add(t2);
                gg.Children.Add(t3);
                Grid.SetRow(t3, 1);

                FRowsCount++;

                RowDefinition s = new RowDefinition();
                s.Height = new GridLength(10);
                lSelector.RowDefinitions.Add(s);

                FRowsCount++;

                // The zero-based index stored here is what btn_Click reports as "Choise".
                c.Tag = FChoises;
                FChoises++;
                c.Click += new RoutedEventHandler(btn_Click);

                lSelector.InvalidateMeasure();
                return FChoises;
            }
            else
            {
                // Dispatcher.Invoke returns object, so the int result from the UI thread is
                // unboxed here.
                return (int)this.Dispatcher.Invoke(new Func<string, string, BitmapImage, int>(AddChoise), text, details, icon);
            }
        }

        public int AddChoise(string text, string details, string icon)
        {
            if (Dispatcher.CheckAccess())
            {
                // The string must be an absolute URI, because Uri(string) throws
                // UriFormatException for a relative path.
                BitmapImage b = new BitmapImage(new Uri(icon));
                return AddChoise(text, details, b);
            }
            else
            {
                return (int)this.Dispatcher.Invoke(new Func<string, string, string, int>(AddChoise), text, details, icon);
            }
        }

        /// <summary>
        /// Uses FOperation with no null check, so ActivateState must have stored an args object
        /// before any choice is clicked.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // The list is disabled while the handler runs and enabled again once it returns.
            lSelector.IsEnabled = false;
            FOperation.Kind = ConsoleDialogResult.Ok;
            // e.Source is the choice button, and its Tag is the index given by AddChoise.
            FOperation.SetProperty("Choise", ((Button)e.Source).Tag);
            FOperation.IsHandled = false;
            if (FOperationEvent != null)
            {
                FOperationEvent(FOperation);
            }
            lSelector.IsEnabled = true;
        }

        public event Action<DialogEventArgs> Proceed
        {
            add
            {
                FOperationEvent += value;
            }
            remove
            {
                FOperationEvent -= value;
            }
        }
        /// <summary>
        /// Owned by the state machine: it is set in ActivateState and handed back unchanged from
        /// DeactivateState after the clicks have filled it in.
        /// </summary>
        DialogEventArgs FOperation;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CancelSelection();
        }

        /// <summary>
        /// Does nothing when no handler is attached. Otherwise it reports Cancel on the shared args
        /// object.
        /// </summary>
        internal void CancelSelection()
        {
            if (FOperationEvent != null)
            {
                FOperation.Kind = ConsoleDialogResult.Cancel;
                FOperation.IsHandled = false;
                FOperationEvent(FOperation);
            }
        }

        #region IState<DialogEventArgs> Members

        public void ActivateState(IConsoleContext context, DialogEventArgs e)
        {
            FOperation = e;
        }

        /// <summary>
        /// Ignores e and returns the object stored by ActivateState, which now carries any result
        /// the clicks wrote into it.
        /// </summary>
        public DialogEventArgs DeactivateState(IConsoleContext context, DialogEventArgs e)
        {
            return FOperation;
        }

        #endregion

        #region IActivityAnnouncer<DialogEventArgs> Members

        public void OnStart(IConsoleContext context, DialogEventArgs e)
        {
        }

        public void OnStop(IConsoleContext context, DialogEventArgs e)
        {
        }

        #endregion

        #region exit

        /// <summary>
        /// Same shape as CancelSelection, but it reports Exit.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (FOperationEvent != null)
            {
                FOperation.Kind = ConsoleDialogResult.Exit;
                FOperation.IsHandled = false;
                FOperationEvent(FOperation);
            }
        }

        #endregion
    }
}
