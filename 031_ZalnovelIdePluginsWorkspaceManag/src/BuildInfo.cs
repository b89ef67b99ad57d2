/*
 * Build identifier string that PlugIn.Version returns, fixed in the code.
 */
namespace Zalnovel.Ide.Plugins.WorkspaceManagement {
    static class BuildInfo {

        public static string BuildId {
            get { return "20171219141317"; }
        }

    }

}
