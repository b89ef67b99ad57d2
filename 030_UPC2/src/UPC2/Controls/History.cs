/*
 * Keeps a most-recent-first list of strings and binds it to a combo box. On validation the combo
 * brings typed text to the head of the list, swapping it with the old head if it is present or
 * inserting it otherwise, then refills its items. Choosing an entry also swaps it to the head.
 * SetHistory must supply the list before either handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace UPC2.Controls
{
    [DataContract(Name = "History", Namespace = "http://www.eldavel.ru")]
    public class History
    {
        [DataMember]
        public List<string> Items = new List<string>();

        /// <summary>
        /// Swaps two slots rather than moving one, so with [a, b, c] the call Swap(0, 2) gives [c,
        /// b, a].
        /// </summary>
        public void Swap(int index1, int index2)
        {
            if (index1 == index2) return;
            var t = Items[index1];
            Items[index1] = Items[index2];
            Items[index2] = t;
        }

        public void Insert(string item)
        {
            Items.Insert(0, item);
        }
    }

    class HistoryCombo : ComboBox
    {
        private History FHistory;

        public HistoryCombo()
        {
            SelectedIndexChanged += HistoryCombo_SelectedIndexChanged;
            Validated += HistoryCombo_Validated;
            Sorted = false;
        }

        private void HistoryCombo_Validated(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(Text)) return;
            if (FHistory.Items.Contains(Text))
            {
                var i = FHistory.Items.IndexOf(Text);
                if (i != 0)
                {
                    FHistory.Swap(0, i);
                }
                RebuildCombo();
            }
            else
            {
                FHistory.Insert(Text);
                RebuildCombo();
            }
        }

        private void HistoryCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is already the head, and -1 means nothing is selected.
            if (SelectedIndex <= 0) return;
            FHistory.Swap(0, SelectedIndex);
        }

        public void SetHistory(History h)
        {
            FHistory = h;
            RebuildCombo();
        }

        private void RebuildCombo(bool settext = true)
        {
            Items.Clear();
            foreach (var h in FHistory.Items)
            {
                Items.Add(h);
            }
            if (FHistory.Items.Count > 0 & settext) Text = FHistory.Items[0];
        }
    }
}
