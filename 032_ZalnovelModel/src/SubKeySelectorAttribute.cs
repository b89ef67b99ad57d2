/*
 * Attribute form that attaches a SubKeySelector for the given key, with no inspection, to a
 * member.
 */
using System;

namespace Zalnovel.Model
{
	public class SubKeySelectorAttribute: MetaTextSelectAttribute
	{
		public SubKeySelectorAttribute(String name)
			: base(new SubKeySelector(name))
		{
		}
	}
}
