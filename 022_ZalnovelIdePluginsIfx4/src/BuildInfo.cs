/*
 * Supplies the plugin's build identifier, which PlugIn reports as its version.
 */
namespace Zalnovel.Ide.Plugins.Ifx4
{
	internal static class BuildInfo
	{
		public static string BuildId { get { return "20171219141317"; } }
	}
}
