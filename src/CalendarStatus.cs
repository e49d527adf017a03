using System;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// When a user is busy, and how it shows.
    /// </summary>
    public class CalendarStatus
    {
        public Guid OwnerId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int VisualStatusId { get; set; }
    }
}
