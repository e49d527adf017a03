using System;

namespace PELDEBEX.ServerCluster.Object
{
    /// <summary>
    /// A reference to one entity of the server by its type and id.
    /// </summary>
    public class Entity
    {
        public Entity(EntityType entityType, Guid id)
        {
            EntityType = entityType;
            Id = id;
        }

        public EntityType EntityType { get; set; }

        public Guid Id { get; set; }
    }
}
