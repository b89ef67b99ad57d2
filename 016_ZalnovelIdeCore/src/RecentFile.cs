/*
 * Holds the name, plugin, meta info and icon of a recently opened file as plain settable strings
 * for the IRecentFile contract.
 */
using Zalnovel.Ide.Common;

namespace Zalnovel.Ide.Core
{
    public class RecentFile:IRecentFile
    {
        public string Name
        {
            get;
            set;
        }
        public string Plugin
        {
            get;
            set;
        }
        public string MetaInfo
        {
            get;
            set;
        }
        public string Icon
        {
            get;
            set;
        }

    }
}
