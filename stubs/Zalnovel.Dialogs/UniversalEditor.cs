// Stand-in for the maker's Zalnovel.Dialogs library: a tree of "key - value" rows, one per descriptor line, that edits a meta-text tree in place (010 SettingsView, 017 BuildConfiguration).
using System.Collections.Generic;
using System.Windows.Controls;
using Zalnovel.Model;

namespace Zalnovel.Dialogs
{
    public class UniversalEditor : TreeView
    {
        private readonly List<Label> FLabels = new List<Label>();
        private double FEditorsDistance = 200;

        /// <summary>
        /// Width of the key column, where the value editors start.
        /// </summary>
        public double EditorsDistance
        {
            get { return FEditorsDistance; }
            set
            {
                FEditorsDistance = value;
                foreach (var label in FLabels) label.Width = value;
            }
        }

        /// <summary>
        /// Each descriptor line "Key : description" (or "Key ; description") edits the value of
        /// data's node Key, created when missing; its children edit that node's children.
        /// </summary>
        public void Edit(MetaTextLine data, MetaTextLine descriptor)
        {
            Items.Clear();
            FLabels.Clear();
            Fill(Items, data, descriptor);
        }

        private void Fill(ItemCollection items, MetaTextLine data, MetaTextLine descriptor)
        {
            foreach (var field in descriptor.Nodes)
            {
                var node = data.QueryOrCreateNode(field.Key);
                var label = new Label { Content = field.Key, Width = FEditorsDistance, ToolTip = field.Value.Substring(field.DividerPosition).TrimStart(':', ';', '|').Trim() };
                var box = new TextBox { Text = node.KeyValue, MinWidth = 200 };
                box.TextChanged += (s, e) => node.KeyValue = box.Text;
                var row = new DockPanel();
                row.Children.Add(label);
                row.Children.Add(box);
                var item = new TreeViewItem { Header = row, IsExpanded = true };
                Fill(item.Items, node, field);
                items.Add(item);
            }
        }
    }
}
