/*
 * Exposes a fixed build identifier string for this plugin.
 */
namespace Zalnovel.Ide.Plugins.Upc
{
    internal static class BuildInfo
    {
        public static string BuildId => "20180111215209";
    }
}
