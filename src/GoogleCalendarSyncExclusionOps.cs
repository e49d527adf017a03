/*
 * Reads and upserts a user's per-entity Google calendar sync exclusion flags. LoadAll returns the
 * stored rows for one user as ObjectSyncExclusion objects. AddCalendarSyncExclusions writes a list
 * of those objects back as GoogleCalendarSyncExclusion rows. For each entry it finds the row by
 * user and entity id, then updates that row or inserts a new one.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.IO;
namespace PELDEBEX.ServerCluster.Calendar
{
    public class GoogleCalendarSyncExclusionOps
    {
        public static IList<ObjectSyncExclusion> LoadAll(Access access, Guid userId)
        {
            var queryParams = new Parameters();
            queryParams.Add(Constants.ColumnUserId, userId);
            return EntityDao.LoadAll<ObjectSyncExclusion>(access, Queries.GoogleCalendarSyncExclusion.LoadAllQuery, queryParams, 120);
        }

        /// <summary>
        /// Each entry gets its own lookup and write, in list order; an empty list touches nothing.
        /// </summary>
        public static void AddCalendarSyncExclusions(Access access, Guid userId, IList<ObjectSyncExclusion> exclusions)
        {
            foreach (var exc in exclusions)
            {
                var queryParams = new Parameters();
                queryParams.Add(Constants.ColumnUserId, userId);
                queryParams.Add(Constants.ColumnEntityId, exc.EntityId);
                // A null result means this user has no stored row for the EntityId, so the else
                // branch inserts one.
                var result = EntityDao.Load<GoogleCalendarSyncExclusion>(access, Queries.GoogleCalendarSyncExclusion.LoadQuery, queryParams, 30);

                if (result != null)
                {
                    // Only the add, delete and update flags change; the stored UserId and EntityId
                    // are left as loaded.
                    result.ExcludeAdd = exc.ExcludeAdd;
                    result.ExcludeDelete = exc.ExcludeDelete;
                    result.ExcludeUpdate = exc.ExcludeUpdate;
                    EntityDao<GoogleCalendarSyncExclusion>.Update(access, result);
                }
                else
                {
                    // The userId argument, not anything on the entry, becomes the new row's owner.
                    result = new GoogleCalendarSyncExclusion
                    {
                        UserId = userId,
                        EntityId = exc.EntityId,
                        ExcludeAdd = exc.ExcludeAdd,
                        ExcludeDelete = exc.ExcludeDelete,
                        ExcludeUpdate = exc.ExcludeUpdate,
                    };

                    EntityDao<GoogleCalendarSyncExclusion>.Insert(access, result);
                }
            }
        }
    }
}
