/*
 * Round-trip tests of MachineDesigner's saved model, using temp files in code page 1251. A default
 * model is saved and then edited as text. It is loaded and saved again, and the text must come
 * back unchanged. The second test does the same under ru-RU, with one coordinate made fractional.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using Zalnovel.Controls.MachineEditor;
using Zalnovel.Parsing;

namespace IdeCore.Tests
{
    public class MachineDesignerTests
    {
        [Fact]
        public void SavedModelLoadsBackUnchanged()
        {
            var first = Path.GetTempFileName();
            var second = Path.GetTempFileName();
            try
            {
                new MachineDesigner().SaveToFile(first);
                // Renames "Idle" and fills the empty "Name" key, so the round trip carries values
                // the designer did not write itself.
                var saved = File.ReadAllText(first, Encoding.GetEncoding(1251)).Replace("Idle", "Wait").Replace("\n  Name\n", "\n  Name : Door\n");
                File.WriteAllText(first, saved, Encoding.GetEncoding(1251));
                // IsChanged starts true so the test can see LoadStoredData reset it.
                var designer = new MachineDesigner { IsChanged = true };
                designer.LoadStoredData(MetaTextParser.ParseFile(first, null));
                Assert.False(designer.IsChanged);
                designer.SaveToFile(second);
                var text = File.ReadAllText(second, Encoding.GetEncoding(1251));
                Assert.Contains("\n  Name : Door\n", text);
                Assert.Equal(saved, text);
            }
            finally
            {
                File.Delete(first);
                File.Delete(second);
            }
        }

        [Fact]
        public void FractionalCoordinatesLoadUnderACommaCulture()
        {
            var file = Path.GetTempFileName();
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // ru-RU uses a comma as the decimal separator, while the file writes "n.5" with a
                // point.
                CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
                new MachineDesigner().SaveToFile(file);
                // The count of 1 edits only the first "X : digits" match.
                var saved = new Regex(@"X : (\d+)").Replace(File.ReadAllText(file, Encoding.GetEncoding(1251)), "X : $1.5", 1);
                File.WriteAllText(file, saved, Encoding.GetEncoding(1251));
                var designer = new MachineDesigner();
                designer.LoadStoredData(MetaTextParser.ParseFile(file, null));
                designer.SaveToFile(file);
                Assert.Equal(saved, File.ReadAllText(file, Encoding.GetEncoding(1251)));
            }
            finally
            {
                // The culture is restored in finally, so later code on this thread runs under the
                // original one.
                CultureInfo.CurrentCulture = culture;
                File.Delete(file);
            }
        }
    }
}
