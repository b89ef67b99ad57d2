/*
 * Holds a list's item template and divider plus the ordered names of its collections. Names are
 * only appended and are read back by index, which throws outside 0 to CollectionsCount - 1.
 */
using System.Collections.Generic;

namespace Zalnovel.Generator.Core
{
    public class ListTokenParam
    {
        private readonly List<string> FCollections = new List<string>();

        public string Divider { get; set; }

        public LinkedList<Token> ItemTemplate { get; set; }

        public int CollectionsCount
        {
            get { return FCollections.Count; }
        }

        public void AddCollection(string name)
        {
            FCollections.Add(name);
        }

        public string QueryCollectionAt(int index)
        {
            return FCollections[index];
        }
    }
}
