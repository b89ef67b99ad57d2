/*
 * Converts a tree row's integer nesting level into a left margin of 19 units per level for WPF
 * bindings; for example, level 2 gives Thickness(38, 0, 0, 0). Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zalnovel.Ide.Plugins.Emv
{
    public class LevelToIndentConverter : IValueConverter
    {
        private const double CIndentSize = 19.0;

        public object Convert(object o, Type type, object parameter,
            CultureInfo culture)
        {
            return new Thickness((int)o * CIndentSize, 0, 0, 0);
        }

        public object ConvertBack(object o, Type type, object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
