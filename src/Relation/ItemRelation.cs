using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Relation
{
    /// <summary>
    /// Relates an entity (the left side) to an item (the right side).
    /// </summary>
    public class ItemRelation
    {
        public Guid Id { get; set; }

        public EntityType LeftType { get; set; }

        public Guid LeftId { get; set; }

        public ItemType RightType { get; set; }

        public Guid RightId { get; set; }

        public bool IsRemoved { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ItemRelation other && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
