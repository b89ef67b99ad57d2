// Stand-in for the FastColoredTextBox code-editor library: the autocomplete popup and its items.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Zalnovel.Model;

namespace Zalnovel.Controls.FastColoredTextBox
{
    public class AutocompleteItem
    {
        public AutocompleteItem()
        {
            ImageIndex = -1;
        }

        public AutocompleteItem(string text) : this()
        {
            Text = text;
        }

        public AutocompleteItem(string text, int imageIndex) : this(text)
        {
            ImageIndex = imageIndex;
        }

        public AutocompleteItem(string text, int imageIndex, string menuText, string toolTipTitle, string toolTipText) : this(text, imageIndex)
        {
            MenuText = menuText;
            ToolTipTitle = toolTipTitle;
            ToolTipText = toolTipText;
        }

        public string Text { get; set; }
        public int ImageIndex { get; set; }
        public string MenuText { get; set; }
        public string ToolTipTitle { get; set; }
        public string ToolTipText { get; set; }

        /// <summary>True when the item completes the typed fragment.</summary>
        public virtual bool Matches(string fragment)
        {
            return Text.StartsWith(fragment, StringComparison.CurrentCultureIgnoreCase) && Text != fragment;
        }

        /// <summary>Replaces the fragment, which the editor has selected, with the item.</summary>
        public virtual void Apply(FastColoredTextBox tb, string fragment)
        {
            tb.InsertText(Text);
        }

        public override string ToString()
        {
            return MenuText ?? Text;
        }
    }

    /// <summary>
    /// A snippet: "^" marks where the caret goes, and lines after the first take the indentation
    /// of the line it is inserted on.
    /// </summary>
    public class SnippetAutocompleteItem : AutocompleteItem
    {
        public SnippetAutocompleteItem(string snippet) : base(snippet.Replace("\r", ""))
        {
        }

        public override void Apply(FastColoredTextBox tb, string fragment)
        {
            var start = tb.Selection.Start;
            var indent = new string(' ', tb[start.Line].StartSpacesCount);
            var text = Text.Replace("\n", "\n" + indent);
            var caret = text.IndexOf('^');
            tb.InsertText(text.Replace("^", ""));
            if (caret < 0) return;
            var before = text.Substring(0, caret).Split('\n');
            var line = start.Line + before.Length - 1;
            var col = before.Length == 1 ? start.Column + caret : before[before.Length - 1].Length;
            tb.Selection.Start = tb.Selection.End = new Place(col, line);
        }

        public override string ToString()
        {
            return MenuText ?? Text.Replace("^", "").Split('\n')[0] + "...";
        }
    }

    /// <summary>An item that completes the part after the last dot of the fragment.</summary>
    public class MethodAutocompleteItem2 : AutocompleteItem
    {
        public MethodAutocompleteItem2(string text) : base(text)
        {
        }

        public override bool Matches(string fragment)
        {
            var i = fragment.LastIndexOf('.');
            return i >= 0 && base.Matches(fragment.Substring(i + 1));
        }

        public override void Apply(FastColoredTextBox tb, string fragment)
        {
            tb.InsertText(fragment.Substring(0, fragment.LastIndexOf('.') + 1) + Text);
        }
    }

    /// <summary>The list shown in the popup.</summary>
    public class AutocompleteListView : UserControl
    {
        private readonly ListView FList = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private List<AutocompleteItem> FItems = new List<AutocompleteItem>();

        internal AutocompleteListView(AutocompleteMenu menu)
        {
            Size = new Size(250, 150);
            FList.Columns.Add("", -2);
            FList.DoubleClick += (s, e) => menu.ApplySelected();
            Controls.Add(FList);
        }

        public ImageList ImageList
        {
            get { return FList.SmallImageList; }
            set { FList.SmallImageList = value; }
        }

        public void SetAutocompleteItems(IEnumerable<AutocompleteItem> items)
        {
            FItems = items.ToList();
        }

        internal int Filter(string fragment)
        {
            FList.BeginUpdate();
            FList.Items.Clear();
            foreach (var item in FItems.Where(i => i.Matches(fragment)))
                FList.Items.Add(new ListViewItem(item.ToString(), item.ImageIndex) { Tag = item, ToolTipText = item.ToolTipText });
            if (FList.Items.Count > 0) FList.Items[0].Selected = true;
            FList.Columns[0].Width = Width - 25;
            FList.EndUpdate();
            return FList.Items.Count;
        }

        internal AutocompleteItem SelectedItem
        {
            get { return FList.SelectedItems.Count > 0 ? (AutocompleteItem)FList.SelectedItems[0].Tag : null; }
        }

        internal void SelectNext(int shift)
        {
            if (FList.Items.Count == 0) return;
            var i = FList.SelectedIndices.Count > 0 ? FList.SelectedIndices[0] : 0;
            i = Math.Max(0, Math.Min(FList.Items.Count - 1, i + shift));
            FList.Items[i].Selected = true;
            FList.EnsureVisible(i);
        }
    }

    /// <summary>
    /// Popup that offers the items completing the fragment before the caret. It opens by itself
    /// while typing once the fragment is MinFragmentLength long; Up and Down move, Enter (and Tab
    /// when allowed) inserts, Escape closes. The list is a plain control laid over the editor's
    /// window, so the editor keeps the focus and the keys.
    /// </summary>
    public class AutocompleteMenu : Component
    {
        private readonly FastColoredTextBox FTb;
        private Range FFragment;

        public AutocompleteMenu(FastColoredTextBox tb)
        {
            FTb = tb;
            MinFragmentLength = 2;
            SearchPattern = @"[\w\.]";
            Items = new AutocompleteListView(this) { Visible = false, TabStop = false };
            tb.CharTyped += OnCharTyped;
            tb.KeyDown += OnEditorKeyDown;
            tb.MouseDown += OnEditorMouseDown;
        }

        public AutocompleteListView Items { get; private set; }
        public int MinFragmentLength { get; set; }
        public string SearchPattern { get; set; }
        public bool AllowTabKey { get; set; }
        public bool AllowMerge { get; set; }
        public bool BlockSelectionChanged { get; set; }
        public bool Visible { get { return Items.Visible; } }

        public ImageList ImageList
        {
            get { return Items.ImageList; }
            set { Items.ImageList = value; }
        }

        /// <summary>Opens the popup; forced opens it even for a short fragment.</summary>
        public void Show(bool forced)
        {
            var caret = FTb.Selection.End;
            var s = FTb[caret.Line].Text;
            var re = new Regex(SearchPattern);
            var start = caret.Column;
            while (start > 0 && re.IsMatch(s[start - 1].ToString())) start--;
            FFragment = new Range(FTb, new Place(start, caret.Line), caret);
            var fragment = FFragment.Text;
            var count = !forced && fragment.Length < MinFragmentLength ? 0 : Items.Filter(fragment);
            if (count == 0)
            {
                Close();
                return;
            }
            var maxHeight = Items.MaximumSize.Height > 0 ? Items.MaximumSize.Height : 300;
            Items.Size = new Size(Items.Width, Math.Min(maxHeight, count * 18 + 6));
            var host = FTb.TopLevelControl ?? FTb;
            if (Items.Parent != host) host.Controls.Add(Items);
            var p = FTb.PlaceToPoint(FFragment.Start);
            Items.Location = host.PointToClient(FTb.PointToScreen(new Point(p.X, p.Y + FTb.CharHeight)));
            Items.BringToFront();
            Items.Visible = true;
        }

        public void Close()
        {
            Items.Visible = false;
        }

        public void Clear()
        {
            Items.SetAutocompleteItems(new AutocompleteItem[0]);
            Close();
        }

        internal void ApplySelected()
        {
            var item = Items.SelectedItem;
            if (item == null || FFragment == null) return;
            var fragment = FFragment.Text;
            FTb.Selection = FFragment;
            item.Apply(FTb, fragment);
            Close();
            FTb.Focus();
        }

        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (!Visible) return;
            switch (e.KeyCode)
            {
                case Keys.Down: Items.SelectNext(1); break;
                case Keys.Up: Items.SelectNext(-1); break;
                case Keys.Enter: ApplySelected(); break;
                case Keys.Tab:
                    if (!AllowTabKey) return;
                    ApplySelected();
                    break;
                case Keys.Escape: Close(); break;
                default: return;
            }
            e.Handled = true;
        }

        private void OnCharTyped(object sender, EventArgs e)
        {
            Show(false);
        }

        private void OnEditorMouseDown(object sender, MouseEventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                FTb.CharTyped -= OnCharTyped;
                FTb.KeyDown -= OnEditorKeyDown;
                FTb.MouseDown -= OnEditorMouseDown;
                Items.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
