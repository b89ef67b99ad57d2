using System.Windows;
using System.Windows.Controls;

namespace Zalnovel.Ide.Plugins.BuildManagement
{
    public partial class BuildConfiguration : UserControl
    {
        public BuildConfiguration()
        {
            // Loads the XAML layout; edEditor stays null until this runs.
            InitializeComponent();
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
