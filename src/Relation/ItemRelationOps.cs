/*
 * Reads, adds and removes ItemRelation rows, which link an entity on the left to an item on the
 * right. LoadAll skips rows flagged as removed, while Delete drops matching rows outright whatever
 * their flag. Inserts go through EntityDao<ItemRelation> one row at a time.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Relation
{
    public static class ItemRelationOps
    {
        private const string LoadAllQuery =
            "SELECT * FROM ItemRelation WHERE RightType = @rightType AND RightId = @rightId AND IsRemoved = 0";

        private const string DeleteQuery =
            @"DELETE FROM ItemRelation
              WHERE LeftType = @leftType AND LeftId = @leftId AND RightType = @rightType AND RightId = @rightId";

        /// <summary>
        /// The live relations whose right side is the item.
        /// </summary>
        public static IList<ItemRelation> LoadAll(Access access, ItemType itemType, Guid itemId)
        {
            var parameters = new Parameters { { "@rightType", itemType }, { "@rightId", itemId } };
            return EntityDao<ItemRelation>.LoadAll(access, LoadAllQuery, parameters);
        }

        public static void Insert(Access access, ItemRelation itemRelation)
        {
            EntityDao<ItemRelation>.Insert(access, itemRelation);
        }

        public static void Insert(Access access, IEnumerable<ItemRelation> itemRelations)
        {
            // Each relation gets its own insert and a new Id if it had none. An empty sequence
            // writes nothing, and a failure part way stops the loop after the earlier rows were
            // already sent.
            foreach (var itemRelation in itemRelations)
                Insert(access, itemRelation);
        }

        public static void Delete(Access access, EntityType leftType, Guid leftId, ItemType rightType, Guid rightId)
        {
            var parameters = new Parameters
            {
                { "@leftType", leftType },
                { "@leftId", leftId },
                { "@rightType", rightType },
                { "@rightId", rightId }
            };
            // Uses the same timeout value as EntityDao's default, and deletes every matching row,
            // so duplicates of one link all go.
            access.ExecuteCommand(DeleteQuery, parameters, 30);
        }
    }
}
