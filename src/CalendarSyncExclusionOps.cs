/*
 * Reads and saves a user's per-entity sync exclusion flags through EntityDao. LoadAll returns
 * every stored exclusion for one user. AddCalendarSyncExclusions upserts item by item: for each
 * given exclusion it loads the stored record matching the user and entity id, then either
 * overwrites that record's flags or inserts a new record.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Calendar;

namespace PELDEBEX.ServerCluster.Calendar
{
    public class CalendarSyncExclusionOps
    {
        private const string UserIdParameter = "UNREADABLE_STRING_0";
        private const string EntityIdParameter = "UNREADABLE_STRING_366";
        private const string LoadAllCommand = "UNREADABLE_STRING_31052";
        private const string LoadCommand = "UNREADABLE_STRING_31388";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IList<ObjectSyncExclusion> LoadAll(Access access, Guid userId)
        {
            Parameters parms = new Parameters();
            // The user id is the only parameter for the load-all command.
            parms.Add(UserIdParameter, userId);
            return EntityDao.LoadAll<ObjectSyncExclusion>(access, LoadAllCommand, parms, 120);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddCalendarSyncExclusions(Access access, Guid userId, IList<ObjectSyncExclusion> exclusions)
        {
            // An empty list makes no database calls, and a null list throws before any work is
            // done.
            foreach (ObjectSyncExclusion exclusion in exclusions)
            {
                Parameters parms = new Parameters();
                parms.Add(UserIdParameter, userId);
                // The user id and entity id together select the single stored record for this
                // exclusion.
                parms.Add(EntityIdParameter, exclusion.EntityId);
                Entity.CalendarSyncExclusion result = EntityDao.Load<Entity.CalendarSyncExclusion>(access, LoadCommand, parms, 30);
                if (result != null)
                {
                    // Only the three flags are overwritten; the loaded UserId and EntityId stay
                    // unchanged.
                    result.ExcludeAdd = exclusion.ExcludeAdd;
                    result.ExcludeDelete = exclusion.ExcludeDelete;
                    result.ExcludeUpdate = exclusion.ExcludeUpdate;
                    EntityDao<Entity.CalendarSyncExclusion>.Update(access, result);
                }
                else
                {
                    // No stored record was found, so a new one is built from the same key and
                    // flags.
                    result = new Entity.CalendarSyncExclusion()
                    {
                        UserId = userId,
                        EntityId = exclusion.EntityId,
                        ExcludeAdd = exclusion.ExcludeAdd,
                        ExcludeDelete = exclusion.ExcludeDelete,
                        ExcludeUpdate = exclusion.ExcludeUpdate
                    };
                    EntityDao<Entity.CalendarSyncExclusion>.Insert(access, result);
                }
            }
        }
    }
}
