/*
 * Exposes a fixed build identifier string for the plugin through a static property.
 */
namespace Zalnovel.Ide.Plugins.Emv
{
    internal static class BuildInfo
    {
        public static string BuildId => "20180111215154";
    }
}
