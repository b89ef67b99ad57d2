/*
 * Attached property that, when set to true on a TreeViewItem, scrolls the item into view each time
 * it becomes selected. The workspace tree's auto-scroll is unlocked just for that scroll and
 * locked again afterwards.
 */
namespace Zalnovel.Ide.Plugins.WorkspaceManagement {
    using System.Windows;
    using System.Windows.Controls;

    public static class TreeViewItemBehavior {
        public static readonly DependencyProperty IsBroughtIntoViewWhenSelectedProperty =
            DependencyProperty.RegisterAttached(
                "IsBroughtIntoViewWhenSelected",
                typeof(bool),
                typeof(TreeViewItemBehavior),
                new UIPropertyMetadata(false, OnIsBroughtIntoViewWhenSelectedChanged));

        public static bool GetIsBroughtIntoViewWhenSelected(TreeViewItem treeViewItem) {
            return (bool)treeViewItem.GetValue(IsBroughtIntoViewWhenSelectedProperty);
        }

        public static void SetIsBroughtIntoViewWhenSelected(TreeViewItem treeViewItem, bool value) {
            treeViewItem.SetValue(IsBroughtIntoViewWhenSelectedProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting true again and again
        /// subscribes once. Setting false unsubscribes, and targets that are not a TreeViewItem are
        /// ignored.
        /// </summary>
        static void OnIsBroughtIntoViewWhenSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
            TreeViewItem item = depObj as TreeViewItem;
            if (item == null)
                return;

            if (e.NewValue is bool == false)
                return;

            if ((bool)e.NewValue)
                item.Selected += OnTreeViewItemSelected; else
                item.Selected -= OnTreeViewItemSelected;
        }

        static void OnTreeViewItemSelected(object sender, RoutedEventArgs e) {
            // Selected bubbles, so an ancestor that has the property also receives it. Using
            // OriginalSource scrolls the item that was actually selected, not the ancestor.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item != null) {
                // PlugIn.Instance must be set here, which means the plugin has been loaded.
                PlugIn.Instance.WorkspaceTree.UnlockAutoScroll();
                item.BringIntoView();
                PlugIn.Instance.WorkspaceTree.LockAutoScroll();
            }
        }
    }

}
