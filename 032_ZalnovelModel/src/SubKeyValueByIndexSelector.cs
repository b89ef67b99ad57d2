/*
 * Finds a keyed child beneath the root's child at a given position and converts that keyed child's
 * value to the requested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnovel.Meta;

namespace Zalnovel.Model
{

	public class SubKeyValueByIndexSelector : IMetaTextSelector
	{
		public int Index { get; set; }
		public String Name { get; set; }
		public Inspection IsMandatory { get; set; }

		public Object Select(Type t, MetaTextLine root, IMetaTextLoggingStream reporter)
		{
			// An out-of-range index skips the lookup and reports against the root itself; for
			// example, index 2 on a root with two children.
			if (Index < root.Nodes.Count)
			{
				MetaTextLine line = root.Nodes[Index].QueryNode(Name);
				if (line != null)
					return MetaTextTypeConverter.Convert(t, line.KeyValue);

				// When the key is missing and the target is a List<T>, the result is an empty
				// string list instead of null, and no inspection is reported.
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					return new List<string>();

				if (IsMandatory != null)
				{
					// The message points at the indexed child, where the key was expected.
					reporter.RegisterMessage(MetaTextSelectionMode.Key, root.Nodes[Index], this.IsMandatory);
				}

				return null;
			}

			if (IsMandatory != null)
			{
				reporter.RegisterMessage(MetaTextSelectionMode.Key, root, this.IsMandatory);
			}

			return null;
		}

		public SubKeyValueByIndexSelector(int index, String name, Inspection ismandatory)
		{
			this.Index = index;
			this.Name = name;
			this.IsMandatory = ismandatory;
		}

		public SubKeyValueByIndexSelector(int index, String name)
		{
			this.Index = index;
			this.Name = name;
		}
	}
}
