using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.BuildManagement
{
    public partial class BuildConfiguration : UserControl
    {
        private string FFileName;
        private MetaTextLine FData;

        public BuildConfiguration()
        {
            // Loads the XAML layout; edEditor stays null until this runs.
            InitializeComponent();
        }

        internal void Edit(string fileName)
        {
            FFileName = fileName;
            FData = MetaTextParser.ParseFile(fileName);
            // build.config has no descriptor of its own: its lines describe themselves.
            edEditor.Edit(FData, FData);
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // As the settings editor saves the options: code page 1251, the first character of
            // Serialize("") dropped.
            File.WriteAllText(FFileName, FData.Serialize("").Substring(1), Encoding.GetEncoding(1251));
        }
    }
}
