/*
 * Groups the history items of one year into twelve month buckets, which the constructor creates up
 * front with their year and 1-based month.
 */
using System;
using Zalnovel.Model;
using System.Windows.Forms;

namespace Zalnovel.Ide.Plugins.TaskManagement
{
    class YearGroup
    {
        public readonly MonthGroup[] Months = new MonthGroup[12];

        public YearGroup(Int32 year)
        {
            for (Int32 i = 0; i < 12; i++)
            {
                Months[i] = new MonthGroup();
                Months[i].Year = year;
                Months[i].Month = i + 1;
            }
        }

        public void AddItem(HistoryItem h)
        {
            // An item whose Time is in March has Month 3 and goes into Months[2].
            this.Months[h.Time.Month - 1].AddItem(h);
        }
    }
}
