/*
 * Reads and upserts a user's per-entity Google-side sync exclusion flags. LoadAll returns the
 * stored rows for one user as GoogleSyncExclusion objects. AddCalendarSyncExclusions maps those
 * objects back onto GoogleCalendarSyncGoogleExclusion rows. For each entry it looks up the row by
 * user and entity id, then updates the existing row or inserts a new one.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.IO;
namespace PELDEBEX.ServerCluster.Calendar
{
    public class GoogleCalendarSyncGoogleExclusionOps
    {
        public static IList<GoogleSyncExclusion> LoadAll(Access access, Guid userId)
        {
            var queryParams = new Parameters();
            queryParams.Add(Constants.ColumnUserId, userId);
            return EntityDao.LoadAll<GoogleSyncExclusion>(access, Queries.GoogleCalendarSyncGoogleExclusion.LoadAllQuery, queryParams, 120);
        }

        /// <summary>
        /// Entries are processed one by one in list order, each with its own lookup and write, so
        /// an empty list causes no database work.
        /// </summary>
        public static void AddCalendarSyncExclusions(Access access, Guid userId, IList<GoogleSyncExclusion> exclusions)
        {
            foreach (var exc in exclusions)
            {
                var queryParams = new Parameters();
                queryParams.Add(Constants.ColumnUserId, userId);
                queryParams.Add(Constants.ColumnEntityId, exc.EntityId);
                // A null result means no row exists for this user and EntityId, and the insert
                // branch runs.
                var result = EntityDao.Load<GoogleCalendarSyncGoogleExclusion>(access, Queries.GoogleCalendarSyncGoogleExclusion.LoadQuery, queryParams, 30);

                if (result != null)
                {
                    // Only the three exclusion flags are copied onto the loaded row; its UserId
                    // and EntityId are kept.
                    result.ExcludeAdd = exc.ExcludeAdd;
                    result.ExcludeDelete = exc.ExcludeDelete;
                    result.ExcludeUpdate = exc.ExcludeUpdate;
                    EntityDao<GoogleCalendarSyncGoogleExclusion>.Update(access, result);
                }
                else
                {
                    // The new row is owned by the userId argument, and its EntityId and flags are
                    // taken from the entry.
                    result = new GoogleCalendarSyncGoogleExclusion
                    {
                        UserId = userId,
                        EntityId = exc.EntityId,
                        ExcludeAdd = exc.ExcludeAdd,
                        ExcludeDelete = exc.ExcludeDelete,
                        ExcludeUpdate = exc.ExcludeUpdate,
                    };

                    EntityDao<GoogleCalendarSyncGoogleExclusion>.Insert(access, result);
                }
            }
        }
    }
}
