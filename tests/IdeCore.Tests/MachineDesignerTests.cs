using System.IO;
using System.Text;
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
                var saved = File.ReadAllText(first, Encoding.GetEncoding(1251)).Replace("Idle", "Wait").Replace("\n  Name\n", "\n  Name : Door\n");
                File.WriteAllText(first, saved, Encoding.GetEncoding(1251));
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
    }
}
