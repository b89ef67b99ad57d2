/*
 * Collects every node under a tree that the linked container says matches the search text, walking
 * depth-first so a parent comes before its own descendants. LinkedContainer must be set before
 * either Find is called.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Zalnovel.Ide.Core
{
	public class BaseSearchStrategy : ISearchStrategy
	{
		public ISearchableContainer LinkedContainer { get; set; }

		public List<TreeViewItem> Find(TreeViewItem motherNode, string findNodeText, bool exactMatch)
		{
			var res = new List<TreeViewItem>();
			// Each child is cast to TreeViewItem by the foreach, so a child of any other type
			// throws InvalidCastException.
			foreach (TreeViewItem node in motherNode.Items)
			{
				if(LinkedContainer.Match(node, exactMatch, findNodeText)) res.Add(node);
				res.AddRange(Find(node, findNodeText, exactMatch));
			}
			return res;
		}

		/// <summary>
		/// Entry point for a whole tree's root items, returning the hits as objects.
		/// </summary>
		public List<object> Find(ItemCollection tree, string findNodeText, bool exactMatch)
		{
			var res = new List<object>();
			foreach (TreeViewItem node in tree)
			{
				if (LinkedContainer.Match(node, exactMatch, findNodeText)) res.Add(node);
				res.AddRange(Find(node, findNodeText, exactMatch));
			}
			return res;
		}
	}
}
