using System;

namespace PELDEBEX.ServerCluster.Calendar
{
    /// <summary>
    /// An owner's calendar shared with a subscriber.
    /// </summary>
    public class SharedCalendar
    {
        public Guid Id { get; set; }

        public Guid OwnerId { get; set; }

        public Guid SubscriberUserId { get; set; }

        public bool IsRemoved { get; set; }
    }
}
