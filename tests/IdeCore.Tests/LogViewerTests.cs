/*
 * Tests of the LogViewer control, taken from a sized ScrollableViewer host. They check how records
 * are stored and how the count cap clears them, and paint the control into a bitmap to check the
 * colours of tagged lines. Word search is driven through the private SetWordToFind. Selection copy
 * is tested by setting private selection fields through reflection.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Zalnovel.Controls.LogViewer;

// Windows Forms and GDI+ under Mono are not safe across threads: the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IdeCore.Tests
{
    public class LogViewerTests
    {
        private static LogViewer NewViewer()
        {
            // The host is given a size so the viewer has an area to paint; the bitmap below takes
            // the viewer's Width and Height.
            var host = new ScrollableViewer { Size = new Size(400, 200) };
            return host.Viewer;
        }

        [Fact]
        public void AddedLinesAreKeptAndTheCapClearsTheLog()
        {
            var viewer = NewViewer();
            viewer.AppendText("one\ntwo\nthree\n");
            Assert.Equal(3, viewer.RecordsCount);
            Assert.Equal("two", viewer.GetLine(1));
            // LogText ends every record, the last one included, with Environment.NewLine.
            Assert.Equal(string.Concat("one", System.Environment.NewLine, "two", System.Environment.NewLine, "three", System.Environment.NewLine), viewer.LogText);

            // Once the count passes the cap of 3, the fourth line empties the log, rather than
            // dropping only the oldest record.
            viewer.MaxRecordsCount = 3;
            viewer.AddLine("four");
            Assert.Equal(0, viewer.RecordsCount);
        }

        [Fact]
        public void TaggedLinesArePaintedInTheirColours()
        {
            var viewer = NewViewer();
            viewer.AddLine("[ERROR] failed");
            viewer.AddLine("[HOST] Exit with code 0");
            viewer.AddLine("plain");
            using (var bmp = new Bitmap(viewer.Width, viewer.Height))
            {
                // OnPaint is protected, so it is called through reflection to draw into the bitmap
                // without showing a window.
                using (var g = Graphics.FromImage(bmp))
                    typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(viewer, new object[] { new PaintEventArgs(g, new Rectangle(0, 0, bmp.Width, bmp.Height)) });
                // Row 0 is an "[ERROR]" line and should have red pixels. Row 1 is a "[HOST]" line
                // and should have green ones. Row 2 is plain text with no red.
                Assert.True(HasColour(bmp, 0, c => c.R > 200 && c.G < 80 && c.B < 80));
                Assert.True(HasColour(bmp, 1, c => c.G > 100 && c.R < 80 && c.B < 80));
                Assert.False(HasColour(bmp, 2, c => c.R > 200 && c.G < 80 && c.B < 80));
            }
        }

        private static bool HasColour(Bitmap bmp, int row, System.Func<Color, bool> test)
        {
            // Scans a band 16 pixels high for each row, from x = 52 to the right edge; row 1
            // covers y = 16 to 31.
            for (var y = row * 16; y < row * 16 + 16; y++)
                for (var x = 52; x < bmp.Width; x++)
                    if (test(bmp.GetPixel(x, y))) return true;
            return false;
        }

        [Fact]
        public void NextAndPreviousWordMoveBetweenMatchingLines()
        {
            var viewer = NewViewer();
            foreach (var l in new[] { "a", "key 1", "b", "key 2", "c" }) viewer.AddLine(l);
            // Setting the word selects its first match: record 1 of records 0 to 4.
            typeof(LogViewer).GetMethod("SetWordToFind", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(viewer, new object[] { "key" });
            Assert.Equal(1, viewer.SelectedIndex);
            viewer.GoToNextWordInstance();
            Assert.Equal(3, viewer.SelectedIndex);
            viewer.GoToNextWordInstance();
            Assert.Equal(5, viewer.SelectedIndex);
            // Going back retraces the same stops: 5, then 3, then 1.
            viewer.GoToPrevWordInstance();
            Assert.Equal(3, viewer.SelectedIndex);
            viewer.GoToPrevWordInstance();
            Assert.Equal(1, viewer.SelectedIndex);
        }

        [Fact]
        public void CopyTakesOnlyTheSelectedColumnsOfExistingLines()
        {
            var viewer = NewViewer();
            viewer.AppendText("abcdef\nxy\n");
            var nl = System.Environment.NewLine;
            // In block mode the corners give columns 1 to 4 on rows 0 and 1: "bcd" from "abcdef"
            // and "y" from "xy", each with a newline.
            Assert.Equal("bcd" + nl + "y" + nl, Selected(viewer, new Point(4, 0), new Point(1, 1), true));
            // In line mode the end lies on row 2, which does not exist, so only "xy" and its
            // newline are copied.
            Assert.Equal("xy" + nl, Selected(viewer, new Point(0, 1), new Point(3, 2), false));
            // A start column past the end of "xy" leaves only the newline.
            Assert.Equal(nl, Selected(viewer, new Point(5, 1), new Point(9, 1), false));
        }

        private static string Selected(LogViewer viewer, Point start, Point end, bool block)
        {
            // The tuples carry object values so the Point fields and the bool field can be set in
            // one loop.
            foreach (var f in new[] { ("FSelectionStart", (object)start), ("FSelectionEnd", end), ("FIsBlockSelectionMode", block) })
                typeof(LogViewer).GetField(f.Item1, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewer, f.Item2);
            return viewer.GetSelectedText();
        }
    }
}
