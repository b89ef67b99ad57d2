// Stand-in for the FastColoredTextBox code-editor library: a span of text between two places, with styling and fragment search.
using System;
using System.Text.RegularExpressions;
using Zalnovel.Model;

namespace Zalnovel.Controls.FastColoredTextBox
{
    /// <summary>Normalized bounds of a range: start before end.</summary>
    public struct RangeRect
    {
        public RangeRect(Place from, Place to)
        {
            IStartLine = from.Line;
            IStartChar = from.Column;
            IEndLine = to.Line;
            IEndChar = to.Column;
        }

        public int IStartLine;
        public int IStartChar;
        public int IEndLine;
        public int IEndChar;
    }

    public class Range
    {
        private readonly FastColoredTextBox FTb;

        public Range(FastColoredTextBox tb)
        {
            FTb = tb;
        }

        public Range(FastColoredTextBox tb, Place start, Place end)
        {
            FTb = tb;
            Start = start;
            End = end;
        }

        public Place Start { get; set; }
        public Place End { get; set; }
        public bool ColumnSelectionMode { get; set; }

        internal Place From
        {
            get { return FTb.Clamp(Start <= End ? Start : End); }
        }

        internal Place To
        {
            get { return FTb.Clamp(Start <= End ? End : Start); }
        }

        public RangeRect Bounds
        {
            get { return new RangeRect(From, To); }
        }

        public string Text
        {
            get { return FTb.GetText(From, To); }
        }

        public Range Clone()
        {
            return new Range(FTb, Start, End) { ColumnSelectionMode = ColumnSelectionMode };
        }

        public void SelectAll()
        {
            Start = new Place(0, 0);
            End = FTb.EndPlace;
        }

        /// <summary>
        /// The run of characters around Start that each match the pattern, on Start's line.
        /// </summary>
        public Range GetFragment(string allowedCharsPattern)
        {
            var re = new Regex(allowedCharsPattern);
            var p = FTb.Clamp(Start);
            var s = FTb[p.Line].Text;
            int left = p.Column, right = p.Column;
            while (left > 0 && re.IsMatch(s[left - 1].ToString())) left--;
            while (right < s.Length && re.IsMatch(s[right].ToString())) right++;
            return new Range(FTb, new Place(left, p.Line), new Place(right, p.Line));
        }

        public void SetStyle(Style style)
        {
            Apply(FTb.StyleMask(style, true), true);
        }

        /// <summary>Styles each match, or only its "range" group when the pattern has one.</summary>
        public void SetStyle(Style style, string regexPattern)
        {
            SetStyle(style, new Regex(regexPattern), false);
        }

        /// <summary>
        /// Styles the matches on each line of the range. With wholeMatch false and a group named
        /// "range" in the regex, only that group is styled.
        /// </summary>
        public void SetStyle(Style style, Regex regex, bool wholeMatch)
        {
            var mask = FTb.StyleMask(style, true);
            var useGroup = !wholeMatch && regex.GroupNumberFromName("range") >= 0;
            Place from = From, to = To;
            for (var i = from.Line; i <= to.Line; i++)
            {
                var line = FTb[i];
                int min = i == from.Line ? from.Column : 0, max = i == to.Line ? to.Column : line.Count;
                foreach (Match m in regex.Matches(line.Text))
                {
                    Capture c = useGroup ? m.Groups["range"] : (Capture)m;
                    for (var j = Math.Max(min, c.Index); j < Math.Min(max, c.Index + c.Length); j++)
                        line.Masks[j] |= mask;
                }
            }
            FTb.Invalidate();
        }

        /// <summary>Removes the given styles, or all styles when none is given.</summary>
        public void ClearStyle(params Style[] styles)
        {
            long mask = 0;
            if (styles.Length == 0) mask = -1L;
            foreach (var s in styles) mask |= FTb.StyleMask(s, false);
            Apply(mask, false);
        }

        public void ClearStyles()
        {
            ClearStyle();
        }

        public void ClearFoldingMarkers()
        {
            for (var i = From.Line; i <= To.Line; i++)
                FTb[i].FoldingStartMarker = FTb[i].FoldingEndMarker = null;
        }

        private void Apply(long mask, bool set)
        {
            Place from = From, to = To;
            for (var i = from.Line; i <= to.Line; i++)
            {
                var line = FTb[i];
                int max = i == to.Line ? to.Column : line.Count;
                for (var j = i == from.Line ? from.Column : 0; j < max; j++)
                    line.Masks[j] = set ? line.Masks[j] | mask : line.Masks[j] & ~mask;
            }
            FTb.Invalidate();
        }
    }
}
