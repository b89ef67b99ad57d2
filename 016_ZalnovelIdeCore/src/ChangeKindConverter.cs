/*
 * Turns a ChangeKind binding value into an icon, building a new BitmapImage from the
 * Zalnovel.Ide.Core resources on each call.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Zalnovel.Model;

namespace Zalnovel.Ide.Core
{
	/// <summary>
	/// Maps ChangeKind to an icon. Any value other than Improvement and FixedBug gets the performance
	/// icon.
	/// </summary>
	public class ChangeKindConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unboxing throws if the value is null or not a ChangeKind.
			switch((ChangeKind)value)
			{
				case ChangeKind.Improvement:
					return new BitmapImage(new Uri(@"pack://application:,,,/Zalnovel.Ide.Core;component/improvement.png"));
				case ChangeKind.FixedBug:
					return new BitmapImage(new Uri(@"pack://application:,,,/Zalnovel.Ide.Core;component/bug.png"));
				default:
					return new BitmapImage(new Uri(@"pack://application:,,,/Zalnovel.Ide.Core;component/performance.png"));
			}
		}

		/// <summary>
		/// One-way only: converting back always gives null.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		#endregion IValueConverter Members
	}
}
