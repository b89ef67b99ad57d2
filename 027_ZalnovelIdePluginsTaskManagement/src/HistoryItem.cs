using System;

namespace Zalnovel.Ide.Plugins.TaskManagement
{
    /// <summary>
    /// One dated event of a goal in the exported history.
    /// </summary>
    class HistoryItem : IComparable<HistoryItem>
    {
        public DateTime Time;
        public string Event;
        public string Goal;

        /// <summary>
        /// Newest first, so the history page and the yearly table built from it both start with the
        /// latest events.
        /// </summary>
        public int CompareTo(HistoryItem other)
        {
            return other.Time.CompareTo(Time);
        }
    }
}
