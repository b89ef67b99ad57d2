/*
 * Holds shared WPF layout values: a corner radius of 1 and left and right margins of 2.
 */
using System.Windows;

namespace Zalnovel.Ide.Plugins.ProductManagement
{
    static class WpfHelper
    {
        public static CornerRadius Radius = new CornerRadius(1);
        public static Thickness StdMargin = new Thickness(2, 0, 2, 0);
 


    }
}
