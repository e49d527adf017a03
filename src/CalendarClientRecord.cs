using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// Tells clients that an appointment was created, updated or deleted, and which entities it
    /// is related to.
    /// </summary>
    public class CalendarClientRecord
    {
        public CalendarClientRecord(CalendarMessageType type, Guid ownerId, Calendar calendar, List<Entity> clients)
        {
            Type = type;
            OwnerId = ownerId;
            Calendar = calendar;
            Clients = clients;
        }

        public CalendarMessageType Type { get; }

        public Guid OwnerId { get; }

        public Calendar Calendar { get; }

        public List<Entity> Clients { get; }
    }
}
