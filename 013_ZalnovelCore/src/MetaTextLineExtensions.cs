using System;
using Zalnovel.Model;

namespace Zalnovel.Core
{
    public static class MetaTextLineExtensions
    {
        public static string GetAlias(this MetaTextLine line)
        {
            var value = line.KeyValue;
            var minIdx = value.IndexOf("<", StringComparison.Ordinal);
            var maxIdx = value.IndexOf(">", StringComparison.Ordinal);
            // Runs of '>' after the first closing bracket are absorbed, so "Send <Bar>>" yields
            // "<Bar>>"; without a bracket pair the result is empty.
            if (minIdx > -1 && maxIdx > minIdx)
            {
                while (maxIdx + 1 < value.Length && value[maxIdx + 1] == '>')
                    maxIdx++;
                return value.Substring(minIdx, maxIdx - minIdx + 1).Trim();
            }
            return "";
        }


        public static bool ValidateFormat(this MetaTextLine line)
        {
            var value = line.KeyValue;
            var minIdx = value.IndexOf("<", StringComparison.Ordinal);
            var maxIdx = minIdx;
            var depth = 1;
            // Finds the '>' that balances the first '<' by counting nesting depth; for "Foo<A<B>>"
            // it stops at the last '>' and Parameter becomes "A<B>". An unclosed '<' leaves depth
            // above zero and sets maxIdx to -1.
            while (maxIdx + 1 < value.Length && depth > 0)
            {
                maxIdx++;
                switch (value[maxIdx])
                {
                    case '<':
                        depth++;
                        break;
                    case '>':
                        depth--;
                        break;
                }
            }
            if (depth > 0)
                maxIdx = -1;

            int timeOutIdx = value.IndexOf(",", StringComparison.Ordinal);

            // A comma with no brackets at all is rejected as a timeout without a parameter.
            if (minIdx < 0 && maxIdx < 0 && timeOutIdx >= 0)
            {
                return false;
            }
            if (maxIdx >= 0)
            {
                while (maxIdx + 1 < value.Length && value[maxIdx + 1] == '>')
                        maxIdx++;
                line.Parameter = value.Substring(minIdx + 1, maxIdx - minIdx - 1);
                value = value.Substring(maxIdx + 1).Trim();
                timeOutIdx = value.IndexOf(",", StringComparison.Ordinal);
                if (timeOutIdx >= 0)
                {
                    line.HasTimeOut = true;
                    if (value.StartsWith(":"))
                    {
                        // For ": <Cond>, 10" the text between the colon and the comma is "
                        // <Cond>", which must be bracketed once trimmed.
                        var guarded = value.Substring(1, timeOutIdx-1).Trim();
                        if (!guarded.StartsWith("<") || !guarded.EndsWith(">"))
                            return false;
                    }
                    var timeOut = value.Substring(timeOutIdx + 1).Trim();

                    line.TimeOut = timeOut;
                    // A timeout is either a bracketed name or an integer such as "500"; it is
                    // stored on the line before this check.
                    if (!timeOut.StartsWith("<") || !timeOut.EndsWith(">"))
                    {
                        int to;
                        if (!Int32.TryParse(timeOut, out to))
                            return false;
                    }
                }
                else
                {
                    value = value.Trim();
                    if (value.StartsWith(":"))
                    {
                        value = value.Substring(1).Trim();
                        return value.StartsWith("<") && value.EndsWith(">");
                    }
                    return String.IsNullOrEmpty(value.Trim());
                }
            }
            // True after a parsed parameter, or when there are no brackets at all; an unclosed '<'
            // keeps minIdx set with maxIdx at -1 and fails.
            return !(minIdx < 0 || maxIdx < 0) || (minIdx < 0 && maxIdx < 0);
        }
    }
}
