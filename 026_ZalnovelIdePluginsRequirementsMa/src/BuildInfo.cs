/*
 * Holds a fixed build identifier string for the plugin.
 */
namespace Zalnovel.Ide.Plugins.RequirementsManagement
{
	internal static class BuildInfo
	{
		public static string BuildId { get { return "20171211125047"; } }
	}
}
