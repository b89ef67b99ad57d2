/*
 * Collects validation messages from the meta text validators as rows of a list, and turns the
 * list's double-click and context menu actions into events. Every RegisterMessage overload
 * converts its position to a one-based line and passes it to Add. Add drops debug messages, moves
 * calls from other threads onto the UI thread, and stamps each row with the current FileName.
 * Clear empties the rows, and ItemList exposes the same collection the list shows.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ide.Core
{
    /// <summary>
    /// The list of validation messages of a document. A double-click reports the item through
    /// ItemSelected; the context menu raises the quick-fix, copy and open-files requests.
    /// </summary>
    public partial class ErrorLogPanel : IMetaTextLoggingStream
    {
        /// <summary>
        /// Bound as the list's source in the constructor, so an added item shows as a row at once.
        /// An ObservableCollection bound this way must be changed on the UI thread, hence the
        /// dispatch in Add.
        /// </summary>
        private readonly ObservableCollection<ErrorLogItem> FItems = new ObservableCollection<ErrorLogItem>();

        public ErrorLogPanel()
        {
            InitializeComponent();
            lvItems.ItemsSource = FItems;
        }

        public event Action<ErrorLogItem> ItemSelected;
        public event Action QuickFixProblem;
        public event Action QuickFixAllProblems;
        public event Action CopyRequest;
        public event Action OpenAllFilesWithProblem;

        public string FileName { get; set; }

        public ErrorLogItem SelectedItem
        {
            get { return lvItems.SelectedItem as ErrorLogItem; }
        }

        public ObservableCollection<ErrorLogItem> ItemList
        {
            get { return FItems; }
        }

        public void Clear()
        {
            FItems.Clear();
        }

        /// <summary>
        /// Debug messages are left to the output panels.
        /// </summary>
        private void Add(Severity s, int line, int column, string message)
        {
            if (s == Severity.Debug) return;
            if (!Dispatcher.CheckAccess())
            {
                // Invoke is synchronous, so the row already exists when a RegisterMessage call
                // from a worker thread returns.
                Dispatcher.Invoke(new Action(() => Add(s, line, column, message)));
                return;
            }
            // FileName is read when the row is made, so setting it later does not relabel earlier
            // rows.
            FItems.Add(new ErrorLogItem { Severity = s, Line = line, Column = column, File = FileName, Description = message });
        }

        public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
        {
            Add(s, node.Index + 1, mode == MetaTextSelectionMode.Key ? node.IdentSize : 0, message);
        }

        public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
        {
            // The incoming line is zero-based, as in the node overload, and start becomes the
            // column.
            Add(s, line + 1, start, error);
        }

        public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
        {
            Add(s, 0, 0, error);
        }

        public void RegisterMarker(int line, string message)
        {
        }

        public void RegisterRegion(int line, string message)
        {
        }

        private void Items_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = SelectedItem;
            // Raised only when a row is selected and a handler is attached.
            if (item != null && ItemSelected != null) ItemSelected(item);
        }

        private void QuickFixClick(object sender, RoutedEventArgs e)
        {
            if (QuickFixProblem != null) QuickFixProblem();
        }

        private void QuickFixAllClick(object sender, RoutedEventArgs e)
        {
            if (QuickFixAllProblems != null) QuickFixAllProblems();
        }

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            if (CopyRequest != null) CopyRequest();
        }

        private void OpenAllFilesClick(object sender, RoutedEventArgs e)
        {
            if (OpenAllFilesWithProblem != null) OpenAllFilesWithProblem();
        }
    }
}
