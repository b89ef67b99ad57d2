/*
 * Hosts a Windows Forms scrollable log viewer inside a WPF element and acts as the IDE's output
 * sink for two logging interfaces. Each RegisterMessage overload maps a severity to a text prefix
 * and appends exactly one line to the viewer. Line, column, selection and quick-fix arguments are
 * accepted but do not reach the display. Double-clicking an item sends the viewer's selected index
 * to whatever OnLogLineSelected holds. Context-menu entries and separators pass straight through
 * to the viewer.
 */
using System;
using Zalnovel.Model;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using Zalnovel.Controls.LogViewer;
using Zalnovel.Meta;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Common;

namespace Zalnovel.Ide.Core
{

    public class OutputLogPanel:WindowsFormsHost, IMetaTextLoggingStream, ILoggingStream
    {
        public string FileName
        {
			get;
			set;
		}
        public string Source
        {
			get;
			set;
		}

        /// <summary>
        /// Created with the panel and kept for its lifetime, so the Viewer property and every
        /// logging call always target the same control.
        /// </summary>
        private readonly ScrollableViewer FViewer = new ScrollableViewer();

        public OutputLogPanel()
            : base()
        {
            // WindowsFormsHost shows only its Child, so the viewer becomes visible in WPF layout
            // once it is assigned here.
            base.Child = FViewer;
            FViewer.ItemDoubleClick += FViewer_ItemDoubleClick;
            // Limits the underlying log window to 10000 records.
            FViewer.Viewer.MaxRecordsCount = 10000;
        }

        /// <summary>
        /// Adds a separator to the viewer's menu, for grouping entries added through AddMenuItem.
        /// </summary>
        public void AddSeparator()
        {
            FViewer.AddSeparator();
        }

        public void AddMenuItem(string caption, EventHandler onClick)
        {
            FViewer.AddMenuItem(caption, onClick);
        }

        /// <summary>
        /// Reads the selection at the moment of the double-click, so the callback receives the
        /// index of the clicked line.
        /// </summary>
        private void FViewer_ItemDoubleClick()
        {
            OnLogLineSelected(FViewer.SelectedIndex);
        }

        /// <summary>
        /// Receives the viewer's selected index when a line is double-clicked.
        /// </summary>
        public Action<int> OnLogLineSelected{ get; set; }

        

        /// <summary>
        /// Exposes the inner log window so callers can work with its records directly instead of
        /// through the panel.
        /// </summary>
        public ILogWindow Viewer
        {
            get
            {
                return FViewer.Viewer;
            }
        }
#region IMetaTextLoggingStream Members

        public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
        {
            // Debug lines get no prefix, Message_Normal lines get "[DEBUG] ", and unlisted
            // severities fall through unprefixed; for example, Warning with "x" becomes "[WARNING]
            // x".
            switch (s)
            {
                case Severity.Debug:

                    FViewer.Viewer.AddLine(message);
                    break;
                case Severity.Warning:
                    FViewer.Viewer.AddLine("[WARNING] " + message);
                    break;
                case Severity.Error:

                    FViewer.Viewer.AddLine("[ERROR] " + message);
                    break;
                case Severity.Fatal:
                    FViewer.Viewer.AddLine("[FATAL] " + message);
                    break;
                case Severity.Message_Normal:
                    FViewer.Viewer.AddLine("[DEBUG] " + message);
                    break;
                case Severity.Message_Suggestion:
                    FViewer.Viewer.AddLine("[SUGGESTION] " + message);
                    break;
                default:
                    FViewer.Viewer.AddLine(message);
                    break;
            }
        }


        /// <summary>
        /// Uses the same severity-to-prefix mapping as the other overloads; only the message text
        /// is written.
        /// </summary>
        public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
        {
            switch (s)
            {
                case Severity.Debug:
                    FViewer.Viewer.AddLine(error);
                    break;
                case Severity.Warning:
                    FViewer.Viewer.AddLine("[WARNING] " + error);
                    break;
                case Severity.Error:
                    FViewer.Viewer.AddLine("[ERROR] " + error);
                    break;
                case Severity.Fatal:
                    FViewer.Viewer.AddLine("[FATAL] " + error);
                    break;
                case Severity.Message_Normal:
                    FViewer.Viewer.AddLine("[DEBUG] " + error);
                    break;
                case Severity.Message_Suggestion:
                    FViewer.Viewer.AddLine("[SUGGESTION] " + error);
                    break;
                default:
                    FViewer.Viewer.AddLine(error);
                    break;
            }

        }

        public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
        {

            switch (s)
            {
                case Severity.Debug:
                    FViewer.Viewer.AddLine(error);
                    break;
                case Severity.Warning:
                    FViewer.Viewer.AddLine("[WARNING] " + error);
                    break;
                case Severity.Error:
                    FViewer.Viewer.AddLine("[ERROR] " + error);
                    break;
                case Severity.Fatal:
                    FViewer.Viewer.AddLine("[FATAL] " + error);
                    break;
                case Severity.Message_Normal:
                    FViewer.Viewer.AddLine("[DEBUG] " + error);
                    break;
                case Severity.Message_Suggestion:
                    FViewer.Viewer.AddLine("[SUGGESTION] " + error);
                    break;
                default:
                    FViewer.Viewer.AddLine(error);
                    break;
            }
        }

        public void RegisterMarker(int line, string message)
        {
        }


        public void RegisterRegion(int line, string message)
        {
        }
        
        #endregion

        /// <summary>
        /// Removes every line from the log window; menu items added earlier are not touched here.
        /// </summary>
        internal void Clear()
        {
            FViewer.Viewer.Clear();
        }

        #region ILoggingStream Members

        /// <summary>
        /// Unlike the other overloads, this one has no Message_Normal case, so such messages reach
        /// the default branch and appear without a prefix.
        /// </summary>
        public void RegisterMessage(Severity s,string message)
        {

            switch (s)
            {
                case Severity.Debug:
                    FViewer.Viewer.AddLine(message);
                    break;
                case Severity.Warning:
                    FViewer.Viewer.AddLine("[WARNING] " + message);
                    break;
                case Severity.Error:
                    FViewer.Viewer.AddLine("[ERROR] " + message);
                    break;
                case Severity.Fatal:
                    FViewer.Viewer.AddLine("[FATAL] " + message);
                    break;
                case Severity.Message_Suggestion:
                    FViewer.Viewer.AddLine("[SUGGESTION] " + message);
                    break;
                default:
                    FViewer.Viewer.AddLine(message);
                    break;
            }            
        }


        #endregion
    }
}
