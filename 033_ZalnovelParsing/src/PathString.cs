/*
 * Splits a path at its first backslash into a root and a remainder, so "a\\b\\c" gives "a" and
 * "b\\c", and a path with no backslash gives itself and an empty string.
 */
using System;

namespace Zalnovel.Parsing
{
    public static class PathString
    {
        public static void Split(string path,out string root,out string relative)
        {
            int p = path.IndexOf('\\');
            if(p>-1)
            {
                root = path.Substring(0, p);
                relative = path.Substring(p + 1);
            }
            else
            {
                root = path;
                relative = string.Empty;
            }
        }
    }
}
