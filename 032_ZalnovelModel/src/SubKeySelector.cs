/*
 * Selects the child line with a given key directly under the root line, and returns that line
 * itself rather than a converted value.
 */
using System;
using Zalnovel.Meta;

namespace Zalnovel.Model
{
	public class SubKeySelector : IMetaTextSelector
	{
		public String Name { get; set; }
		public Inspection IsMandatory { get; set; }

		public Object Select(Type t, MetaTextLine root, IMetaTextLoggingStream reporter)
		{
			MetaTextLine line = root.QueryNode(Name);
			if (line != null)
				return line;

			// When no child matches and an inspection is set, the inspection is reported against
			// the root's key; in either case the result is null.
			if (IsMandatory != null)
			{
				reporter.RegisterMessage(MetaTextSelectionMode.Key, root, this.IsMandatory);
			}

			return null;
		}

		public SubKeySelector(String name, Inspection ismandatory)
		{
			this.Name = name;
			this.IsMandatory = ismandatory;
		}

		/// <summary>
		/// Without an inspection, a missing key just returns null and reports nothing.
		/// </summary>
		public SubKeySelector(String name)
		{
			this.Name = name;
		}
	}
}
