using System;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// The fields of an appointment that the search index takes.
    /// </summary>
    public class CalendarIndex
    {
        public Guid Id { get; set; }

        public Guid OwnerId { get; set; }

        public string Subject { get; set; }
    }
}
