/*
 * Keeps its own multi-row selection in each row's IsItemSelected property. Rows report left clicks
 * to Select, which either replaces the selection or, with Ctrl held after AllowMultiSelection,
 * toggles the clicked row. Select, SelectAll and GetSelectedItems all walk the rows depth-first
 * through Rows, so they reach only rows whose containers exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Zalnovel.Ide.Plugins.Emv
{
    /// <summary>
    /// A tree drawn as a table (style in Themes/Generic.xaml): rows of Node or TagValues, the first
    /// column indented by level. A click selects a row; after AllowMultiSelection Ctrl+click adds rows.
    /// </summary>
    public class TreeListViewEx : TreeView
    {
        /// <summary>
        /// False until AllowMultiSelection is called, and nothing in this class sets it back to
        /// false.
        /// </summary>
        private bool FMultiSelection;

        static TreeListViewEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewEx), new FrameworkPropertyMetadata(typeof(TreeListViewEx)));
        }

        public static void AllowMultiSelection(TreeListViewEx tree)
        {
            tree.FMultiSelection = true;
        }

        /// <summary>
        /// Every item gets a TreeListViewItemEx container, which is the type Rows and the click
        /// handling look for.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItemEx();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItemEx;
        }

        internal void Select(TreeListViewItemEx item)
        {
            var add = FMultiSelection && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            if (!add)
                foreach (var i in Rows(this))
                    i.IsItemSelected = false;
            // A plain click clears all rows and then sets this one to true. A Ctrl+click with
            // multi-selection leaves the other rows alone and flips this one, so clicking a
            // selected row deselects it.
            item.IsItemSelected = !add || !item.IsItemSelected;
        }

        /// <summary>
        /// The rows of the selection (their Header), in tree order.
        /// </summary>
        public IEnumerable<T> GetSelectedItems<T>() where T : class
        {
            // Rows whose Header is not a T are dropped, and ToList fixes the result so later
            // clicks do not change it.
            return Rows(this).Where(i => i.IsItemSelected).Select(i => i.Header as T).Where(h => h != null).ToList();
        }

        public void SelectAll()
        {
            foreach (var i in Rows(this))
                i.IsItemSelected = true;
        }

        private static IEnumerable<TreeListViewItemEx> Rows(ItemsControl parent)
        {
            foreach (var o in parent.Items)
            {
                // A null container, as for an item not yet generated, skips that row and all of
                // its children.
                var item = o as TreeListViewItemEx ?? parent.ItemContainerGenerator.ContainerFromItem(o) as TreeListViewItemEx;
                if (item == null)
                    continue;
                yield return item;
                foreach (var child in Rows(item))
                    yield return child;
            }
        }
    }
}
