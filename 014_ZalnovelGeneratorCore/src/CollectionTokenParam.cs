/*
 * Pairs a collection name with the token list of its entry section.
 */
using System.Collections.Generic;

namespace Zalnovel.Generator.Core
{
    public class CollectionTokenParam
    {
        public string CollectionName { get; set; }

        public LinkedList<Token> CollectionEntrySection { get; set; }
    }
}
