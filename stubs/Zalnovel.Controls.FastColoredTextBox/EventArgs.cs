// Stand-in for the FastColoredTextBox code-editor library: the event data and settings the editors read.
using System;
using System.Windows.Forms;

namespace Zalnovel.Controls.FastColoredTextBox
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Range changedRange)
        {
            ChangedRange = changedRange;
        }

        /// <summary>Whole lines that the change touched.</summary>
        public Range ChangedRange { get; private set; }
    }

    /// <summary>
    /// Asks how far a line is indented. AbsoluteIndentation comes from the previous non-blank
    /// line; a handler adds Shift for this line and ShiftNextLines for the lines after it.
    /// </summary>
    public class AutoIndentEventArgs : EventArgs
    {
        public AutoIndentEventArgs(int iLine, string lineText, string prevLineText, int tabLength, int absoluteIndentation)
        {
            this.iLine = iLine;
            LineText = lineText;
            PrevLineText = prevLineText;
            TabLength = tabLength;
            AbsoluteIndentation = absoluteIndentation;
        }

        public int iLine { get; private set; }
        public string LineText { get; private set; }
        public string PrevLineText { get; private set; }
        public int TabLength { get; private set; }
        public int AbsoluteIndentation { get; set; }
        public int Shift { get; set; }
        public int ShiftNextLines { get; set; }
    }

    public class VisualMarker
    {
        public VisualMarker(Range range)
        {
            Range = range;
        }

        public Range Range { get; private set; }
    }

    public class VisualMarkerEventArgs : MouseEventArgs
    {
        public VisualMarkerEventArgs(Style style, VisualMarker marker, MouseEventArgs args)
            : base(args.Button, args.Clicks, args.X, args.Y, args.Delta)
        {
            Style = style;
            Marker = marker;
        }

        public Style Style { get; private set; }
        public VisualMarker Marker { get; private set; }
    }

    /// <summary>Print settings; Print always shows the printer dialog first.</summary>
    public class PrintDialogSettings
    {
    }
}
