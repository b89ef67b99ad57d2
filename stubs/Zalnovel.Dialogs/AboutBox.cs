// Stand-in for the maker's Zalnovel.Dialogs library: the modal "about" window that lists the IDE core and each plug-in (015 MainWindow).
using System.Windows;
using System.Windows.Controls;

namespace Zalnovel.Dialogs
{
    public class AboutBox : Window
    {
        private readonly StackPanel FProducts = new StackPanel { Margin = new Thickness(10) };

        public AboutBox()
        {
            Title = "О программе";
            Width = 500;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = new ScrollViewer { Content = FProducts, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void AddProductInfo(string name, string copyright, string version)
        {
            FProducts.Children.Add(new TextBlock { Text = name + "  " + version, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 6, 0, 0) });
            FProducts.Children.Add(new TextBlock { Text = copyright });
        }
    }
}
