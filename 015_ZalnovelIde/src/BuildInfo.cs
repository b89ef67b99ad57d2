using System.IO;

namespace Zalnovel.Ide
{
    /// <summary>
    /// The build identifier shown for the IDE core in the about box: the time the program was built.
    /// </summary>
    internal static class BuildInfo
    {
        public static string BuildId
        {
            get { return File.GetLastWriteTime(typeof(BuildInfo).Assembly.Location).ToString("yyyyMMddHHmmss"); }
        }
    }
}
