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
                var designer = new MachineDesigner { IsChanged = true };
                designer.LoadStoredData(MetaTextParser.ParseFile(first, null));
                Assert.False(designer.IsChanged);
                designer.SaveToFile(second);
                var text = File.ReadAllText(second, Encoding.GetEncoding(1251));
                Assert.Equal(File.ReadAllText(first, Encoding.GetEncoding(1251)), text);
                Assert.Contains("Start", text);
                Assert.Contains("End", text);
            }
            finally
            {
                File.Delete(first);
                File.Delete(second);
            }
        }
    }
}
