/*
 * Describes a named tree node that holds a value and a parent. Its ordered list of child nodes can
 * be looked up by name or position, checked for a name, appended to, reordered, deleted from and
 * cleared.
 */
using System;
using System.Collections.Generic;

namespace Zalnovel.Model
{
	public interface INode<TValue, TInterface> : IEntity
	{
		TInterface Parent { get; }
		String Name { get; }
		TValue Value { get; }
		int NodesCount { get; }

		TInterface QueryNode(String index);
		bool IsNodeExists(String index);
		void AddNode(TInterface item);
		TInterface QueryNode(int i);
		IList<TInterface> Nodes { get; }

		int IndexOfNode(TInterface item);
		void SwapNodes(int x, int y);
		void MoveNodeTo(int item, int position);
		void DeleteNodeAt(int x);
		void ClearNodes();
	}
}
