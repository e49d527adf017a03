using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// An appointment with the fields of one user's item-new row.
    /// </summary>
    public class CalendarUser : Calendar
    {
        public Guid ItemNewId { get; set; }

        public ItemDirection ItemNewDirection { get; set; }

        public bool ItemNewIsKnown { get; set; }

        public bool ItemNewIsRead { get; set; }

        public DateTime ItemNewTimestamp { get; set; }

        public int ItemNewVersion { get; set; }

        public bool ItemNewIsRemoved { get; set; }
    }
}
