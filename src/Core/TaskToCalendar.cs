using System;

namespace PELDEBEX.ServerCluster.Core
{
    /// <summary>
    /// Links an appointment to the task it was made from.
    /// </summary>
    public class TaskToCalendar
    {
        public Guid Id { get; set; }

        public Guid TaskId { get; set; }

        public Guid CalendarId { get; set; }
    }
}
