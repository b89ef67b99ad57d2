/*
 * Keeps descriptors of one kind keyed by generation number; adding a descriptor replaces any
 * earlier one with the same generation.
 */
using System.Collections.Generic;
using System.Linq;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class GenerationCollection<T> where T : Descriptor
	{
		public bool TryQueryDescriptor(int generation, out T descriptor)
		{
			// Generation 0 asks for the last entry the dictionary enumerates, and fails only when
			// the collection is empty.
			if(generation == 0)
			{
				if(FIndex.Count>0)
				{
					var pair = FIndex.Last();
					descriptor = pair.Value;
					return true;
				}
				else
				{
					descriptor = null;
					return false;
				}
			}
			else
			return FIndex.TryGetValue(generation, out descriptor);
		}

		private readonly Dictionary<int,T> FIndex = new Dictionary<int, T>();
		
		public void Add(T descriptor)
		{
			FIndex[descriptor.Generation] = descriptor;
		}

		
		public Dictionary<int, T>.ValueCollection Items
		{
			get
			{
				return FIndex.Values;
			}
		}
	}
}
