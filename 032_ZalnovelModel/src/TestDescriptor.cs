/*
 * Holds the description of one test. The attributes on its properties tell selectors where Id,
 * Name, Tags and Requirements come from in a meta text tree.
 */
using System.Collections.Generic;

namespace Zalnovel.Model
{
	public class TestDescriptor : IEntity
	{
		/// <summary>
		/// Both lists start empty, so HasRequirement works before anything fills them.
		/// </summary>
		public TestDescriptor()
		{
			Tags = new List<string>();
			Requirements = new List<string>();
		}

		/// <summary>
		/// Exact, case-sensitive match through List.Contains.
		/// </summary>
		public bool HasRequirement(string s)
		{
			return this.Requirements.Contains(s);
		}

		public string Configuration { get; set; }

		[KeyNameByIndexSelector(0)]
		public string Id { get; set; }


		[SubKeyValueByIndexSelector(0, "Tags")]
		public List<string> Tags { get; set; }
		[SubKeyValueByIndexSelector(0, "Requirements")]
		public List<string> Requirements { get; set; }

		[KeyValueByIndexSelector(0)]
		public string Name { get; set; }
		public MetaTextLine Variants { get; set; }

		public string Stage { get; set; }
	}
}
