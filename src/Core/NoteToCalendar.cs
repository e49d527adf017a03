using System;

namespace PELDEBEX.ServerCluster.Core
{
    /// <summary>
    /// Links an appointment to the note it was made from.
    /// </summary>
    public class NoteToCalendar
    {
        public Guid Id { get; set; }

        public Guid NoteId { get; set; }

        public Guid CalendarId { get; set; }
    }
}
