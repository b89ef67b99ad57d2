// Stand-in for the window library (MahApps.Metro renamed Zalnovel.Metro): MetroWindow, the base of 015's MainWindow, is a plain WPF window.
using System.Windows;

namespace Zalnovel.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
