using System.Text.RegularExpressions;

namespace Zalnovel.Ide.Core
{
    /// <summary>
    /// Patterns TextEditorBase colours meta text with. Where a pattern has a "range" group and is
    /// applied without whole-match styling, only that group is coloured.
    /// </summary>
    public static class Expressions
    {
        /// <summary>The first ':' of a line outside quotes and angle brackets.</summary>
        public static readonly Regex DividerRegex1 = new Regex(@"^[^:;|""<]*(?<range>:)", RegexOptions.Compiled);

        /// <summary>The key: the text before the divider or comment, without the indentation.</summary>
        public static readonly Regex KeyName = new Regex(@"^\s*(?<range>[^\s:;|""<][^:;|""<]*?)\s*(?=[:;|]|$)", RegexOptions.Compiled);

        public static readonly Regex NumberRegex = new Regex(@"\b\d+(\.\d+)?\b", RegexOptions.Compiled);

        /// <summary>A double-quoted string with C# backslash escapes.</summary>
        public static readonly Regex SharpStringRegex = new Regex(@"""(\\.|[^""\\])*""", RegexOptions.Compiled);

        /// <summary>A ';' comment outside quotes, to the end of the line.</summary>
        public static readonly Regex CommentRegex1 = new Regex(@"(?<=^[^""]*(""[^""]*""[^""]*)*);.*$", RegexOptions.Compiled);

        /// <summary>An annotation line, which starts with '|' and which the parser leaves out of the tree.</summary>
        public static readonly Regex CommentRegex2 = new Regex(@"^\s*\|.*$", RegexOptions.Compiled);
    }
}
