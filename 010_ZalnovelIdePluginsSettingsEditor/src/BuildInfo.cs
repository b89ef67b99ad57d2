/*
 * Supplies a fixed build identifier that the plugin reports as its version.
 */
namespace Zalnovel.Ide.Plugins.SettingsEditor
{
	internal static class BuildInfo
	{
		public static string BuildId
		{
			get
			{
				return "20171124132510";
			}
		}
	}
}
