using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Relation
{
    /// <summary>
    /// Tells the server that items were related to an entity. The server hands its implementation
    /// to CalendarService.
    /// </summary>
    public interface IRelationMessageService
    {
        void OnSaved(Entity entity, ItemType itemType, IList<Guid> ids);
    }
}
