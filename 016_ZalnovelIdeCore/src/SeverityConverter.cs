/*
 * A WPF value converter that turns a Severity into an icon. Error and warning each get their own
 * image, and any other value gets a lamp image. Each call creates a new BitmapImage.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Zalnovel.Ide;
using Zalnovel.Meta;

namespace Zalnovel.Ide.Core
{
    public class SeverityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a Severity; null or any other type throws at the cast.
            switch ((Severity)value)
            {
                case Severity.Error: return new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Core;component/error.png"));
                case Severity.Warning: return new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Core;component/warning.png"));
            }
            return new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Core;component/lamp.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Works only one way: converting back always gives null.
            return null;
        }
    }
}
