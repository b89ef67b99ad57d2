/*
 * Exposes a fixed build identifier string compiled into the plugin.
 */
using Zalnovel.Core;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	internal static class BuildInfo
	{
		public static string BuildId { get { return "20171219141314"; } }
	}
}
