using System;

namespace PELDEBEX.ServerCluster.Core
{
    /// <summary>
    /// Links an appointment to the phone it was made from.
    /// </summary>
    public class PhoneToCalendar
    {
        public Guid Id { get; set; }

        public Guid PhoneId { get; set; }

        public Guid CalendarId { get; set; }
    }
}
