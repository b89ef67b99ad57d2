/*
 * Attribute form that binds a member to a keyed value under the root's child at the given index,
 * with no inspection.
 */
using System;

namespace Zalnovel.Model
{
	public class SubKeyValueByIndexSelectorAttribute : MetaTextSelectAttribute
	{
		public SubKeyValueByIndexSelectorAttribute(int index, String key)
			: base(new SubKeyValueByIndexSelector(index, key))
		{
		}
	}
}
