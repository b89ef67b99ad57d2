using System;
using System.Text;

namespace Zalnovel.Core
{
    /// <summary>
    /// Recognises the value forms of meta text: variables "&lt;x&gt;", strings "\"x\"", links to the
    /// data pool "[a.b]", expressions (a variable or a "?x" pattern name), and byte-array literals.
    /// </summary>
    public static class MetaText
    {
        private static bool IsEnclosed(string s, char open, char close)
        {
            if (s == null) return false;
            s = s.Trim();
            return s.Length > 1 && s[0] == open && s[s.Length - 1] == close;
        }

        public static bool IsVariable(string s)
        {
            return IsEnclosed(s, '<', '>');
        }

        public static bool IsString(string s)
        {
            return IsEnclosed(s, '"', '"');
        }

        public static bool IsLink(string s)
        {
            return IsEnclosed(s, '[', ']');
        }

        public static bool IsExpression(string s)
        {
            return IsVariable(s) || (s != null && s.Trim().StartsWith("?", StringComparison.Ordinal));
        }

        /// <summary>
        /// "[a.b]" gives "a.b"; anything that is not a link is returned as it is.
        /// </summary>
        public static string UnwindLink(string s)
        {
            return IsLink(s) ? s.Trim().Substring(1, s.Trim().Length - 2) : s;
        }

        /// <summary>
        /// A byte-array literal such as "{0x9F, 0x02}" becomes "9F02"; other text is returned as it is.
        /// </summary>
        public static string ConvertArrayToHexString(this string s)
        {
            if (!IsEnclosed(s, '{', '}')) return s;
            var t = s.Trim();
            var result = new StringBuilder();
            foreach (var item in t.Substring(1, t.Length - 2).Split(','))
            {
                var b = item.Trim();
                if (b.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) b = b.Substring(2);
                result.Append(b.ToUpperInvariant());
            }
            return result.ToString();
        }
    }
}
