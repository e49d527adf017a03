/*
 * Reads and upserts a user's per-entity Outlook sync exclusion flags. LoadAll returns the stored
 * rows for one user as OutlookSyncExclusion objects. AddCalendarSyncExclusions takes a list of
 * such objects and writes each one back as a CalendarSyncOutlookExclusion row. For each entry it
 * looks up the row by user and entity id, then either updates that row or inserts a new one.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.IO;
namespace PELDEBEX.ServerCluster.Calendar
{
    public class CalendarSyncOutlookExclusionOps
    {
        public static IList<OutlookSyncExclusion> LoadAll(Access access, Guid userId)
        {
            var queryParams = new Parameters();
            queryParams.Add(Constants.ColumnUserId, userId);
            return EntityDao.LoadAll<OutlookSyncExclusion>(access, Queries.CalendarSyncOutlookExclusion.LoadAllQuery, queryParams, 120);
        }

        /// <summary>
        /// Entries are handled in list order, each with its own lookup and write, so an empty list
        /// makes no database calls.
        /// </summary>
        public static void AddCalendarSyncExclusions(Access access, Guid userId, IList<OutlookSyncExclusion> exclusions)
        {
            foreach (var exc in exclusions)
            {
                var queryParams = new Parameters();
                queryParams.Add(Constants.ColumnUserId, userId);
                queryParams.Add(Constants.ColumnEntityId, exc.EntityId);
                // A null result means no row exists yet for this user and EntityId, which leads to
                // the insert branch.
                var result = EntityDao.Load<CalendarSyncOutlookExclusion>(access, Queries.CalendarSyncOutlookExclusion.LoadQuery, queryParams, 30);

                if (result != null)
                {
                    // Only the three flags are copied; the loaded row keeps its UserId and
                    // EntityId.
                    result.ExcludeAdd = exc.ExcludeAdd;
                    result.ExcludeDelete = exc.ExcludeDelete;
                    result.ExcludeUpdate = exc.ExcludeUpdate;
                    EntityDao<CalendarSyncOutlookExclusion>.Update(access, result);
                }
                else
                {
                    // The new row takes the userId argument, so every inserted row belongs to the
                    // caller's user.
                    result = new CalendarSyncOutlookExclusion
                    {
                        UserId = userId,
                        EntityId = exc.EntityId,
                        ExcludeAdd = exc.ExcludeAdd,
                        ExcludeDelete = exc.ExcludeDelete,
                        ExcludeUpdate = exc.ExcludeUpdate,
                    };

                    EntityDao<CalendarSyncOutlookExclusion>.Insert(access, result);
                }
            }
        }
    }
}
