/*
 * Keeps one Regex per pattern string: Match gets it through QueryExpression, which builds and
 * stores it on first use, then tests the data.
 */
using System.Text.RegularExpressions;

namespace Zalnovel.Meta
{
    using System.Collections.Generic;
    public static class RegexCache
    {
        private static readonly Dictionary<string, Regex> FExpressions = new Dictionary<string, Regex>();

        public static Regex QueryExpression(string expr)
        {
            Regex rex;
            // Keys compare by exact pattern text, so differently written patterns with the same
            // meaning get separate entries.
            if (!FExpressions.TryGetValue(expr, out rex))
            {
                rex = new Regex(expr);
                FExpressions.Add(expr,rex);
            }
            return rex;
        }

        public static bool Match(string expr, string data)
        {
            var rex = QueryExpression(expr);
            return rex.IsMatch(data);
        }

    }
}
