using System;
using System.IO;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// The temporary files folder of the plugin, set from the "TemporaryFiles" option on load.
	/// </summary>
	public static class PluginTemporary
	{
		public static string Temp { get; set; }

		/// <summary>
		/// A new, not yet created, folder name under Temp (the system temporary folder when Temp is
		/// not set).
		/// </summary>
		public static string RequestTemporaryFolder()
		{
			var root = string.IsNullOrEmpty(Temp) ? Path.GetTempPath() : Temp;
			return Path.Combine(root, Guid.NewGuid().ToString("N"));
		}
	}
}
