/*
 * Shows a parsed text tree as a read-only WPF TreeView, which UpdateView rebuilds from a root line
 * with every item expanded. The other editor-view members return fixed values or do nothing. The
 * view never reports changes and never asks for validation, and it ignores saving, messages,
 * markers and regions.
 */
using System;
using System.Windows.Controls;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// Read-only tree of a manual test case, refreshed after each validation of its text.
	/// </summary>
	public class TestCaseViewer : UserControl, IIdeEditorView
	{
		private readonly TreeView FTree = new TreeView();

		public TestCaseViewer()
		{
			Content = FTree;
		}

		public void UpdateView(MetaTextLine root)
		{
			// Clearing first keeps repeated updates from stacking copies of the tree.
			FTree.Items.Clear();
			Fill(FTree.Items, root);
		}

		/// <summary>
		/// Recurses depth first: each node's children fill its item before the item joins the list.
		/// The root line itself gets no item, only its nodes.
		/// </summary>
		private static void Fill(ItemCollection items, MetaTextLine line)
		{
			foreach (var node in line.Nodes)
			{
				// A node with an empty value shows its key alone; otherwise it shows key and
				// value, e.g. "Steps: 3".
				var item = new TreeViewItem { Header = string.IsNullOrEmpty(node.KeyValue) ? node.Key : node.Key + ": " + node.KeyValue, IsExpanded = true };
				Fill(item.Items, node);
				items.Add(item);
			}
		}

		public string ViewName { get { return "Просмотр"; } }
		public bool IsChanged { get { return false; } set { } }
		public bool ValidationNeeded { get { return false; } }
		public IIdeEditor Editor { get; set; }
		public LayoutDocument Page { get; set; }
		public string FileName { get; set; }
		public event Action<bool> ModificationStateChanged;
		public event Action BeforeSave;
		public event Action AfterSave;
		public event Action CloseRequest;

		public bool CanClose()
		{
			return true;
		}

		public void ConnectObserver(IIdeObserver observer)
		{
		}

		public void Validate(IMetaTextLoggingStream log, bool force = false)
		{
		}

		public void Save()
		{
		}

		public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
		{
		}

		public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
		{
		}

		public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
		{
		}

		public void RegisterMarker(int line, string message)
		{
		}

		public void RegisterRegion(int line, string message)
		{
		}
	}
}
