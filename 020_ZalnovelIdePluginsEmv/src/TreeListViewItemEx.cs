/*
 * Each row climbs to its TreeListViewEx and hands it left clicks, so the selection rules live in
 * the tree. Nested rows are created as this type too, so every level behaves the same way and
 * reports its depth through Level.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zalnovel.Ide.Plugins.Emv
{
    /// <summary>
    /// A row of TreeListViewEx; Level (0 for top rows) gives the indent of its first column.
    /// </summary>
    public class TreeListViewItemEx : TreeViewItem
    {
        public static readonly DependencyProperty IsItemSelectedProperty =
            DependencyProperty.Register("IsItemSelected", typeof(bool), typeof(TreeListViewItemEx));

        static TreeListViewItemEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItemEx), new FrameworkPropertyMetadata(typeof(TreeListViewItemEx)));
        }

        public bool IsItemSelected
        {
            get { return (bool)GetValue(IsItemSelectedProperty); }
            set { SetValue(IsItemSelectedProperty, value); }
        }

        public int Level
        {
            get
            {
                // Recomputed on each read by climbing the containers. A top row's container is the
                // tree itself, which gives 0; its child gives 1 and a grandchild gives 2.
                var parent = ItemsControlFromItemContainer(this) as TreeListViewItemEx;
                return parent == null ? 0 : parent.Level + 1;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItemEx();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItemEx;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                ItemsControl parent = this;
                // A nested row's container is its parent row, so the loop climbs row by row up to
                // the tree. A row not attached to a tree ends at null and selects nothing.
                while (parent != null && !(parent is TreeListViewEx))
                    parent = ItemsControlFromItemContainer(parent);
                var tree = parent as TreeListViewEx;
                if (tree != null)
                    tree.Select(this);
            }
            // The base handler still runs after Select, whether or not a tree was found.
            base.OnMouseLeftButtonDown(e);
        }
    }
}
