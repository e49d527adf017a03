using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Relation
{
    /// <summary>
    /// Writes item-new rows; each write stamps the row's Timestamp, so that the user's next sync
    /// sees the change.
    /// </summary>
    public static class ItemNewOps
    {
        private const string LoadAllQuery =
            "SELECT * FROM ItemNew WHERE ItemId = @itemId AND ItemType = @itemType AND IsRemoved = 0";

        public static Guid Insert(Access access, ItemNew itemNew)
        {
            itemNew.Timestamp = DateTime.UtcNow;
            return ItemNewBase.Insert(access, itemNew);
        }

        public static void Update(Access access, ItemNew itemNew)
        {
            itemNew.Timestamp = DateTime.UtcNow;
            ItemNewBase.Update(access, itemNew);
        }

        /// <summary>
        /// Every user's live row for the item.
        /// </summary>
        public static IList<ItemNew> LoadAll(Access access, Guid itemId, ItemType itemType)
        {
            var parameters = new Parameters { { "@itemId", itemId }, { "@itemType", itemType } };
            return ItemNewBase.LoadAll(access, LoadAllQuery, parameters);
        }
    }
}
