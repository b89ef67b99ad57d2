/*
 * Plugin tests, each with its own fresh folder that Dispose removes. One checks that
 * ReleaseConflicts.Find reports a library only when a .utc file of the same name sits next to it
 * in the top folder. The other saves settings with Cyrillic values and a nested key, then parses
 * the file back.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zalnovel.Ide.Plugins.ReleaseValidator.Actions;
using Zalnovel.Ide.Plugins.SettingsEditor;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace IdePlugins.Tests
{
    public class IdePluginsTests : IDisposable
    {
        private readonly string FDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public IdePluginsTests()
        {
            Directory.CreateDirectory(FDir);
        }

        public void Dispose()
        {
            Directory.Delete(FDir, true);
        }

        [Fact]
        public void ReleaseValidatorPicksOnlyLibrariesWithAUtcTwin()
        {
            // a.dll has an a.utc twin; b.dll has none, and c.utc has no library.
            foreach (var name in new[] { "a.dll", "a.utc", "b.dll", "c.utc" })
                File.WriteAllText(Path.Combine(FDir, name), "");
            // The d.dll and d.utc pair in a subfolder is not reported, so Find looks only in the
            // top folder.
            Directory.CreateDirectory(Path.Combine(FDir, "sub"));
            File.WriteAllText(Path.Combine(FDir, "sub", "d.dll"), "");
            File.WriteAllText(Path.Combine(FDir, "sub", "d.utc"), "");

            Assert.Equal(new[] { "a.dll" }, ReleaseConflicts.Find(FDir).Select(Path.GetFileName));
        }

        [Fact]
        public void SavedSettingsReadBackAsTheIdeReadsThem()
        {
            var path = Path.Combine(FDir, "Zalnovel.Ide.settings");
            var options = MetaTextParser.Parse("Workspace : D:\\Рабочее пространство\nSvnUser : Пётр\n  Group : Разработка\n", null);

            PlugIn.SaveSettings(path, options);

            var read = MetaTextParser.ParseFile(path);
            Assert.Equal("D:\\Рабочее пространство", read.Select("Workspace").KeyValue);
            // The nested key is read with a backslash path, parent first.
            Assert.Equal("Разработка", read.Select("SvnUser\\Group").KeyValue);
            // The whole tree serializes the same after the save, not just the two values checked.
            Assert.Equal(options.Serialize(""), read.Serialize(""));
        }
    }
}
