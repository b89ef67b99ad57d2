/*
 * Shows a two-level progress display: a main bar and a child bar, each with a title and a detail
 * text block. Every property setter hands its value to a private Update method that either writes
 * the control directly or re-runs itself on the UI thread through the Dispatcher, so background
 * work can drive the display. Getters read the controls with no dispatcher check, so they must be
 * read on the UI thread. The Set and Move helpers update a bar's value and title together and pass
 * the status text to Console, the main bar at message level and the child bar at debug level.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zalnovel.Console
{
    /// <summary>
    /// Interaction logic for ProgressPlugin.xaml
    /// </summary>
    public partial class ProgressPlugin : UserControl
    {
        public ProgressPlugin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the detail text block directly; writes go through UpdateMainProgressDetails so
        /// that any thread may set it.
        /// </summary>
        public string MainProgressDetail
        {
            get
            {
                return lMainProgressDetails.Text;
            }
            set
            {
                UpdateMainProgressDetails(value);
            }
        }

        /// <summary>
        /// Every Update method in this class follows this pattern. On the UI thread it writes the
        /// control. Otherwise Dispatcher.Invoke runs the same method on the UI thread with the same
        /// argument and blocks the caller until it returns. On that second call CheckAccess
        /// succeeds, so the recursion is only one level deep.
        /// </summary>
        void UpdateMainProgressDetails(string value)
        {
            if (Dispatcher.CheckAccess())
            {
                lMainProgressDetails.Text = value;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<string>(UpdateMainProgressDetails), value);
            }
        }

        /// <summary>
        /// The bar stores Maximum as a double, and the getter rounds it with Convert.ToInt32, which
        /// rounds halves to even (10.5 gives 10, 11.5 gives 12).
        /// </summary>
        public int MainProgressMax
        {
            get
            {
                return Convert.ToInt32(lMainProgress.Maximum);
            }
            set
            {
                UpdateMainProgressMax(value);
            }
        }

        void UpdateMainProgressMax(int value)
        {
            if (Dispatcher.CheckAccess())
            {
                lMainProgress.Maximum = value;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<int>(UpdateMainProgressMax), value);
            }
        }

        public string MainProgressStatus
        {
            get
            {
                return lMainProgressTitle.Text;
            }
            set
            {
                UpdateMainProgressStatus(value);
            }
        }

        void UpdateMainProgressStatus(string value)
        {
            if (Dispatcher.CheckAccess())
            {
                lMainProgressTitle.Text = value;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<string>(UpdateMainProgressStatus), value);
            }
        }

        /// <summary>
        /// Value is also a double on the bar and is rounded the same way when it is read back as an
        /// int.
        /// </summary>
        public int MainProgressValue
        {
            get
            {
                return Convert.ToInt32(lMainProgress.Value);
            }
            set
            {
                UpdateMainProgressValue(value);
            }
        }

        /// <summary>
        /// The bar coerces Value into its Minimum..Maximum range, so writing a number above Maximum
        /// shows a full bar rather than failing.
        /// </summary>
        void UpdateMainProgressValue(int value)
        {
            if (Dispatcher.CheckAccess())
            {
                lMainProgress.Value = value;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<int>(UpdateMainProgressValue), value);
            }
        }

        /// <summary>
        /// The Sub properties mirror the Main ones but target the child bar and its lChildProgress
        /// text blocks.
        /// </summary>
        public string SubProgressDetail
        {
            get
            {
                return lChildProgressDetails.Text;
            }
            set
            {
                UpdatSubProgressDetail(value);
            }
        }

        void UpdatSubProgressDetail(string value)
        {
            if (Dispatcher.CheckAccess())
            {
                lChildProgressDetails.Text = value;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<string>(UpdatSubProgressDetail), value);
            }
        }

        public int SubProgressMax
        {
            get
            {
                return Convert.ToInt32(lChildProgress.Maximum);
            }
            set
            {
                UpdateSubProgressMax(value);
            }
        }

        void UpdateSubProgressMax(int value)
        {
            if (Dispatcher.CheckAccess())
            {
                lChildProgress.Maximum = value;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<int>(UpdateSubProgressMax), value);
            }
        }

        public string SubProgressStatus
        {
            get
            {
                return lChildProgressTitle.Text;
            }
            set
            {
                UpdatSubProgressStatus(value);
            }
        }

        void UpdatSubProgressStatus(string value)
        {
            if (Dispatcher.CheckAccess())
            {
                lChildProgressTitle.Text = value;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<string>(UpdatSubProgressStatus), value);
            }
        }

        public int SubProgressValue
        {
            get
            {
                return Convert.ToInt32(lChildProgress.Value);
            }
            set
            {
                UpdateSubProgressValue(value);
            }
        }

        void UpdateSubProgressValue(int value)
        {
            if (Dispatcher.CheckAccess())
            {
                lChildProgress.Value = value;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<int>(UpdateSubProgressValue), value);
            }
        }

        /// <summary>
        /// Holds the last value written through SubProgressVisible and is changed only on the UI
        /// thread.
        /// </summary>
        bool FSubProgressVisibility;

        /// <summary>
        /// Returns the cached flag, not the controls' actual Visibility, so it reflects only what
        /// was set through this property.
        /// </summary>
        public bool SubProgressVisible
        {
            get
            {
                return FSubProgressVisibility;
            }
            set
            {
                UpdateSubProgressVisible(value);
            }
        }

        void UpdateSubProgressVisible(bool value)
        {
            if (Dispatcher.CheckAccess())
            {
                FSubProgressVisibility = value;
                // The child bar and both of its text blocks switch together. Hidden keeps their
                // layout space, so the main bar does not shift when the child bar is hidden.
                if (FSubProgressVisibility)
                {
                    lChildProgress.Visibility = System.Windows.Visibility.Visible;
                    lChildProgressDetails.Visibility = System.Windows.Visibility.Visible;
                    lChildProgressTitle.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    lChildProgress.Visibility = System.Windows.Visibility.Hidden;
                    lChildProgressDetails.Visibility = System.Windows.Visibility.Hidden;
                    lChildProgressTitle.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                this.Dispatcher.Invoke(new Action<bool>(UpdateSubProgressVisible), value);
            }
        }

        /// <summary>
        /// Must be assigned before any Set or Move method runs, because each of them logs through
        /// it.
        /// </summary>
        internal ConsolePlugin Console { get; set; }

        /// <summary>
        /// Sets the absolute value and the title in one UI-thread pass, then writes the status to
        /// the log at message level.
        /// </summary>
        public void SetMainProgress(int val, string status)
        {
            if (Dispatcher.CheckAccess())
            {
                MainProgressValue = val;
                MainProgressStatus = status;
                Console.LogMessage(status);
            }
            else
            {
                this.Dispatcher.Invoke(new Action<int, string>(SetMainProgress), val, status);
            }
        }

        /// <summary>
        /// Child-bar counterpart of SetMainProgress; its status is logged at debug level.
        /// </summary>
        public void SetSubProgress(int val, string status)
        {
            if (Dispatcher.CheckAccess())
            {
                SubProgressValue = val;
                SubProgressStatus = status;
                Console.LogDebug(status);
            }
            else
            {
                this.Dispatcher.Invoke(new Action<int, string>(SetSubProgress), val, status);
            }
        }

        /// <summary>
        /// Advances the main bar by one step. Callers usually set MainProgressMax to the number of
        /// steps first.
        /// </summary>
        public void MoveMainProgress(string status)
        {
            if (Dispatcher.CheckAccess())
            {
                // This reads the rounded value, adds one and writes it back. With Maximum 10 and
                // Value 10, writing 11 is coerced back to 10.
                MainProgressValue += 1;
                MainProgressStatus = status;
                Console.LogMessage(status);
            }
            else
            {
                this.Dispatcher.Invoke(new Action<string>(MoveMainProgress), status);
            }
        }

        /// <summary>
        /// Child-bar counterpart of MoveMainProgress; its status is logged at debug level.
        /// </summary>
        public void MoveSubProgress(string status)
        {
            if (Dispatcher.CheckAccess())
            {
                SubProgressValue += 1;
                SubProgressStatus = status;
                Console.LogDebug(status);
            }
            else
            {
                this.Dispatcher.Invoke(new Action<string>(MoveSubProgress), status);
            }
        }
    }
}
