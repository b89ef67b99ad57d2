// Stand-in for the FastColoredTextBox code-editor library: the find and replace window.
using System;
using System.Windows.Forms;

namespace Zalnovel.Controls.FastColoredTextBox
{
    /// <summary>
    /// Tool window kept on top that finds the typed text through the editor's FindNext; in replace
    /// mode it replaces a selection matching case-insensitively, or loops FindNext from the top
    /// inside one update batch.
    /// </summary>
    internal class FindForm : Form
    {
        private readonly FastColoredTextBox FTb;
        private readonly TextBox FFind = new TextBox(), FReplace = new TextBox();

        public FindForm(FastColoredTextBox tb, string findText, bool replace)
        {
            FTb = tb;
            Text = replace ? "Replace" : "Find";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new System.Drawing.Size(340, replace ? 100 : 40);
            FFind.SetBounds(8, 10, 220, 20);
            FFind.Text = findText;
            Controls.Add(FFind);
            AddButton("Find next", 10, (s, e) => FTb.FindNext(FFind.Text, true));
            if (!replace) return;
            FReplace.SetBounds(8, 40, 220, 20);
            Controls.Add(FReplace);
            AddButton("Replace", 40, (s, e) => Replace());
            AddButton("Replace all", 70, (s, e) => ReplaceAll());
        }

        private void AddButton(string caption, int top, EventHandler handler)
        {
            var b = new Button { Text = caption };
            b.SetBounds(236, top - 2, 96, 24);
            b.Click += handler;
            Controls.Add(b);
        }

        private void Replace()
        {
            if (string.Equals(FTb.SelectedText, FFind.Text, StringComparison.CurrentCultureIgnoreCase))
                FTb.InsertText(FReplace.Text);
            FTb.FindNext(FFind.Text, true);
        }

        private void ReplaceAll()
        {
            if (FFind.Text.Length == 0) return;
            FTb.BeginUpdate();
            FTb.Selection.Start = FTb.Selection.End = new Zalnovel.Model.Place(0, 0);
            while (FTb.FindNext(FFind.Text, false))
                FTb.InsertText(FReplace.Text, false);
            FTb.EndUpdate();
        }
    }
}
