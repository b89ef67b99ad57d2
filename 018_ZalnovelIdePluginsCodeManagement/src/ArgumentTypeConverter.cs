/*
 * One-way WPF value converter that maps an argument type name to an icon loaded through ImageCache
 * from the plugin's pack resources. Exact type names are tried first. Then the prefixes map<,
 * list< and vector< are tried. Anything else gets the generic object icon.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement {
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using Zalnovel.Ide.Core;

	public class ArgumentTypeConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// A direct cast, so a non-string value throws InvalidCastException, while null passes
			// through and falls to the object icon.
			var v = (string)value;
			
			if (!string.IsNullOrEmpty(v)) {
				switch (v) {
						
						case "string":
							return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/string.png");
						case "bool":
							return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/bool.png");
						case "int":
							return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/integericon.png");
						case "byte":
							return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/byte.png");
						case "message":
							return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/message.png");
						case "double":
							return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/double.png");
						case "float":
							// float shares the generic number icon rather than having its own.
							return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/number.png");
						// "vector<byte>" is matched exactly here before the general vector< prefix
						// test below, so it gets the byte-vector icon instead of vector.png.
						case "vector<byte>":
							return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/bytevector.png");
						case "timestamp_t":
							return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/time.png");
						default:
							// Only map< is tested inside default. After the break, the list< and
							// vector< tests below run, e.g. "vector<int>" reaches vector.png.
							if (v.StartsWith("map<"))
								return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/map.png");
							break;
					}	
					if (v.StartsWith("list<"))
						return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/list.png");
					if (v.StartsWith("vector<"))
						return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/vector.png");
			}
			// Reached for null, empty or unrecognised names such as "uint" or "set<int>".
			return ImageCache.LoadImage(@"pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/object.png");
		}
		
		/// <summary>
		/// Only the forward conversion is meaningful; converting back always yields null.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			return null;
		}
	}
}
