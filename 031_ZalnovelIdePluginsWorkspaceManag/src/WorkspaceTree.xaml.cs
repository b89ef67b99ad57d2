/*
 * Code-behind for a WPF tree that shows WorkspaceData.Nodes and acts on the selected workspace
 * item. Its context-menu handlers copy the item's path, title or command line, delete it from
 * disk, open it through the shell, or pass it to WorkspaceData or the project metadata plugin. As
 * the search panel's container, it matches item titles against a pattern and selects hits. Load
 * must run before the tree shows anything or search works. FLockAutoScroll suppresses the tree's
 * own scrolling except while Select brings a found item into view.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;

namespace Zalnovel.Ide.Plugins.WorkspaceManagement
{
    public partial class WorkspaceTree : ISearchableContainer
    {
        /// <summary>
        /// While true, every RequestBringIntoView raised by a tree item is marked handled, so the
        /// tree does not scroll on its own; Select clears it only for the duration of its own call.
        /// </summary>
        bool FLockAutoScroll = true;
        /// <summary>
        /// Item most recently chosen through Select; its selection is cleared on the next left
        /// mouse press in the tree.
        /// </summary>
        IWorkspaceItem FSelected;

        public WorkspaceTree()
        {
            InitializeComponent();
        }

        internal void Load()
        {
            trWorkspace.ItemsSource = WorkspaceData.Nodes;
            pnSearch.LinkedContainer = this;
            // The strategy is pointed back at this container so the search panel can call Match
            // and Select here.
            pnSearch.SearchStrategy = new WorkspaceSearchStrategy();
            pnSearch.SearchStrategy.LinkedContainer = this;
        }

        void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = FLockAutoScroll;
        }

        public void UnlockAutoScroll()
        {
            FLockAutoScroll = false;
        }

        public void LockAutoScroll()
        {
            FLockAutoScroll = true;
        }

        void EditItemClick(object sender, RoutedEventArgs e)
        {
            OpenForEditing();
        }

        void CopyPathClick(object sender, RoutedEventArgs e)
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;

            if (null == item)
                return;

            Clipboard.SetText(item.Path);
        }

        void CopyItemNameClick(object sender, RoutedEventArgs e)
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;

            if (null == item)
                return;

            Clipboard.SetText(item.Title);
        }

        void CopyCommandLineClick(object sender, RoutedEventArgs e)
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;

            if (null == item)
                return;

            Clipboard.SetText(item.QueryCommandLine());
        }

        void DeleteClick(object sender, RoutedEventArgs e)
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;
            if (null == item)
                return;

            // Deletion continues only if the user answers Yes to the confirmation prompt.
            if (MessageBoxResult.Yes != MessageBox.Show("Вы уверены, что хотите удалить " + item.Path + "?", "MicroKernel IDE", MessageBoxButton.YesNo))
                return;

            // Nothing happens when the path is neither a file nor a directory. Directory.Delete
            // with the recursive flag removes the directory together with its contents.
            if (File.Exists(item.Path))
                File.Delete(item.Path);
            else if (Directory.Exists(item.Path))
                Directory.Delete(item.Path, true);
        }

        void BrowseClick(object sender, RoutedEventArgs e)
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;

            if (null == item)
                return;

            // Process.Start with a bare path lets the shell open the file or folder with its
            // associated program; any exception is swallowed, so the user sees no error.
            try
            {
                System.Diagnostics.Process.Start(item.Path);
            }
            catch (Exception)
            {
            }
        }

        void RunClick(object sender, RoutedEventArgs e)
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;
            if (null != item)
                WorkspaceData.Execute(item);
        }

        void ResetStatusClick(object sender, RoutedEventArgs e)
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;
            if (null != item)
                WorkspaceData.ResetStatus(item);
        }

        void RunFailedClick(object sender, RoutedEventArgs e)
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;
            if (null != item)
                WorkspaceData.ExecuteNotExecuted(item);
        }

        void UpdateClick(object sender, RoutedEventArgs e)
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;
            // Update and Commit receive only the item's path and hand it to the project metadata
            // plugin's shared instance.
            if (null != item)
                ProjectMetaData.PlugIn.Instance.Update(item.Path);
        }

        void CommitClick(object sender, RoutedEventArgs e)
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;
            if (null != item)
                ProjectMetaData.PlugIn.Instance.Commit(item.Path);
        }

        void OpenForEditing()
        {
            IWorkspaceItem item = trWorkspace.SelectedValue as IWorkspaceItem;
            if (null != item)
                WorkspaceData.ExecuteOpenForEditing(item);
        }

        void TrWorkspace_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenForEditing();
        }

        #region ISearchableContainer Members

        /// <summary>
        /// Exact mode accepts a title equal to the pattern or one that starts with the pattern
        /// followed by a space; for pattern "Foo", "Foo" and "Foo bar" match but "Foobar" does not.
        /// Otherwise any case-sensitive substring matches.
        /// </summary>
        public bool Match(IWorkspaceItem item, bool isExact, string pattern)
        {
            if (isExact)
                return item.Title == pattern || item.Title.StartsWith(pattern + " ");
            else
                return item.Title.Contains(pattern);
        }

        public bool Match(object item, bool isExact, string pattern)
        {
            return Match(item as IWorkspaceItem, isExact, pattern);
        }

        public void Select(object item)
        {
            // Unlocked first so the BringIntoView below is not swallowed by the
            // RequestBringIntoView handler; relocked at the end.
            FLockAutoScroll = false;

            IWorkspaceItem wsItem = item as IWorkspaceItem;

            if (null != wsItem)
            {
                wsItem.IsSelected = true;
                // Ancestors are expanded so the selected item becomes visible in the tree.
                ExpandParents(wsItem);
                // The tree's own generator returns containers only for top-level items; for a
                // nested item tv is null, and the scroll step is skipped.
                TreeViewItem tv = trWorkspace.ItemContainerGenerator.ContainerFromItem(wsItem) as TreeViewItem;
                if (null != tv)
                    tv.BringIntoView();
                this.FSelected = wsItem;
            }

            FLockAutoScroll = true;
        }

        public ItemCollection Items
        {
            get
            {
                return trWorkspace.Items;
            }
        }

        [Obsolete]
        static void ExpandParents(IWorkspaceItem item)
        {
            if (null != item.Parent)
            {
                item.Parent.IsExpanded = true;
                ExpandParents(item.Parent);
            }
        }
        #endregion

        internal void BringIntoView(string filename)
        {
            // A null result from the lookup leaves the current selection untouched.
            IWorkspaceItem item = WorkspaceData.Select(filename);
            if (null != item)
                Select(item);
        }

        void TrWorkspace_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the programmatic selection before the click is handled, so the earlier hit
            // does not stay selected alongside the user's click.
            if (null != FSelected)
                FSelected.IsSelected = false;
        }
    }
}
