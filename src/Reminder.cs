using System;

namespace PELDEBEX.ServerCluster.Calendar
{
    public class Reminder
    {
        public Guid Id { get; set; }

        public Guid CalendarId { get; set; }

        /// <summary>
        /// Minutes before the appointment's start.
        /// </summary>
        public int TimeBeforeStart { get; set; }

        public bool IsRemoved { get; set; }
    }
}
