/*
 * Wraps a LogViewer with the two scroll bars it drives, a search strip that stays hidden until the
 * viewer raises ShowSearch, and a context menu that starts with a Copy item. Enter in the search
 * box runs Find, and the Next and Previous buttons run Step. Both move the viewer's selection, and
 * then ShowFound shows or hides the not-found label and repaints. FSearched keeps the last text
 * sent to the viewer, which lets Step tell a new search from a continued one.
 */
using System;
using System.Windows.Forms;
using Zalnovel.Controls.LogViewer.Properties;

namespace Zalnovel.Controls.LogViewer
{
    /// <summary>
    /// Hosts a LogViewer with its scroll bars, a search bar (Ctrl+F) and a context menu.
    /// </summary>
    public class ScrollableViewer : UserControl
    {
        private readonly LogViewer FViewer = new LogViewer { Dock = DockStyle.Fill };
        private readonly VScrollBar FVerticalScrollBar = new VScrollBar { Dock = DockStyle.Right, Enabled = false };
        private readonly HScrollBar FHorizontalScrollBar = new HScrollBar { Dock = DockStyle.Bottom, Enabled = false };
        private readonly ToolStrip FSearchBar = new ToolStrip { Dock = DockStyle.Top, Visible = false, GripStyle = ToolStripGripStyle.Hidden };
        private readonly ToolStripTextBox FSearchText = new ToolStripTextBox();
        private readonly ToolStripLabel FNotFound = new ToolStripLabel(Resources.failed) { Visible = false };
        private readonly ContextMenuStrip FMenu = new ContextMenuStrip();
        /// <summary>
        /// Null until the first Find, so the first Step with text in the box runs a fresh search.
        /// </summary>
        private string FSearched;

        public ScrollableViewer()
        {
            FViewer.VerticalScrollBar = FVerticalScrollBar;
            FViewer.HorizontalScrollBar = FHorizontalScrollBar;
            FViewer.MouseDoubleClick += (s, e) => { if (ItemDoubleClick != null) ItemDoubleClick(); };
            FViewer.ShowSearch += (s, e) => { FSearchBar.Visible = true; FSearchText.Focus(); };
            FViewer.ContextMenuStrip = FMenu;

            FSearchText.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) Find(); };
            FSearchBar.Items.Add(FSearchText);
            FSearchBar.Items.Add(new ToolStripButton("Следующее", Resources.down, (s, e) => Step(true)));
            FSearchBar.Items.Add(new ToolStripButton("Предыдущее", Resources.up, (s, e) => Step(false)));
            FSearchBar.Items.Add(FNotFound);
            FSearchBar.Items.Add(new ToolStripButton("Закрыть", Resources.close, (s, e) => FSearchBar.Visible = false) { Alignment = ToolStripItemAlignment.Right });

            FMenu.Items.Add("Копировать", Resources.copy, (s, e) => Clipboard.SetText(FViewer.GetSelectedText()));

            // The Fill viewer is added first because WinForms docks the last-added controls first,
            // which leaves the viewer the space the bars do not take.
            Controls.Add(FViewer);
            Controls.Add(FVerticalScrollBar);
            Controls.Add(FHorizontalScrollBar);
            Controls.Add(FSearchBar);
        }

        public LogViewer Viewer
        {
            get { return FViewer; }
        }

        /// <summary>Raised when a line is double-clicked; SelectedIndex is that line.</summary>
        public event Action ItemDoubleClick;

        public int SelectedIndex
        {
            get { return FViewer.SelectedIndex; }
        }

        public void AddSeparator()
        {
            FMenu.Items.Add(new ToolStripSeparator());
        }

        /// <summary>
        /// Items follow Copy in the order they are added.
        /// </summary>
        public void AddMenuItem(string caption, EventHandler handler)
        {
            FMenu.Items.Add(caption, null, handler);
        }

        private void Find()
        {
            // On an empty log or an empty box, FSearched is left as it was.
            if (FViewer.RecordsCount == 0 || FSearchText.Text.Length == 0) return;
            FSearched = FSearchText.Text;
            FViewer.SetWordToFind(FSearched);
            ShowFound();
        }

        private void Step(bool next)
        {
            // Edited text restarts the search rather than stepping on from the old match.
            if (FSearchText.Text != FSearched)
            {
                Find();
                return;
            }
            if (next) FViewer.GoToNextWordInstance();
            else FViewer.GoToPrevWordInstance();
            ShowFound();
        }

        /// <summary>The "not found" mark shows when the search ran past the last line.</summary>
        private void ShowFound()
        {
            // With 10 records, a SelectedIndex of 10 means no match was found.
            var found = FViewer.SelectedIndex < FViewer.RecordsCount;
            FNotFound.Visible = !found;
            if (found) FViewer.ShowCaret();
            // Repaints in both cases so the new selection state is drawn.
            FViewer.Invalidate();
        }
    }
}
