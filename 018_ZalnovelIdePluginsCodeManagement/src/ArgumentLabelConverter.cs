/*
 * WPF value converter that turns an ArgumentDescriptor into a label, appending " - default: " and
 * its default value when it has one. It works one way only.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement {
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using Zalnovel.Ide.Core;
	using Zalnovel.Ide.Plugins.ProjectMetaData;
	
	public class ArgumentLabelConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			var arg = value as ArgumentDescriptor;
			if (arg != null) {
				return arg.HaveDefault ? arg + " - default: " + arg.GetDefaultTypeValue(false) : arg.ToString();
			} else {
				return "";
			}
		}
		
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			return null;
		}
	}
}
