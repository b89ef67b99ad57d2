/*
 * Fixed build identifier that PlugIn returns as its Version.
 */
namespace Zalnovel.Ide.Plugins.ReleaseValidator {
  internal static class BuildInfo {
    public static string BuildId {
      get {
        return "20171219141315";
      }
    }
  }
}
