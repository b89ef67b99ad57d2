/*
 * Derives names from file paths and dotted message names. ContextOf walks a path upward to the
 * nearest component starting with "t0", and GoalOf returns that component's name. The dotted
 * helpers split on the last '.', and GetComponentNameAndTarget turns a backslash path under a root
 * into a dotted name plus a trailing goal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalnovel.Model;

namespace Zalnovel.Core
{
    public static class ProjectInfrastructure
    {
        public static string ContextOf(string x)
        {
            // Each pass drops the last path component; on Windows "a\t01\b\c.txt" climbs to
            // "a\t01" and returns it, while a path with no such component yields an empty string.
            while (!String.IsNullOrEmpty(x))
            {
                var fileName = Path.GetFileName(x);
                
                if (fileName.StartsWith("t0"))
                    return x;

                var dirName = Path.GetDirectoryName(x);
                if (String.IsNullOrEmpty(dirName))
                    return "";
                x = dirName;
            }
            return "";


        }
        public static string ProtocolOf(string message)
        {
            // For "A.B.Msg" this gives "A.B"; no dot, or a dot only at index 0, gives an empty
            // protocol.
            var dotIdx = message.LastIndexOf(".", StringComparison.Ordinal);

            return dotIdx > 0 ? message.Substring(0, dotIdx) : "";
        }

        public static string MessageNameOf(string message)
        {
            // Mirrors ProtocolOf: "A.B.Msg" gives "Msg", and a name whose last dot is at index 0
            // is returned unchanged.
            var dotIdx = message.LastIndexOf(".", StringComparison.Ordinal);

            return dotIdx > 0 ? message.Substring(dotIdx + 1) : message;
        }

        public static string ComponentNameOf(string x)
        {
            // Names without the "Eldavel." prefix are placed under the InterchangeFormats
            // namespace.
            return x.StartsWith("Eldavel.") ?  x : "Eldavel.InterchangeFormats." + x;
        }

        public static string UnitNameOf(string p)
        {
            var dotIdx = p.LastIndexOf(".", StringComparison.Ordinal);
            // With no dot LastIndexOf returns -1, so the whole string is returned.
            return p.Substring(dotIdx + 1);
        }

        public static string GoalOf(string x)
        {
            var root = ContextOf(x);
            if (String.IsNullOrEmpty(root))
                return "";
            return Path.GetFileName(root);
        }


        public static int ToGeneration(string p, int byDefault = 0)
        {
            int result;
            if (Int32.TryParse(p, out result))
                return result;
            return byDefault;
        }

        public static string MakeStringList(IList<string> list)
        {
            string lst = "";
            var sz = list.Count;
            if (sz <= 1) return "";

            // Each item is quoted and the items are joined with commas, so items a and b become
            // "a", "b".
            lst = lst + "\"" + list[0 ]+ "\"";
            for (int i=1;i<sz;i++)
                lst = lst + ", \"" + list[i]+ "\"";
        

            return lst;
        }

        public static void GetComponentNameAndTarget(string root, string path, out string name, out string goal)
        {
            var goalSep = path.LastIndexOf("\\", StringComparison.Ordinal);
            // The +1 skips the separator after the root; for root "C:\r" and path "C:\r\x\y\g",
            // goal is "g" and name is "x.y".
            var lenRoot = root.Length+1;
            if (goalSep > lenRoot)
            {
                goal = path.Substring(goalSep + 1);
                name = path.Substring(lenRoot, goalSep - lenRoot).Replace("\\", ".");
            }
            else
            {
                goal = "";
                name = goalSep < 0 ? path : path.Substring(goalSep);                
            }
        }
    }
}
