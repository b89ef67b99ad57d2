/*
 * Shows requirement groups as a WPF tree that mirrors a folder hierarchy. Each folder becomes a
 * group node. When the folder holds a requirements.utx file, that file's Group value becomes the
 * header, and each child of its Requirements node becomes a leaf keyed as Prefix-Key, which is
 * also registered through WorkspaceData.AddRequirement. FRequirements maps group file paths and
 * requirement keys to their nodes, and a FileSystemWatcher on *.utx uses that map to rebuild a
 * changed group on the UI thread. Menu handlers act on the selected node's Tag: a group node
 * carries its requirements.utx path, and a leaf carries its requirement key. As an
 * ISearchableContainer, the tree lets a search panel match and select leaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnovel.Ide.Core;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.RequirementsManagement.Dialogs;
using Zalnovel.Ide.Plugins.RequirementsManagement.Actions;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Platform;

namespace Zalnovel.Ide.Plugins.RequirementsManagement
{

    /// <summary>
    /// Header object of every leaf node; Match reads its Key and Caption.
    /// </summary>
    public class RequirementView
    {
        private string r;
        private string t;
        public string Key { get { return r; } set { r = value; } }
        public string Caption { get { return t; } set { t = value; } }
    }

    public partial class RequirementsTree : ISearchableContainer
    {
        /// <summary>
        /// Group nodes are stored under folder\requirements.utx and leaves under their Prefix-Key
        /// string, both in this one map. On a reload, entries are overwritten, never removed.
        /// </summary>
        readonly Dictionary<string, TreeViewItem> FRequirements = new Dictionary<string, TreeViewItem>();
        private FileSystemWatcher FWatcherRequirements;
        private IIdeController FController;

        /// <summary>
        /// While true, RequestBringIntoView events are marked handled, so the tree does not scroll
        /// on its own; Select clears the flag while it scrolls.
        /// </summary>
        private bool FLockAutoScroll = true;

        public RequirementsTree()
        {
            InitializeComponent();

            // Sorts only the top-level items, by Header, in ascending order.
            trProducts.Items.SortDescriptions.Clear();
            trProducts.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Header", System.ComponentModel.ListSortDirection.Ascending));

            pnSearch.LinkedContainer = this; 
        }

        /// <summary>
        /// Builds the node for one folder and then recurses into its subfolders. A missing folder
        /// adds nothing. A group's Tag is always folder\requirements.utx, even when that file does
        /// not exist.
        /// </summary>
        public void LoadRequirements(ItemCollection nodes, string folder)
        {
            if (!Directory.Exists(folder)) return;

            var node = new TreeViewItem();
            if (File.Exists(folder + "\\requirements.utx"))
            {
                var md = MetaTextParser.ParseFile(folder + "\\requirements.utx", Terminator.Instance);
                var node1 = md.QueryNode("Group");
                // Without a Group entry, the header falls back to the full folder path.
                if (node1 == null)
                {
                    node.Header = folder;
                } else
                    node.Header = node1.KeyValue;

                node.HeaderTemplate = (DataTemplate)trProducts.Resources["RqGroupTemplate"];
                node.Tag = folder + "\\requirements.utx";
                FRequirements[folder + "\\requirements.utx"] = node;

                var prefix = md.QueryNode("Prefix");
                var requirements = md.QueryNode("Requirements");
                // A group file lacking either Prefix or Requirements shows no leaves.
                if (prefix != null && requirements != null)
                {
                    foreach (var child in requirements.Nodes)
                    {
                        var item = new TreeViewItem();

                        // With prefix "RQ" and child key "12", the key is "RQ-12". The same key in
                        // another group overwrites the earlier map entry.
                        var rqKey = prefix.KeyValue + "-" + child.Key;
                        FRequirements[rqKey] = item;
                        WorkspaceData.AddRequirement(rqKey, child.KeyValue);

                        item.Header = new RequirementView() { Key = rqKey, Caption = child.KeyValue };
                        item.Tag = rqKey;
                        node.Items.Add(item);

                        item.HeaderTemplate = (DataTemplate)trProducts.Resources["RqTemplate"];
                    }
                }
            }
            else
            {
                node.Header = folder;
                node.HeaderTemplate = (DataTemplate)trProducts.Resources["RqGroupTemplate"];
                node.Tag = folder + "\\requirements.utx";
                FRequirements[folder + "\\requirements.utx"] = node;
            }

            // The node is added before the recursion so that subfolder groups nest under it.
            nodes.Add(node);

            foreach (var group in Directory.EnumerateDirectories(folder))
            {
                // A node is expanded only if it has at least one subfolder.
                node.IsExpanded = true;
                LoadRequirements(node.Items, group);
            }
        }

        /// <summary>
        /// Only the subfolders of p become top-level nodes; a requirements.utx directly inside p is
        /// not shown. The watcher is created on the first call only.
        /// </summary>
        public void LoadRequirements(string p, IIdeController controller)
        {
            FController = controller;

            // Clears the visible tree but not FRequirements.
            trProducts.Items.Clear();
            if (FWatcherRequirements == null)
            {
                FWatcherRequirements = new FileSystemWatcher(p, "*.utx");
                FWatcherRequirements.Changed += FWatcherRequirements_Changed;
                FWatcherRequirements.EnableRaisingEvents = true;
                // Watches subdirectories as well, so nested group files raise Changed events.
                FWatcherRequirements.IncludeSubdirectories = true;
            }

            foreach (var folder in Directory.EnumerateDirectories(p))
            {
                LoadRequirements(trProducts.Items, folder);
            }

            trProducts.Items.Refresh();
        }

        /// <summary>
        /// Watcher events arrive off the UI thread. Dispatcher.Invoke re-enters this method
        /// synchronously on the dispatcher thread before any tree node is touched.
        /// </summary>
        private void FWatcherRequirements_Changed(object sender, FileSystemEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                TreeViewItem node;
                // Удаляем полностью группу и перезагружаем ее
                if (FRequirements.TryGetValue(e.FullPath, out node))
                {
                    node.Items.Clear();
                    // The expansion state is saved here and restored below on the replacement
                    // node.
                    var lLast = node.IsExpanded;

                    var parentNode = node.Parent as TreeViewItem;
                    if (parentNode != null)
                    {
                        var nodes = parentNode.Items;
                        nodes.Remove(node);
                        LoadRequirements(nodes, System.IO.Path.GetDirectoryName(e.FullPath));
                    }
                    else
                    {
                        trProducts.Items.Remove(node);
                        LoadRequirements(trProducts.Items, System.IO.Path.GetDirectoryName(e.FullPath));
                    }

                    // The lookup now returns the new node, because LoadRequirements rewrote the
                    // map entry for this path.
                    if (FRequirements.TryGetValue(e.FullPath, out node))
                    {
                        node.IsExpanded = lLast;
                    }
                }
                else
                {
                    // For an unknown file, the parent folder's group node is looked up. If it is
                    // not in the map, for example at the top level, nothing is loaded.
                    var lParent = GetParentGroupPath(e.FullPath);
                    if (FRequirements.TryGetValue(lParent, out node))
                    {
                        LoadRequirements(node.Items, System.IO.Path.GetDirectoryName(e.FullPath));
                    }
                }

                trProducts.Items.Refresh();
            }
            else
            {
                Dispatcher.Invoke(new Action<Object, FileSystemEventArgs>(FWatcherRequirements_Changed), sender, e);
            }
        }

        /// <summary>
        /// For example, C:\R\A\B\requirements.utx gives C:\R\A\B, then C:\R\A, and returns
        /// C:\R\A\requirements.utx.
        /// </summary>
        private static string GetParentGroupPath(string p)
        {
            var p2 = System.IO.Path.GetDirectoryName(p);
            var p1 = System.IO.Path.GetDirectoryName(p2);
            return System.IO.Path.Combine(p1, System.IO.Path.GetFileName(p));
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the event handled stops the ScrollViewer from scrolling to the item.
            e.Handled = FLockAutoScroll;
        }
        
        /// <summary>
        /// Creates a subfolder and an index file beside the selected group's file. The tree is not
        /// changed here; only the watcher handler adds nodes.
        /// </summary>
        private void AddRequirementGroupClick(object sender, RoutedEventArgs e)
        {
            var node = trProducts.SelectedItem as TreeViewItem;
            if (node == null)
                return;

            var nodeTag = node.Tag as string;
            var lEditor = new AddRequirementsGroup();
            var lGroup = lEditor.ShowDialog<RequirementsDescriptor>();
            if (lGroup != null)
            {
                var folder = Path.GetDirectoryName(nodeTag);
        
                Directory.CreateDirectory(folder + "\\" + lGroup.Name);
                TemplateGenerator.CreateRequirementsIndex(folder + "\\" + lGroup.Name, lGroup.Name, lGroup.Group, lGroup.Prefix);
            }
        }

        private void AddRequirementClick(object sender, RoutedEventArgs e)
        {
            var node = trProducts.SelectedItem as TreeViewItem;
            if (node == null)
                return;

            // The group file path is passed to the dialog, which loads and then stores the group.
            var nodeTag = (string)node.Tag;
            var lEditor = new AddRequirement();
            lEditor.SetGroup(nodeTag);
            if (lEditor.ShowDialog() == true)
            {
                lEditor.StoreGroup(nodeTag);
            }
        }
        
        private void EditRequirementGroupClick(object sender, RoutedEventArgs e)
        {
            var node = trProducts.SelectedItem as TreeViewItem;
            if (node == null)
                return;

            var nodeTag = (string)node.Tag;
            Edit(nodeTag);
        }

        private void Edit(string group)
        {
            // Opens the file as an IDE document using the Editor factory.
            FController.AddDocument(group, EditorFactory<Editor>.Instance);
        }

        private void CopyLinkClick(object sender, RoutedEventArgs e)
        {
            var node = trProducts.SelectedItem as TreeViewItem;
            if (node == null)
                return;

            // Copies the group path for a group node or the requirement key for a leaf.
            ThreadSafeClipboard.SetText((string)node.Tag);
        }

        private void UploadRequirementsGroupClick(object sender, RoutedEventArgs e)
        {
            var node = trProducts.SelectedItem as TreeViewItem;
            if (node == null)
                return;

            var nodeTag = (string)node.Tag;

            // Re-reads the file and queues one background upload per requirement, building keys as
            // LoadRequirements does.
            var lGroup = MetaTextParser.ParseFile(nodeTag, Terminator.Instance);
            var prefix = lGroup.QueryNode("Prefix");
            var requirements = lGroup.QueryNode("Requirements");
            if (prefix != null && requirements != null)
            {
                foreach (var child in requirements.Nodes)
                {
                    var rqKey = prefix.KeyValue + "-" + child.Key;
                    var lUpload = new UploadRequirementAction(nodeTag, rqKey, FController);
                    FController.AddBackgroundAction(lUpload);
                }
            }
        }
                
        private void EditRequirementClick(object sender, RoutedEventArgs e)
        {
            var node = trProducts.SelectedItem as TreeViewItem;
            if (node == null)
                return;

            // The parent group's Tag is its requirements.utx path; a node with no TreeViewItem
            // parent gives "".
            var lFolder = DetectParentGroup(node.Parent as TreeViewItem);
            EditRequirement(lFolder, (string)node.Tag);
        }

        static void EditRequirement(string group, string requirement)
        {
            var lEditor = new AddRequirement();
            lEditor.SetGroup(group, requirement);
            if (lEditor.ShowDialog() == true)
            {
                lEditor.StoreGroup(group);
            }
        }

        private static string DetectParentGroup(FrameworkElement item)
        {
            if (item == null)
                return "";
            return (string)item.Tag;
        }

        private void UploadRequirementClick(object sender, RoutedEventArgs e)
        {
            var node = trProducts.SelectedItem as TreeViewItem;
            if (node == null)
                return;

            var rqKey = (string)node.Tag;
            var rqParentGroup = DetectParentGroup(node.Parent as TreeViewItem);
            var lUpload = new UploadRequirementAction(rqParentGroup, rqKey, FController);
            FController.AddBackgroundAction(lUpload);
        }

        private void trProducts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var node = trProducts.SelectedItem as TreeViewItem;
            if (node == null)
                return;
            // A group whose file exists opens in the editor. Any other node, including a group
            // without a file, goes to the requirement dialog with its parent group.
            var group = (string)node.Tag;
            if (File.Exists(group))
                Edit(group);
            else
            {
                group = DetectParentGroup(node.Parent as TreeViewItem);
                EditRequirement(group, (string)node.Tag);
            }
        }

        #region ISearchableContainer Members

        /// <summary>
        /// An exact search matches equality or the pattern followed by a space: "RQ-1" matches
        /// "RQ-1 draft" but not "RQ-12". A loose search matches any substring. Both compare
        /// case-sensitively.
        /// </summary>
        public bool Match(RequirementView item, bool isExact, string pattern)
        {
            if (isExact)
            {
                if (item.Key == pattern || item.Key.StartsWith(pattern+" "))
                    return true;
                if (item.Caption == pattern || item.Caption.StartsWith(pattern + " "))
                    return true;
            }
            else
            {
                if (item.Key.Contains(pattern))
                    return true;
                if (item.Caption.Contains(pattern))
                    return true;
            }

            return false;
        }

        public bool Match(object item, bool isExact, string pattern)
        {
            // Group nodes do not carry a RequirementView header, so only leaves can match.
            var lItem = ((TreeViewItem)item).Header as RequirementView;
            return lItem != null && Match(lItem, isExact, pattern);
        }

        public void Select(object item)
        {
            // Unlocks auto-scroll so BringIntoView takes effect, then locks it again afterwards.
            FLockAutoScroll = false;
            var lItem = item as TreeViewItem;
            if (lItem != null)
            {
                lItem.IsSelected = true;
                lItem.BringIntoView();
            }
            FLockAutoScroll = true;
        }

        /// <summary>
        /// The search starts from the top-level tree items.
        /// </summary>
        public ItemCollection Items { get { return trProducts.Items; } }

        #endregion
    }
}
