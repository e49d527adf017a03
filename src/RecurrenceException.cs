using System;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// A changed or deleted occurrence of a series.
    /// </summary>
    public class RecurrenceException
    {
        public bool Deleted { get; set; }

        public DateTime OriginalDate { get; set; }

        public CalendarLong CalendarLong { get; set; }
    }
}
