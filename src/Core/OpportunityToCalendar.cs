using System;

namespace PELDEBEX.ServerCluster.Core
{
    /// <summary>
    /// Links an appointment to the opportunity it was made from.
    /// </summary>
    public class OpportunityToCalendar
    {
        public Guid Id { get; set; }

        public Guid OpportunityId { get; set; }

        public Guid CalendarId { get; set; }
    }
}
