// Stand-in for the maker's Zalnovel.Platform library: the name-alternation regex 018 and 028 call.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalnovel.Platform
{
    public static class RegexConstructor
    {
        /// <summary>
        /// Matches any of the names as a whole word, longest first; null when there are no names.
        /// </summary>
        public static Regex Create(IEnumerable<string> names)
        {
            var list = names.Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderByDescending(x => x.Length).Select(Regex.Escape).ToList();
            return list.Count == 0 ? null : new Regex(@"(?<!\w)(" + string.Join("|", list) + @")(?!\w)");
        }

        /// <summary>
        /// The names of entities of type T, as with Create.
        /// </summary>
        public static Regex Create<T>(IEnumerable<string> names)
        {
            return Create(names);
        }
    }
}
