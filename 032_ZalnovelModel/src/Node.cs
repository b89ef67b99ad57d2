/*
 * Generic base for named tree nodes that keeps children in two places: an ordered list and a
 * dictionary keyed by each child's Name. Adding, name-based removal, deleting by index and
 * clearing update both. Swapping and moving only reorder the list, which leaves name lookup
 * unaffected.
 */
using System.Collections.Generic;

namespace Zalnovel.Model
{
	public abstract class Node<TValue, TInterface>: INode<TValue, TInterface>, IEntity where TInterface: INode<TValue, TInterface>
    {
        public TInterface Parent { get; set; }
        protected readonly Dictionary<string, TInterface> FNodesIndex = new Dictionary<string, TInterface>();
        protected readonly List<TInterface> FNodes = new List<TInterface>();
		public int NodesCount { get { return FNodes.Count; } }

		public TInterface QueryNode(string index)
		{
			TInterface i;
			return FNodesIndex.TryGetValue(index, out i) ? i : default(TInterface);
		}

		public bool IsNodeExists(string index)
		{
			return FNodesIndex.ContainsKey(index);
		}

		/// <summary>
		/// The dictionary insert happens first, so a duplicate name throws before the list is
		/// touched.
		/// </summary>
		public void AddNode(TInterface item)
		{
			FNodesIndex.Add(item.Name, item);
			FNodes.Add(item);
		}

		public bool RemoveNode(TInterface item)
		{
			bool result = FNodes.Remove(item);
			FNodesIndex.Remove(item.Name);
			return result;
		}

		/// <summary>
		/// Returns false when no child has that name.
		/// </summary>
		public bool RemoveNode(string index)
		{
			TInterface item;
			if (FNodesIndex.TryGetValue(index, out item))
			{
				FNodesIndex.Remove(index);
				return FNodes.Remove(item);
			}
			return false;
		}

		public void RemoveNodes(IEnumerable<string> indexes)
		{
			foreach (string i in indexes)
				RemoveNode(i);
		}

		public void RemoveNodes(IEnumerable<TInterface> items)
		{
			foreach (TInterface i in items)
				RemoveNode(i);
		}

		/// <summary>
		/// An out-of-range index throws from the list.
		/// </summary>
		public TInterface QueryNode(int i)
		{
			return FNodes[i];
		}

		public IList<TInterface> Nodes
		{
			get { return FNodes; }
		}

		public int IndexOfNode(TInterface item)
		{
			return FNodes.IndexOf(item);
		}

		public void SwapNodes(int x, int y)
		{
			TInterface temp = FNodes[y];
			FNodes[y] = FNodes[x];
			FNodes[x] = temp;
		}

		/// <summary>
		/// Position counts in the list as it was before removal. With A,B,C,D, moving item 1 to
		/// position 3 removes B, shifts the position to 2, and gives A,C,B,D.
		/// </summary>
		public void MoveNodeTo(int item, int position)
		{
			TInterface temp = FNodes[item];
			FNodes.RemoveAt(item);
			if (position > item) position--;
			FNodes.Insert(position, temp);
		}

		public void DeleteNodeAt(int x)
		{
			TInterface temp = FNodes[x];
			FNodesIndex.Remove(temp.Name);
			FNodes.RemoveAt(x);
		}

		public void ClearNodes()
		{
			FNodes.Clear();
			FNodesIndex.Clear();
		}

		#region INode<TValue, TInterface> Members

		public abstract string Name { get; set; }

		public abstract TValue Value { get; set; }

		#endregion
	}
}
