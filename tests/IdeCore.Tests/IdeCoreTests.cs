/*
 * Tests of IDE core helpers, each one using its own empty temp file that Dispose deletes. They
 * check that the recent-files list persists its order, and that the encoding is picked from a byte
 * order mark or falls back to 1251. They also check that CachedAction rescans a file only after
 * its write time moves forward, and that autocomplete replaces only the token before the caret.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Ide.Core;
using Zalnovel.Model;

namespace IdeCore.Tests
{
    public class IdeCoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own file from
        /// GetTempFileName.
        /// </summary>
        private readonly string FFile = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(FFile);
        }

        [Fact]
        public void RecentFilesAreSavedAndLoadedMostRecentFirst()
        {
            var mru = new MostRecentFileListController();
            // There is no explicit save: the second controller reads what this one wrote, so Add
            // and RecentFileOpened must write to the file given to Load.
            mru.Load(FFile);
            mru.Add(new RecentFile { Name = "a.test", Plugin = "Tests", MetaInfo = "first", Icon = "test" });
            mru.Add(new RecentFile { Name = "b.test", Plugin = "Tests", MetaInfo = "second", Icon = "test" });
            // Reopening a.test moves it ahead of b.test, even though b.test was added later.
            mru.RecentFileOpened("a.test");

            var loaded = new MostRecentFileListController();
            loaded.Load(FFile);
            Assert.Equal(new[] { "a.test", "b.test" }, new[] { loaded.Files[0].Name, loaded.Files[1].Name });
            Assert.Equal("first", loaded.Files[0].MetaInfo);
            Assert.Equal("test", loaded.Files[0].Icon);
        }

        /// <summary>
        /// EF BB BF is the UTF-8 mark (65001) and FE FF is the big-endian UTF-16 mark (1201). Bytes
        /// with no mark give 1251, even when they end in D0, a UTF-8 lead byte with nothing after
        /// it.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0xEF, 0xBB, 0xBF, 0xD0, 0x9F }, 65001)]
        [InlineData(new byte[] { 0xFE, 0xFF, 0x00, 0x41 }, 1201)]
        [InlineData(new byte[] { 0xCF, 0xF0 }, 1251)]
        [InlineData(new byte[] { 0x41, 0x42, 0xD0 }, 1251)]
        public void EncodingIsDetectedFromTheBytes(byte[] content, int codePage)
        {
            File.WriteAllBytes(FFile, content);
            Assert.Equal(codePage, EncodingType.GetType(FFile).CodePage);
        }

        [Fact]
        public void CachedActionRereadsOnlyANewerFile()
        {
            File.WriteAllText(FFile, "A : 1\nB : 2\n");
            var action = new CachedAction();
            var keys = new List<string>();
            action.Scan(FFile, n => keys.Add(n.Key));
            // The second scan finds the file unchanged and adds no keys.
            action.Scan(FFile, n => keys.Add(n.Key));
            Assert.Equal(new[] { "A", "B" }, keys);
            // Moving the write time a minute ahead makes the next scan read the file again, so A
            // and B are added twice, for 4 keys.
            File.SetLastWriteTime(FFile, DateTime.Now.AddMinutes(1));
            action.Scan(FFile, n => keys.Add(n.Key));
            Assert.Equal(4, keys.Count);
        }

        [Fact]
        public void AutocompleteReplacesTheTokenBeforeTheCaret()
        {
            var box = new FastColoredTextBox { Text = "  obj.fi" };
            // The caret sits at column 8, just after "fi".
            box.Selection.Start = box.Selection.End = new Place(8, 0);
            // The provider receives only "obj", the part before the dot, and returns whole dotted
            // names.
            var manager = new AutoCompleteManager(token => token == "obj" ? new List<string> { "obj.first" } : new List<string>());
            Assert.True(manager.TryToExpand(box));
            // "obj.fi" becomes "obj.first" and the two leading spaces stay.
            Assert.Equal("  obj.first", box.Lines[0]);
            // A word at the start of the line, and a word after other text, are replaced alone.
            foreach (var text in new[] { "obj.fi", "x obj.fi" })
            {
                var other = new FastColoredTextBox { Text = text };
                other.Selection.Start = other.Selection.End = new Place(text.Length, 0);
                Assert.True(manager.TryToExpand(other));
                Assert.Equal(text.Replace("obj.fi", "obj.first"), other.Lines[0]);
            }
            // With no candidates for "x", TryToExpand reports false.
            Assert.False(manager.TryToExpand(new FastColoredTextBox { Text = "x" }));
        }
    }
}
