using System.Collections.Generic;
using Zalnovel.Core;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// One protocol of a protocol.utx file. Enumerations, flags and messages are kept per name and
	/// generation; each child of such an entry is a generation ("1 : 3") whose children are the
	/// items or arguments, or whose value "@link N" reuses generation N. Messages are named
	/// Protocol.Message, enumerations and flags Protocol.Name.
	/// </summary>
	public class ProtocolDescriptor : Descriptor
	{
		public string Path { get; set; }
		public string Namespace { get; private set; }
		public int ProtocolId { get; set; }
		/// <summary>
		/// The generations met in the file, in ascending order.
		/// </summary>
		public readonly List<int> Generations = new List<int>();
		public readonly Hive<MessageDescriptor> Messages = new Hive<MessageDescriptor>();
		public readonly Hive<EnumDescriptor> FEnumerations = new Hive<EnumDescriptor>();
		public readonly Hive<FlagDescriptor> FFlags = new Hive<FlagDescriptor>();

		public void LoadNamespace(MetaTextLine l)
		{
			if (l != null) Namespace = l.KeyValue;
		}

		public void LoadEnumerations(MetaTextLine l, ISet<string> names, HiveCollection<EnumDescriptor> index)
		{
			if (l == null) return;
			foreach (var e in l.Nodes)
				foreach (var g in e.Nodes)
				{
					var d = new EnumDescriptor { Name = Name + "." + e.Key, Goal = Goal, Generation = AddGeneration(g.Key) };
					EnumDescriptor linked;
					if (IsLink(g) && FEnumerations.TryQueryDescriptor(e.Key, LinkOf(g), out linked)) d.CopyItemsFrom(linked);
					d.Load(g, names);
					FEnumerations.Add(e.Key, d);
					index.Add(d.Name, d);
				}
		}

		public void LoadFlags(MetaTextLine l, ISet<string> names, HiveCollection<FlagDescriptor> index)
		{
			if (l == null) return;
			foreach (var f in l.Nodes)
				foreach (var g in f.Nodes)
				{
					var d = new FlagDescriptor { Name = Name + "." + f.Key, Goal = Goal, Generation = AddGeneration(g.Key) };
					FlagDescriptor linked;
					if (IsLink(g) && FFlags.TryQueryDescriptor(f.Key, LinkOf(g), out linked)) d.CopyItemsFrom(linked);
					d.Load(g, names);
					FFlags.Add(f.Key, d);
					index.Add(d.Name, d);
				}
		}

		/// <summary>
		/// A Priority child of a message is not a generation and is skipped.
		/// </summary>
		public void LoadMessages(MetaTextLine l, ISet<string> names)
		{
			if (l == null) return;
			foreach (var m in l.Nodes)
			{
				var name = Name + "." + m.Key;
				names.Add(name);
				foreach (var g in m.Nodes)
				{
					if (g.Key == "Priority") continue;
					var d = new MessageDescriptor(m, g) { Goal = Goal, ProtocolCode = ProtocolId, Code = ProjectInfrastructure.ToGeneration(m.KeyValue) };
					AddGeneration(g.Key);
					var linked = IsLink(g) ? m.QueryNode(LinkOf(g).ToString()) : null;
					if (linked != null) d.Load(linked);
					Messages.Add(name, d);
				}
			}
		}

		private int AddGeneration(string key)
		{
			var g = ProjectInfrastructure.ToGeneration(key, 1);
			if (!Generations.Contains(g))
			{
				Generations.Add(g);
				Generations.Sort();
			}
			return g;
		}

		private static bool IsLink(MetaTextLine g)
		{
			return g.KeyValue.StartsWith("@link");
		}

		private static int LinkOf(MetaTextLine g)
		{
			return ProjectInfrastructure.ToGeneration(g.KeyValue.Substring("@link".Length).Trim());
		}
	}
}
