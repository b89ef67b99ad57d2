using System.Collections.Generic;
using Zalnovel.Core;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// A scheme: the schemes it uses, its module instances and its links ("from|role" to target).
	/// Load reads the names and instances; the scheme validator refills everything on each check.
	/// </summary>
	public class SchemeDescriptor : Descriptor
	{
		public readonly List<string> Using = new List<string>();
		public readonly List<SchemeItemDescriptor> Items = new List<SchemeItemDescriptor>();
		public readonly Dictionary<string, string> Links = new Dictionary<string, string>();

		public void Clear()
		{
			Using.Clear();
			Items.Clear();
			Links.Clear();
		}

		public bool HasItem(string name)
		{
			return Items.Exists(x => x.Name == name);
		}

		/// <summary>
		/// The scheme line is the first top-level line with an Instances child; a file without one
		/// gives an empty descriptor with no name.
		/// </summary>
		public static SchemeDescriptor Load(string file)
		{
			var res = new SchemeDescriptor();
			var txt = MetaTextParser.ParseFile(file, Terminator.Instance);
			if (txt == null) return res;
			foreach (var l in txt.Nodes)
			{
				var instances = l.QueryNode("Instances");
				if (instances == null) continue;
				res.Name = l.Key;
				var used = l.QueryNode("Using");
				if (used != null)
					foreach (var u in used.Nodes) res.Using.Add(u.Key);
				foreach (var n in instances.Nodes)
					res.Items.Add(new SchemeItemDescriptor { Name = n.Key, Line = n.Index, Module = n.KeyValue, Generation = ProjectInfrastructure.ToGeneration(n.GetSubkeyValue("Generation"), 1) });
				break;
			}
			return res;
		}
	}

	/// <summary>
	/// A module instance of a scheme and the line that declares it.
	/// </summary>
	public class SchemeItemDescriptor
	{
		public string Name { get; set; }
		public int Line { get; set; }
		public string Module { get; set; }
		public int Generation { get; set; }
	}
}
