/*
 * Search over WPF item trees. A strategy collects matching items from an ItemCollection into a
 * list of objects. Its linked container decides whether an item matches a pattern and selects the
 * item found.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Zalnovel.Ide.Core
{
    public interface ISearchStrategy
    {
        ISearchableContainer LinkedContainer { get; set; }
        List<object> Find(ItemCollection tree, string findNodeText, bool exactMatch);
    }

    public interface ISearchableContainer
    {
        bool Match(object item, bool isExact, string pattern);
        void Select(object item);
        ItemCollection Items { get; }
    }
}
