// Stand-in for the FastColoredTextBox code-editor library (renamed Zalnovel.Controls.FastColoredTextBox): the text styles the editors apply to ranges.
using System;
using System.Drawing;

namespace Zalnovel.Controls.FastColoredTextBox
{
    /// <summary>
    /// A style marks characters of a range. Styles other than TextStyle draw a decoration over
    /// the characters they mark.
    /// </summary>
    public abstract class Style
    {
        public virtual void Draw(Graphics g, Rectangle rect)
        {
        }
    }

    public class TextStyle : Style
    {
        public Brush ForeBrush { get; set; }
        public Brush BackgroundBrush { get; set; }
        public FontStyle FontStyle { get; set; }

        public TextStyle(Brush foreBrush, Brush backgroundBrush, FontStyle fontStyle)
        {
            ForeBrush = foreBrush;
            BackgroundBrush = backgroundBrush;
            FontStyle = fontStyle;
        }
    }

    /// <summary>Underlines the marked characters with a wavy line.</summary>
    public class WavyLineStyle : Style
    {
        private readonly Pen FPen;

        public WavyLineStyle(int alpha, Color color)
        {
            FPen = new Pen(Color.FromArgb(alpha, color));
        }

        public override void Draw(Graphics g, Rectangle rect)
        {
            var y = rect.Bottom - 1;
            for (var x = rect.Left; x < rect.Right; x += 2)
                g.DrawLine(FPen, x, y - ((x - rect.Left) / 2 % 2 == 0 ? 0 : 2), x + 2, y - ((x - rect.Left) / 2 % 2 == 0 ? 2 : 0));
        }
    }

    /// <summary>Underlines the marked characters as a link.</summary>
    public class HyperLinkStyle : Style
    {
        private readonly Pen FPen;

        public HyperLinkStyle(int alpha, Color color)
        {
            FPen = new Pen(Color.FromArgb(alpha, color));
        }

        public override void Draw(Graphics g, Rectangle rect)
        {
            g.DrawLine(FPen, rect.Left, rect.Bottom - 1, rect.Right, rect.Bottom - 1);
        }
    }

    /// <summary>
    /// Draws a small marker after the marked characters; a click on it raises
    /// FastColoredTextBox.VisualMarkerClick.
    /// </summary>
    public class ShortcutStyle : Style
    {
        private readonly Pen FPen;

        public ShortcutStyle(Pen pen)
        {
            FPen = pen;
        }

        public override void Draw(Graphics g, Rectangle rect)
        {
            g.DrawRectangle(FPen, rect.Right, rect.Top + 3, 5, rect.Height - 6);
        }
    }

    /// <summary>
    /// The position of a style in the editor's style table (the order of AddStyle).
    /// </summary>
    public enum StyleIndex
    {
    }
}
