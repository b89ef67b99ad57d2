/*
 * Keeps log lines in memory and paints them as a scrollable text panel, coloring each line by its
 * leading bracketed tag, with stream and block selection, word highlighting, search navigation and
 * clipboard copy. Text enters through AddLine, directly or through LogMessage and AppendText;
 * AddLine classifies the line, stores it and moves the view and both scroll bars to the bottom.
 * OnPaint draws the lines from FFirstVisibleLine up to FLastVisibleLine, using a fixed row height
 * and a fixed character width after a 50-pixel line-number gutter. The mouse, wheel and scroll-bar
 * handlers only change the view, selection and highlight fields and call Invalidate, so OnPaint
 * does all drawing. The host must assign VerticalScrollBar and HorizontalScrollBar before lines
 * are added or the control is resized, because AddLine and the resize handler set properties on
 * both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
namespace Zalnovel.Controls.LogViewer {
	/// <summary>The control used for displaying large log data</summary>
	public sealed partial class LogViewer : System.Windows.Forms.Control, Zalnovel.Ide.Common.ILogWindow {
		/// <summary>
		/// Pixel height of one text row. Painting, hit-testing and SizeChanged all step or divide
		/// by it; for example, a 308-pixel-high control holds 308/16 = 19 full rows.
		/// </summary>
		private const int LineSize = 16;
	    /// <summary>
	    /// Pixel width assumed for one character when placing the selection and highlight
	    /// rectangles, so column n starts at 50 + n*6.82 pixels; column 10 starts at 118.2.
	    /// </summary>
	    private const float CharWidth = 6.82f;

	    /// <summary>
	    /// Index of the line drawn in the top row. FLastVisibleLine is the exclusive end of the
	    /// drawn range.
	    /// </summary>
	    private int FFirstVisibleLine = 0;
        private int FLastVisibleLine = 0;
		/// <summary>
		/// Number of rows and character columns that fit in the client area, recomputed on every
		/// resize.
		/// </summary>
		private int FMaxVisibleLines = 0;
        private int FMaxVisibleChars = 0;
		/// <summary>
		/// Length of the longest line added since the last Clear, which sets the horizontal scroll
		/// range.
		/// </summary>
		private int FMaxLineWidth = 0;

		private	System.Windows.Forms.VScrollBar FVerticalScrollBar;
		private	System.Windows.Forms.HScrollBar FHorizontalScrollBar;
		/// <summary>
		/// Stored lines in arrival order. Indices into this list are the line numbers used by
		/// selection, search and scrolling, and the gutter shows them one-based.
		/// </summary>
		private readonly System.Collections.Generic.List<LineInfo> FLines = new System.Collections.Generic.List<LineInfo>();
		/// <summary>
		/// Parallel tables indexed by LineInfo.StyleIndex: entry k holds the brush and the font for
		/// a line of style k.
		/// </summary>
		private readonly System.Collections.Generic.List<System.Drawing.Brush> FBrushes = new System.Collections.Generic.List<System.Drawing.Brush>();
		private readonly System.Collections.Generic.List<System.Drawing.Font> FFonts = new System.Collections.Generic.List<System.Drawing.Font>();

		/// <summary>
		/// Selection ends as (column, line index) in whole-text coordinates. Either end may come
		/// first, so readers order them before use.
		/// </summary>
		private System.Drawing.Point FSelectionStart;
		private System.Drawing.Point FSelectionEnd;
		/// <summary>
		/// True when the selection is a rectangle of columns across lines rather than running text.
		/// </summary>
		private bool FIsBlockSelectionMode;

		/// <summary>
		/// Leftmost shown character column, set by the horizontal scroll bar.
		/// </summary>
		private int FFirstVisibleChar = 0;
		/// <summary>
		/// True between a left-button press and its release. While it is set, mouse moves extend
		/// the selection and the wheel moves the selection end.
		/// </summary>
		private bool FSelectionStarted = false;

		/// <summary>
		/// Line marked by the active-line bar, and the current position for word search.
		/// </summary>
		private int FActiveLine = 0;
		/// <summary>
		/// Word painted with a background wherever it occurs. When it is non-empty, GetSelectedText
		/// returns it. Double-click or search sets it, and a new left press clears it.
		/// </summary>
		private string FWordToHighlight;

		public LogViewer()
		{
			// All drawing happens in OnPaint and goes to an off-screen buffer, which avoids
			// flicker on the frequent Invalidate calls.
			SetStyle( System.Windows.Forms.ControlStyles.UserPaint, true );
			SetStyle( System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true );
			SetStyle( System.Windows.Forms.ControlStyles.DoubleBuffer, true );

			InitializeComponent();

			// Seven styles whose order must match the values GetStyleIndex returns. Style 1 covers
			// failures and non-zero exit codes; style 2 covers exit code 0 and completed test
			// scripts.
			FBrushes.Add(System.Drawing.Brushes.Black);
            FBrushes.Add(System.Drawing.Brushes.Red);
            FBrushes.Add(System.Drawing.Brushes.ForestGreen);
            FBrushes.Add(System.Drawing.Brushes.DarkSlateBlue);
			FBrushes.Add(System.Drawing.Brushes.Black);
			FBrushes.Add(System.Drawing.Brushes.Indigo);
            FBrushes.Add(System.Drawing.Brushes.LightSlateGray);

            // Fonts follow the same indices as the brushes. Styles 1, 2, 3 and 5 share a single
            // bold font object, and the rest use the control font.
            FFonts.Add(this.Font);
            System.Drawing.Font boldFont = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            FFonts.Add(boldFont);
            FFonts.Add(boldFont);
            FFonts.Add(boldFont);
            FFonts.Add(this.Font);
            FFonts.Add(boldFont);
            FFonts.Add(this.Font);

            // Number of AppendText calls that pass between forced jumps to the end (see
            // AppendText).
            UpdateBorder = 100;
		}

		[Browsable(true)]
		public System.Windows.Forms.VScrollBar VerticalScrollBar
		{
			get { return FVerticalScrollBar; }
			// Setting the bar also subscribes the vertical scroll handler, so user scrolling moves
			// the visible window.
			set { FVerticalScrollBar = value; FVerticalScrollBar.Scroll += vScrollBar1_Scroll; }
		}

		[Browsable(true)]
		public System.Windows.Forms.HScrollBar HorizontalScrollBar
		{
			get { return FHorizontalScrollBar; }
			// Setting the bar also subscribes the horizontal scroll handler, which shifts the
			// first shown column.
			set { FHorizontalScrollBar = value; FHorizontalScrollBar.Scroll += HorizontalScrollBarOnScroll; }
		}

		/// <summary>
		/// Maps a line's leading tag to a style index using ordinal prefix checks, testing specific
		/// prefixes before general ones. "[HOST] Exit with code 0" gives 2, any other exit-code
		/// line gives 1, and other [HOST] lines give 3. Lines that don't start with '[' or have an
		/// unknown tag get 0.
		/// </summary>
		private static byte GetStyleIndex(string line)
        {
			if (line.StartsWith("[", StringComparison.Ordinal))
            {
				if (line.StartsWith("[HOST]", StringComparison.Ordinal))
				{
					if (line.StartsWith("[HOST] Exit with code 0", StringComparison.Ordinal)) return 2;
					if (line.StartsWith("[HOST] Exit with code ", StringComparison.Ordinal)) return 1;
					return 3;
				}
				if (line.StartsWith("[VERIFY]", StringComparison.Ordinal))
				{
					if (line.StartsWith("[VERIFY] Step successfully completed", StringComparison.Ordinal)) return 4;
					return 6;
				}
				if (line.StartsWith("[IDE]", StringComparison.Ordinal)) return 5;
				if (line.StartsWith("[WIKIJET]", StringComparison.Ordinal)) return 6;

				if (line.StartsWith("[TESTER]", StringComparison.Ordinal)) return 3;
				if (line.StartsWith("[FAIL]", StringComparison.Ordinal)) return 1;
				if (line.StartsWith("[ERROR]", StringComparison.Ordinal)) return 1;
				if (line.StartsWith("[CMD]", StringComparison.Ordinal)) return 3;
				if (line.StartsWith("[TEST SCRIPT COMPLETED]", StringComparison.Ordinal)) return 2;
			}
			return 0;
		}

		/// <summary>Add line to output</summary>
		/// <param name="text">Added text</param>
		public void AddLine(string text)
        {
			// Lines may come from worker threads. The call is marshalled synchronously to the
			// thread that owns the control and re-entered there, so the list and the scroll bars
			// change on that thread.
			if (InvokeRequired)
			{
				Invoke(new System.Action<string>( AddLine), text);
				return;
			}

			FLines.Add(new LineInfo( text, GetStyleIndex(text) ) );

			int linesCount = FLines.Count;

			// A positive MaxRecordsCount empties the whole log once it is exceeded. Zero or a
			// negative value means no limit.
			if (MaxRecordsCount > 0 && linesCount > MaxRecordsCount)
			{
				Clear();
			}

			if (linesCount > FMaxVisibleLines)
            {
			    int maxScroll = linesCount - FMaxVisibleLines;
			    FFirstVisibleLine = maxScroll;
		        FVerticalScrollBar.Maximum = maxScroll;
		        FVerticalScrollBar.Value = maxScroll;
		        FVerticalScrollBar.Enabled = true;
            }
		    else
		    {
		        FFirstVisibleLine = 0;
		        FVerticalScrollBar.Enabled = false;
		    }

			// Tracks the widest line so the horizontal bar scrolls just far enough to reveal its
			// last character.
			int len = text.Length;
			if (FMaxLineWidth < len)
            {
				FMaxLineWidth = len;
			    if (FMaxLineWidth > FMaxVisibleChars)
			    {
			        FHorizontalScrollBar.Maximum = FMaxLineWidth - FMaxVisibleChars;
			        FHorizontalScrollBar.Enabled = true;
			    }
			    else
			        FHorizontalScrollBar.Enabled = false;
			}

		    // Shows up to the newest line; OnPaint stops at this exclusive bound.
		    FLastVisibleLine = linesCount;

			Invalidate();
		}

		/// <summary>Overrided OnPaint method.</summary>
		/// <param name="e"></param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
			// Orders the selection so start comes before end in reading order: first by line, then
			// by column on the same line.
			System.Drawing.Point start;
			System.Drawing.Point end;

			if (FSelectionStart.Y <= FSelectionEnd.Y && !(FSelectionStart.Y == FSelectionEnd.Y && FSelectionStart.X > FSelectionEnd.X))
            {
				start = FSelectionStart;
				end = FSelectionEnd;
			} else
            {
				start = FSelectionEnd;
				end = FSelectionStart;
			}

			// Converts selection columns to screen columns by removing the horizontal offset,
			// clamping at the left edge.
			if (FFirstVisibleChar > 0)
            {
				start.X -= FFirstVisibleChar;
				if (start.X < 0)
					start.X = 0;
				end.X -= FFirstVisibleChar;
                if (end.X < 0)
					 end.X = 0;
			}

			System.Drawing.Graphics graphics = e.Graphics;
			// Line-number gutter covering x 0 to 49, with a divider at x = 50 where text begins.
			graphics.FillRectangle(System.Drawing.Brushes.GhostWhite, 0, 0, 50 - 1, Height);
			graphics.DrawLine(System.Drawing.Pens.SlateGray, 50, 0, 50, Height);

			int lastVisibleLine = FLastVisibleLine;
			int currentLine = FFirstVisibleLine;

			// Draws one row per visible line and moves down LineSize pixels each time. Backgrounds
			// for the active line, the selection and the highlight come before the text, so the
			// text is drawn on top.
			for (int currentY = 0; currentLine < lastVisibleLine; currentY += LineSize) {
			    if (FActiveLine == currentLine)
			    {
			        graphics.FillRectangle(System.Drawing.Brushes.GhostWhite, 52, currentY, Width, LineSize);
			        graphics.DrawLine(System.Drawing.Pens.RoyalBlue, 51, currentY, 51, currentY + LineSize);
			    }
			    // Block mode fills the same column span on every selected line. Stream mode fills
			    // from the start column to the right edge on the first line, from the gutter to
			    // the end column on the last line, and whole rows in between.
			    if ((FIsBlockSelectionMode))
			    {
			        if (currentLine >= start.Y && currentLine <= end.Y)
			        {
			            var x = start.X*CharWidth + 50;
			            var w = (end.X - start.X)*CharWidth;
			            graphics.FillRectangle(System.Drawing.Brushes.LightSlateGray, x, currentY, w, 16);
			        }

			    }
			    else if (currentLine == start.Y)
			    {
			        var x = start.X*CharWidth + 50;
			        var w = currentLine == end.Y ? (end.X - start.X)*CharWidth : Width - x;
			        graphics.FillRectangle(System.Drawing.Brushes.LightSlateGray, x, currentY, w, 16);
			    }
			    else if (currentLine == end.Y)
			    {
			        graphics.FillRectangle(System.Drawing.Brushes.LightSlateGray, 50, currentY, end.X*CharWidth, 16);
			    }
			    else if (currentLine > start.Y && currentLine < end.Y)
			    {
			        graphics.FillRectangle(System.Drawing.Brushes.LightSlateGray, 50, currentY, Width, LineSize);
			    }

			    if (currentLine < 0)
			        currentLine = 0;
			    // Stops painting once past the stored lines.
			    if (currentLine >= FLines.Count)
			        return;
			    LineInfo ln = FLines[currentLine];

			    string s = ln.Text;
			    int len = s.Length;

			    // Highlights each ordinal occurrence, shifted by the horizontal offset and trimmed
			    // at the left edge. For example, a 5-character match at column 8 with offset 10
			    // gives fs = -2, so the box is 3 columns wide and starts at screen column 0.
			    if (!string.IsNullOrEmpty(FWordToHighlight))
			    {
			        int i = s.IndexOf(FWordToHighlight, StringComparison.Ordinal);
			        while (i >= 0)
			        {
			            int fs = i - FFirstVisibleChar;
			            int w = FWordToHighlight.Length;
			            if (fs < 0)
			            {
			                w += fs;
			                fs = 0;
			            }

			            graphics.FillRectangle(System.Drawing.Brushes.GreenYellow, 50 + fs*CharWidth, currentY,
			                w*CharWidth, 16);
			            if (i + 1 >= len)
			                break;
			            // Restarts the search one character past the previous match, so
			            // overlapping occurrences are found as well.
			            i = s.IndexOf(FWordToHighlight, i + 1, StringComparison.Ordinal);
			        }
			    }

			    // Draws only the visible slice: from FFirstVisibleChar, at most FMaxVisibleChars +
			    // 1 characters, so a partial column at the right edge is filled. A line shorter
			    // than the offset draws no text.
			    if (len > FFirstVisibleChar)
			    {
			        s = FFirstVisibleChar + FMaxVisibleChars + 1 >= len
			            ? s.Substring(FFirstVisibleChar)
			            : s.Substring(FFirstVisibleChar, FMaxVisibleChars + 1);

			        graphics.DrawString(s, FFonts[ln.StyleIndex], FBrushes[ln.StyleIndex], 50, currentY);
			    }

			    // The gutter shows one-based numbers padded to seven digits; index 41 prints
			    // 0000042.
			    currentLine += 1;
			    graphics.DrawString((currentLine).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(7, '0'),
			        this.Font, System.Drawing.Brushes.Black, 0, currentY);
			}
		}

		private void LogViewer_SizeChanged(object sender, System.EventArgs e)
		{
			// Recomputes capacity at 7 pixels per column after a 51-pixel margin. Width 397 gives
			// (397-51)/7 = 49 columns, and height 308 gives 19 rows.
			FMaxVisibleLines = Height / LineSize;
			FMaxVisibleChars = (Width - 50 - 1) / 7;
			if (FMaxLineWidth > FMaxVisibleChars)
			{
				FHorizontalScrollBar.Minimum = 0;
				FHorizontalScrollBar.Maximum = FMaxLineWidth - FMaxVisibleChars;
				FHorizontalScrollBar.Enabled = true;
			}
			else
                FHorizontalScrollBar.Enabled = false;
            Invalidate();
		}

		private void vScrollBar1_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			if (e.NewValue < 0)
				e.NewValue = 0;

			FFirstVisibleLine = e.NewValue;
			FLastVisibleLine = FFirstVisibleLine + FMaxVisibleLines;

			int linesCount = FLines.Count;
			if (FLastVisibleLine > linesCount)
				FLastVisibleLine = linesCount;

			Invalidate();
		}

		private void HorizontalScrollBarOnScroll(object sender, System.Windows.Forms.ScrollEventArgs e) {
			if (e.NewValue < 0)
				e.NewValue = 0;

			FFirstVisibleChar = e.NewValue;

			Invalidate();
		}

		/// <summary>Overrided OnMouseDown method.</summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // Takes focus so OnKeyDown receives Ctrl+C and Ctrl+F.
            Focus();

			if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
			    // Holding Left Alt at press time chooses block selection; the key is read through
			    // the WPF keyboard API.
			    FIsBlockSelectionMode = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt);
				// Drops any word highlight so that GetSelectedText returns the mouse selection.
				FWordToHighlight = string.Empty;
				FSelectionStarted = true;
				int x = e.X;
				int y = e.Y;
				x -= 50;
				y /= LineSize;
				x = (int)(x/6.8);
				if ( x < 0 )
					x = 0;

				// The pressed line becomes the active line, and both selection ends collapse onto
				// it.
				FActiveLine = FFirstVisibleLine + y;
				FSelectionStart = new System.Drawing.Point(x + FFirstVisibleChar, FActiveLine);
				FSelectionEnd = FSelectionStart;
				Invalidate();
			}
		}

		/// <summary>Overrided OnMouseMove method.</summary>
		/// <param name="e"></param>
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
			// While dragging near the top or bottom edge, each move event scrolls one line, and
			// the selection end then follows the pointer.
			if (FSelectionStarted)
            {
				int x = e.X;
				int y = e.Y;
				if (e.Y < 2)
                {
					if (FFirstVisibleLine > 0)
					{
						FFirstVisibleLine --;
						FLastVisibleLine--;
						Invalidate();
					}
				}
				else if (e.Y > Height - 4)
                {
					if (FLastVisibleLine < FLines.Count)
                    {
						FFirstVisibleLine ++;
						FLastVisibleLine++;
						Invalidate();
					}
				}
				x -= 50;
				y /= LineSize;
				x = (int)(x / 6.8);
				if ( x < 0 )
					x = 0;

				// The end line uses the top line as possibly just scrolled, so the auto-scroll
				// extends the selection.
				FSelectionEnd = new System.Drawing.Point(x + FFirstVisibleChar, FFirstVisibleLine + y);
				Invalidate();
			}
		}

		/// <summary>Raises the System.Windows.Forms.Control.MouseWheel event.</summary>
		/// <param name="e">A System.Windows.Forms.MouseEventArgs that contains the event data.</param>
		protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
        {
			base.OnMouseWheel(e);

			int linesCount = FLines.Count;

			// Without a drag, the wheel drives the vertical bar. A 120-unit notch moves 120/16 = 7
			// lines, clamped to the bar's range, and the scroll handler then updates the view.
			if (!FSelectionStarted)
            {
				int newVal = FVerticalScrollBar.Value - e.Delta/LineSize;
				if (newVal > FVerticalScrollBar.Maximum)
					newVal = FVerticalScrollBar.Maximum;
				if (newVal < FVerticalScrollBar.Minimum)
					newVal = FVerticalScrollBar.Minimum;
				FVerticalScrollBar.Value = newVal;
				vScrollBar1_Scroll( this, new System.Windows.Forms.ScrollEventArgs(System.Windows.Forms.ScrollEventType.ThumbPosition, FVerticalScrollBar.Value) );
			} else
            {
				// During a drag, the wheel scrolls the view directly and moves the selection end
				// by the same number of lines.
				int selEnd = FSelectionEnd.Y;

				int dx = e.Delta / LineSize;

				FFirstVisibleLine -= dx;
				selEnd -= dx;

				if (selEnd < 0)
					selEnd = 0;

                if (FFirstVisibleLine < 0)
                    FFirstVisibleLine = 0;

				// If scrolling would run past the end, the top line is pulled back so the last
				// line sits at the bottom, or set to 0 when all lines fit.
				FLastVisibleLine = FFirstVisibleLine + FMaxVisibleLines;
				if (FLastVisibleLine > linesCount)
                {
					FLastVisibleLine = linesCount;
					FFirstVisibleLine = linesCount - FMaxVisibleLines;
					if (FFirstVisibleLine < 0)
						FFirstVisibleLine = 0;
                }

                if (selEnd > linesCount)
					selEnd = linesCount;
				FSelectionEnd.Y = selEnd;

				Invalidate();
			}
		}

		/// <summary>Returns selected text</summary>
		/// <returns>String containing selected text</returns>
		public string GetSelectedText()
		{
			// A word from double-click or search takes precedence over a dragged selection.
			if (!string.IsNullOrEmpty(FWordToHighlight))
				return FWordToHighlight;

			System.Drawing.Point start;
			System.Drawing.Point end;

			if (FSelectionStart.Y <= FSelectionEnd.Y &&
			    !(FSelectionStart.Y == FSelectionEnd.Y && FSelectionStart.X > FSelectionEnd.X))
			{
				start = FSelectionStart;
				end = FSelectionEnd;
			}
			else
			{
				start = FSelectionEnd;
				end = FSelectionStart;
			}

			// The ends are ordered as in OnPaint and then clamped to zero.
			if (start.Y < 0) start.Y = 0;
			if (start.X < 0) start.X = 0;
			if (end.Y < 0) end.Y = 0;
			if (end.X < 0) end.X = 0;

			// Block mode takes the columns from start.X up to end.X on each line, shortened at the
			// line's end. Every line adds a line break, even when empty, so the row count matches
			// the selected line count.
			if (FIsBlockSelectionMode)
			{
			    string result ="";
				if (start.X > end.X) { int t = start.X; start.X = end.X; end.X = t; }
				for (int i = start.Y; i <= end.Y && i < FLines.Count; i++)
				{
					int len = end.X - start.X;
				    if (start.X < FLines[i].Text.Length)
				    {
				        if (start.X + len > FLines[i].Text.Length)
				            result += FLines[i].Text.Substring(start.X);
				        else
				            result += FLines[i].Text.Substring(start.X, len);
				    }
					result += Environment.NewLine;
				}
			    return result;
			}

            {
                System.Text.StringBuilder result = new System.Text.StringBuilder();
			    for (int i = start.Y; i <= end.Y && i < FLines.Count; i++)
                {
                    if (i == start.Y)
                    {
                        if (i == end.Y)
                        {
                            if (end.X > FLines[i].Text.Length)
                                end.X = FLines[i].Text.Length;
                            result.Append(start.X < end.X ? FLines[i].Text.Substring(start.X, end.X - start.X) : "");
                        }
                        else
                            result.Append(start.X < FLines[i].Text.Length ? FLines[i].Text.Substring(start.X) : "");
                    }
                    else if (i == end.Y)
                    {
                        result.Append(FLines[i].Text.Length < end.X ? FLines[i].Text : FLines[i].Text.Substring(0, end.X));
                    }
                    else
                    {
                        if (i < FLines.Count)
                            result.Append(FLines[i].Text);
                        else
                            return result.ToString();
                    }
                    result.Append(Environment.NewLine);
                }
                return result.ToString();
            }
        }

        /// <summary>Overrided OnMouseUp method.</summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
			base.OnMouseUp(e);
			// Ends the drag but keeps the selection for copying.
			FSelectionStarted = false;
		}

		/// <summary>Overrided OnMouseDoubleClick method.</summary>
		/// <param name="e"></param>
		protected override void OnMouseDoubleClick(System.Windows.Forms.MouseEventArgs e) {
			// Selects the word under the pointer, meaning a run of characters whose code is above
			// 32. Columns here are 7 pixels wide, as in SizeChanged.
			base.OnMouseDoubleClick(e);

			int x = e.X;
			int y = e.Y;
			x -= 50;
			y /= LineSize;
			x /= 7;
			if ( x < 0 )
				x = 0;

			FSelectionStart = new System.Drawing.Point(x + FFirstVisibleChar, FFirstVisibleLine + y);
			FSelectionEnd = FSelectionStart;

			// A double-click outside the stored lines leaves only a collapsed selection.
			if (FSelectionStart.Y < 0 || FSelectionStart.Y >= FLines.Count)
			{
				Invalidate();
				return;
			}
			string s = FLines[FSelectionStart.Y].Text;

			// Walks left to the word start and right past its end, with j exclusive. In "abc def",
			// a click on column 5 moves i to 3, steps over the space to 4, and moves j to 7,
			// giving "def".
			int i = FSelectionStart.X;
			while ( i > 0 && i < s.Length && s[i] > 32 )
				i--;
			if (i < s.Length && s[i] == 32)
				i++;

			int j = FSelectionStart.X;
			while ( j < s.Length && s[j] > 32 )
				j ++;

			int len = j - i;

            // On whitespace or past the line end len is 0, so no word is set and the selection
            // stays collapsed.
            if (len > 0)
            {
                FWordToHighlight = s.Substring(i, len);
                FSelectionStart = new System.Drawing.Point(i, FSelectionStart.Y);
                FSelectionEnd = new System.Drawing.Point(j, FSelectionStart.Y);
            }
            Invalidate();
		}

		/// <summary>
		/// Leaving the control during a drag scrolls up one line per leave event.
		/// </summary>
		private void LogViewer_MouseLeave(object sender, System.EventArgs e)
		{
			if (FSelectionStarted && FFirstVisibleLine > 0)
            {
				FFirstVisibleLine --;
				FLastVisibleLine--;
				Invalidate();
			}
		}

		#region ILogWindow Members

		/// <summary>Gets a count of all visible log records</summary>
		public int RecordsCount { get { return FLines.Count; } }

		/// <summary>Clears log window</summary>
		public void Clear()
		{
			// Resets the view, width tracking and horizontal offset along with the lines, so the
			// next AddLine starts from the top.
			FFirstVisibleLine = FLastVisibleLine = FMaxLineWidth = FFirstVisibleChar = 0;
            HorizontalScrollBar.Value = 0;
			FLines.Clear();
            VerticalScrollBar.Enabled = false;
            HorizontalScrollBar.Enabled = false;
			Invalidate();
        }

		/// <summary>Go bottom</summary>
		public void GoEnd()
        {
            // Moves the view to the last page; the vertical bar's value is not changed here.
            int linesCount = FLines.Count;
			if (linesCount > FMaxVisibleLines )
				FFirstVisibleLine = linesCount - FMaxVisibleLines;
			else
				FFirstVisibleLine = 0;

		    FLastVisibleLine = linesCount;
            Invalidate();
        }

		/// <summary>Return text of line with selected index</summary>
		/// <param name="i"></param>
		/// <returns>Text of selected line</returns>
		public string GetLine(int i)
        {
			return FLines[i].Text;
		}

		/// <summary>Scroll specified line to top position</summary>
		/// <param name="i">Index of scrolled line</param>
		public void ShowItem(int i)
		{
			FLastVisibleLine = i + FMaxVisibleLines;
			if (FLastVisibleLine > FLines.Count)
            {
				FLastVisibleLine = FLines.Count;
				FFirstVisibleLine = FLastVisibleLine - FMaxVisibleLines;
				if (FFirstVisibleLine < 0)
					FFirstVisibleLine = 0;
			}
			else
				FFirstVisibleLine = i;
			if (FFirstVisibleLine > FVerticalScrollBar.Maximum)
				FVerticalScrollBar.Value = FVerticalScrollBar.Maximum;
			else
				FVerticalScrollBar.Value = FFirstVisibleLine;
			Invalidate();
		}

		/// <summary>Prepares control to mass data load</summary>
		public void BeginUpdate()
        {
		}

		/// <summary>Finalize mass data load</summary>
		public void EndUpdate()
        {
		}

		#endregion

		/// <summary>Overrided OnKeyDown method.</summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Ctrl+C copies GetSelectedText; Ctrl+F raises ShowSearch.
			if (e.Control)
			{
				switch (e.KeyCode)
				{
					case System.Windows.Forms.Keys.C:
						Clipboard.SetText(GetSelectedText());
						break;
					case System.Windows.Forms.Keys.F:
                        if (ShowSearch != null)
                            ShowSearch(this, System.EventArgs.Empty);
						break;
				}
			}
		}

        /// <summary>
        /// Raised on Ctrl+F, with this control as the sender.
        /// </summary>
        public event System.EventHandler<System.EventArgs> ShowSearch;

        #region Implementation of ILogWindow

        /// <summary>
        /// Logs the message with the specified style.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="style">The style.</param>
	    public void LogMessage(string message, object style) {
            // The line's color comes from GetStyleIndex applied to the message text.
            AddLine(message);
        }

        private int FMaxRecordsCount;
	    private int FUpdateBorder;
	    /// <summary>
	    /// Line limit that AddLine and AppendText check after adding; zero means no limit.
	    /// </summary>
	    public int MaxRecordsCount
	    {
	        get { return FMaxRecordsCount; }
	        set { FMaxRecordsCount = value; }
	    }

	    private int FUpdateCounter;

	    /// <summary>
	    /// Number of AppendText calls allowed before a forced GoEnd. The constructor sets it to
	    /// 100.
	    /// </summary>
	    public int UpdateBorder { get { return FUpdateBorder; }
	        set { FUpdateBorder = value; }
	    }

	    /// <summary>
	    /// Trims trailing whitespace, splits on '\n' and adds each piece as a line, so empty input
	    /// adds one empty line. Pieces before the last keep any '\r'. The counter makes GoEnd run
	    /// on every (UpdateBorder + 2)th call; with 100, that is every 102 calls.
	    /// </summary>
	    public void AppendText(string txt)
        {
            string s = txt.TrimEnd();
	        var lines = s.Split('\n');
	        var length = lines.Length;
	        for (var j = 0; j < length; j++)
	        {
	            AddLine(lines[j]);
	        }

	        int maxRecords = MaxRecordsCount;
	        int count = RecordsCount;
            	        if (maxRecords > 0 && count > maxRecords)
	            Clear();

            if (FUpdateCounter > UpdateBorder)
            {
                GoEnd();
                FUpdateCounter = 0;
            }
            else
                FUpdateCounter ++;
        }

        public void SetIdeAction(Zalnovel.Ide.Common.IIdeAction action)
        {
            if (action == null) GoEnd();
        }

	    internal void SetWordToFind(string p)
	    {
	        FWordToHighlight = p;
	        FActiveLine = 0;
	        if (!FLines[FActiveLine].Text.Contains(FWordToHighlight))
	            GoToNextWordInstance();
	        ShowItem(FActiveLine);
	    }

	    public int SelectedIndex { get { return FActiveLine; } }

	    /// <summary>
	    /// Advances to the next line that contains the word. With no further match, FActiveLine
	    /// ends at FLines.Count, one past the last line.
	    /// </summary>
	    public void GoToNextWordInstance()
	    {
	        FActiveLine++;
	        if (FActiveLine > FLines.Count)
	        {
	            FActiveLine = FLines.Count;
                return;
	        }

	        while (FActiveLine < FLines.Count)
	        {
	            if (FLines[FActiveLine].Text.Contains(FWordToHighlight))
	                return;
                FActiveLine++;
	        }
	    }

	    public void GoToPrevWordInstance()
	    {
	        if (FActiveLine > 0)
	        {
	            FActiveLine--;
	            while (FActiveLine > 0)
	            {
	                if (FLines[FActiveLine].Text.Contains(FWordToHighlight))
	                    break;
	                FActiveLine--;
	            }
	        }
	    }

	    public void ShowCaret()
	    {
	        ShowItem(FActiveLine);
	    }

        /// <summary>
        /// All lines joined together, each followed by Environment.NewLine.
        /// </summary>
        public string LogText
	    {
	        get
	        {
	            string log = "";
	            for (int i = 0; i < FLines.Count; i++)
	                log += FLines[i].Text + Environment.NewLine;
	            return log;
	        }
	    }

        #endregion

        /// <summary>
        /// One stored log line with the style index fixed when it was added.
        /// </summary>
        private struct LineInfo
        {
            public readonly string Text;
            public readonly byte StyleIndex;

            public LineInfo(string text, byte style)
            {
                Text = text;
                StyleIndex = style;
            }
        }

    }
}
