namespace Zalnovel.Ide.Plugins.TaskManagement
{
    /// <summary>
    /// Counts the goals opened, sent to review and closed in one month.
    /// </summary>
    class MonthGroup
    {
        public int Year;
        public int Month;
        public int Opened;
        public int OnReview;
        public int Closed;

        /// <summary>
        /// The kind of event is read from the ending ExportStatisticsAction gives its text.
        /// </summary>
        public void AddItem(HistoryItem h)
        {
            if (h.Event.EndsWith(" Открыта"))
                Opened++;
            else if (h.Event.EndsWith("**Начато ревью.**"))
                OnReview++;
            else if (h.Event.EndsWith("**Завершена.**</color>"))
                Closed++;
        }
    }
}
