/*
 * Indexes descriptors on two levels, first by goal string and then by generation through one
 * GenerationCollection per goal, which is created on the first add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class Hive<T> where T : Descriptor
	{
		public Hive(){}
		public Hive(T descriptor)
		{
			Add(descriptor);
		}
		
		public bool TryQueryDescriptor(string goal, int generation, out T descriptor)
		{
			GenerationCollection<T> coll;
			// A null or empty goal falls through to the last goal collection the dictionary
			// enumerates; an unknown goal returns false with a null descriptor.
			if(String.IsNullOrEmpty(goal))
			{
				if(FIndex.Count>0)
					return FIndex.Last().Value.TryQueryDescriptor(generation, out descriptor);
				else
				{
					descriptor = null;
					return false;
				}
			}
			else
			if(!FIndex.TryGetValue(goal, out coll))
			{
				descriptor = null;
				return false;
			}
			else
			return coll.TryQueryDescriptor(generation, out descriptor);
		}
		
		private readonly Dictionary<string,GenerationCollection<T>> FIndex = new Dictionary<string, GenerationCollection<T>>();
		
		public void Add(T descriptor)
		{
			GenerationCollection<T> coll;
			// The key is the descriptor's own Goal, so a null Goal makes Dictionary.TryGetValue
			// throw.
			var hasColl = FIndex.TryGetValue(descriptor.Goal, out coll);
			if (!hasColl)
			{
				coll = new GenerationCollection<T>();
				FIndex.Add(descriptor.Goal,coll);
			}
			coll.Add(descriptor);
		}


		/// <summary>
		/// Here the caller's id replaces the descriptor's Goal as the outer key.
		/// </summary>
		public void Add(string id, T descriptor)
		{
			GenerationCollection<T> coll;
			if (!FIndex.TryGetValue(id, out coll))
			{
				coll = new GenerationCollection<T>();
				FIndex.Add(id, coll);
			}
			coll.Add(descriptor);
		}

		public bool Contains(string id)
		{
			return FIndex.ContainsKey(id);
		}

		public bool NotEmpty()
		{
			return FIndex.Count != 0;
		}

		public Dictionary<string, GenerationCollection<T>>.Enumerator GetEnumerator()
		{
			return FIndex.GetEnumerator();
		}
	}
}
