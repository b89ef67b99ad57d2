/*
 * Holds a fixed build identifier, exposed as a read-only static string.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement
{
    static class BuildInfo
    {

        public static string BuildId
        {
            get { return "20171211134402"; }
        }
    }
}
