/*
 * Exposes a fixed build identifier string that the console header displays.
 */
using System;

namespace Zalnovel.Console
{
    static class BuildInfo
    {
        public static string BuildId { get { return "20170819162801"; } }
    }
}
