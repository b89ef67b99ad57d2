// Stand-in for the maker's Zalnovel.Platform library: the file copy 018 calls.
using System.IO;

namespace Zalnovel.Platform
{
    public static class Document
    {
        /// <summary>
        /// Copies the file, replacing the target.
        /// </summary>
        public static void Copy(string source, string target)
        {
            File.Copy(source, target, true);
        }
    }
}
