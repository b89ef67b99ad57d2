/*
 * Reads the value of a keyed child directly under the root line and converts it to the requested
 * type.
 */
using System;
using System.Collections.Generic;
using Zalnovel.Meta;

namespace Zalnovel.Model
{
	public class SubKeyValueSelector : IMetaTextSelector
	{
		public String Name { get; set; }
		public Inspection IsMandatory { get; set; }

		public Object Select(Type t, MetaTextLine root, IMetaTextLoggingStream reporter)
		{
			MetaTextLine line = root.QueryNode(Name);
			if (line != null)
				return MetaTextTypeConverter.Convert(t, line.KeyValue);

			// When the key is missing and the target is a List<T>, the result is an empty
			// List<string> instead of null, and the inspection is skipped.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return new List<string>();

			// Any other missing key reports the inspection, if one was given, against the root
			// line and returns null.
			if (IsMandatory != null)
			{
				reporter.RegisterMessage(MetaTextSelectionMode.Key, root, this.IsMandatory);
			}

			return null;
		}

		public SubKeyValueSelector(String name, Inspection ismandatory)
		{
			this.Name = name;
			this.IsMandatory = ismandatory;
		}

		public SubKeyValueSelector(String name)
		{
			this.Name = name;
		}
	}
}
