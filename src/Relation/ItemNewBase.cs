/*
 * Adds to ItemNew's data access a lookup of one user's row for an item in a given direction, built
 * on the inherited Load.
 */
using System;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Relation
{
    public class ItemNewBase : EntityDao<ItemNew>
    {
        private const string LoadQuery =
            @"SELECT * FROM ItemNew
              WHERE ItemType = @itemType AND ItemId = @itemId AND UserId = @userId
                    AND Direction = @direction AND IsRemoved = 0";

        /// <summary>
        /// The user's live row for the item in that direction, or null.
        /// </summary>
        public static ItemNew Load(Access access, ItemType itemType, Guid itemId, Guid userId, ItemDirection direction)
        {
            // Rows flagged IsRemoved never match, so only a live row comes back, and null when
            // there is none.
            var parameters = new Parameters
            {
                { "@itemType", itemType },
                { "@itemId", itemId },
                { "@userId", userId },
                { "@direction", direction }
            };
            return Load(access, LoadQuery, parameters);
        }
    }
}
