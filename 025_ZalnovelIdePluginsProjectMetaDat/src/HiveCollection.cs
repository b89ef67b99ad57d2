/*
 * Indexes Descriptor items by id, grouping items that share an id into one Hive<T>. Query finds
 * the hive, then asks it for the descriptor that matches a goal and generation; it returns null
 * when either lookup fails.
 */
using System.Collections.Generic;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Core;
using Zalnovel.Model;
using Zalnovel.Ai.Validator;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
    public class HiveCollection<T> where T:Descriptor
    {
        /// <summary>
        /// This field is static, so every HiveCollection with the same T shares one index. Add
        /// through one instance is visible to all instances, and Clear on any instance empties it
        /// for all.
        /// </summary>
        private static readonly Dictionary<string,Hive<T>> FIndex = new Dictionary<string, Hive<T>>();

        public void Add(string id, T item)
        {
            Hive<T> h;
            if (FIndex.TryGetValue(id, out h))
                h.Add(item);
            else FIndex.Add(id, new Hive<T>(item));
        }

        public T Query(string s, string goal = "", int generation = 0)
        {
            Hive<T> h;
            if (!FIndex.TryGetValue(s, out h)) return null;
            T x;
            return !h.TryQueryDescriptor(goal, generation, out x) ? null : x;
        }

        public Hive<T> QueryHive(string s)
        {
            Hive<T> h;
            return !FIndex.TryGetValue(s, out h) ? null : h;
        }

        public void Clear()
        {
            FIndex.Clear();
        }

        public Dictionary<string,Hive<T>>.Enumerator GetEnumerator()
        {
            return FIndex.GetEnumerator();
        }
    }
}
