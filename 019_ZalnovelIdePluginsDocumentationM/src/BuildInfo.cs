/*
 * Holds the build identifier that PlugIn reports as its Version.
 */
namespace Zalnovel.Ide.Plugins.DocumentationManagement
{
  internal static class BuildInfo
  {
    public static string BuildId => "20171219141320";
  }
}
