using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Relation
{
    /// <summary>
    /// One user's view of an item: whether it is known and read, and when it last changed for
    /// that user's sync.
    /// </summary>
    public class ItemNew
    {
        public Guid Id { get; set; }

        public Guid ItemId { get; set; }

        public ItemType ItemType { get; set; }

        public Guid UserId { get; set; }

        public ItemDirection Direction { get; set; }

        public bool IsKnown { get; set; }

        public bool IsRead { get; set; }

        public DateTime Timestamp { get; set; }

        public int Version { get; set; }

        public bool IsRemoved { get; set; }
    }
}
