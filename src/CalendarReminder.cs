using System;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// A reminder with its appointment's start.
    /// </summary>
    public class CalendarReminder : Reminder
    {
        public DateTime StartTime { get; set; }
    }
}
