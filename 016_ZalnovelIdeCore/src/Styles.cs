/*
 * Shared FastColoredTextBox styles for log output and code highlighting. They are created once,
 * when the class is first used, and every caller gets the same instances. Each TextStyle takes a
 * foreground brush, an optional background brush and a FontStyle, so most entries set only a text
 * color and a weight. The upper entries are writable public statics. The later ones are readonly,
 * and many of those are typed as the base Style.
 */
using System.Drawing;
using Zalnovel.Controls.FastColoredTextBox;

namespace Zalnovel.Ide.Core
{
    public static class Styles
    {
        #region commond styles

        /// <summary>
        /// These fields are not readonly, so any code can swap an entry, and every later reader
        /// then gets the replacement. Success and Green share one brush and differ only in weight.
        /// </summary>
        public static TextStyle Success = new TextStyle(Brushes.Green, null, FontStyle.Bold);
        public static TextStyle Error = new TextStyle(Brushes.Firebrick, null, FontStyle.Bold);
        public static TextStyle Host = new TextStyle(Brushes.DarkSlateBlue, null, FontStyle.Bold);
        public static TextStyle Green = new TextStyle(Brushes.Green, null, FontStyle.Regular);
        public static TextStyle Verify = new TextStyle(Brushes.DarkSlateGray, null, FontStyle.Regular);
        public static TextStyle Direction = new TextStyle(Brushes.DarkSlateGray, null, FontStyle.Bold);
        public static TextStyle Bold = new TextStyle(Brushes.Black, null, FontStyle.Bold);
        public static HyperLinkStyle HyperLinkStyle = new HyperLinkStyle(240, Color.DarkSlateBlue);
        public static TextStyle WarningStyle = new TextStyle(Brushes.BurlyWood, null, FontStyle.Regular);
        public static TextStyle ErrorStyle = new TextStyle(Brushes.Red, null, FontStyle.Regular);
        /// <summary>
        /// From here on the fields are readonly: the reference is fixed, but the style object can
        /// still change if its own type allows it.
        /// </summary>
        public static readonly TextStyle BrownStyle = new TextStyle(Brushes.Brown, null, FontStyle.Regular);
        public static readonly ShortcutStyle ShortCutStyle = new ShortcutStyle(Pens.Maroon);
        /// <summary>
        /// These wavy-underline styles differ by color and by their first argument. Because they
        /// are typed as Style, callers see only the base members unless they cast.
        /// </summary>
        public static readonly Style UnitextErrorStyle = new WavyLineStyle(240, Color.Red);
        public static readonly Style UnitextWarningStyle = new WavyLineStyle(240, Color.RoyalBlue);
        public static readonly Style UnitextSuggestionStyle = new WavyLineStyle(240, Color.ForestGreen);
        public static readonly Style UnitextFatalErrorStyle = new WavyLineStyle(250, Color.OrangeRed);
        public static readonly Style UnitextDebugStyle = new WavyLineStyle(250, Color.DimGray);
        public static readonly Style ProcedureStyle = new TextStyle(Brushes.DarkCyan, null, FontStyle.Underline);
        public static readonly Style VariableStyle = new TextStyle(Brushes.SlateGray, null, FontStyle.Bold);
        public static readonly Style DslStyle = new TextStyle(Brushes.Purple, null, FontStyle.Bold);
        public static readonly Style MessageStyle = new TextStyle(Brushes.DodgerBlue, null, FontStyle.Bold);
        public static readonly Style EnumStyle = new TextStyle(Brushes.MediumVioletRed, null, FontStyle.Regular);
        public static readonly Style FlagsStyle = new TextStyle(Brushes.Purple, null, FontStyle.Regular);
        public static readonly Style StringStyle = new TextStyle(Brushes.MidnightBlue, null, FontStyle.Regular);
        public static readonly Style LocalVariablesStyle = new TextStyle(Brushes.BlueViolet, null, FontStyle.Bold);
        public static readonly Style KeyNameStyle = new TextStyle(Brushes.MediumSlateBlue, null, FontStyle.Bold);
        public static readonly Style CommentStyle = new TextStyle(Brushes.SeaGreen, null, FontStyle.Regular);
        public static readonly Style DocCommentStyle = new TextStyle(Brushes.DarkGreen, null, FontStyle.Regular);
        public static readonly Style NumberStyle = new TextStyle(Brushes.Indigo, null, FontStyle.Regular);
        public static readonly Style LogicalValuesStyle = new TextStyle(Brushes.Indigo, null, FontStyle.Bold);
        /// <summary>
        /// Only a background brush is set here, so this style supplies a LawnGreen fill rather than
        /// a text color.
        /// </summary>
        public static readonly Style SelectionStyle = new TextStyle(null, Brushes.LawnGreen, FontStyle.Regular);
        public static readonly Style DividerStyle = new TextStyle(Brushes.DarkViolet, null, FontStyle.Bold);
        public static readonly Style KeywordStyle = new TextStyle(Brushes.DarkBlue, null, FontStyle.Bold);
        public static readonly Style SectionStyle = new TextStyle(Brushes.DarkSlateBlue, null, FontStyle.Bold);
        /// <summary>
        /// FontStyle is a flags enum, so Bold | Underline applies both. The two scenario-name
        /// styles differ only in color.
        /// </summary>
        public static readonly Style ScenarioNameStyle = new TextStyle(Brushes.DarkSlateBlue, null, FontStyle.Bold | FontStyle.Underline);
        public static readonly Style ExceptionScenarioNameStyle = new TextStyle(Brushes.Crimson, null, FontStyle.Bold | FontStyle.Underline);

        #endregion
    }
}
