/*
 * Declares GoogleCalendarSyncExclusionBase as an EntityDao over GoogleCalendarSyncExclusion,
 * adding no members.
 */
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.IO;
namespace PELDEBEX.ServerCluster.Calendar
{
    public class GoogleCalendarSyncExclusionBase : EntityDao<GoogleCalendarSyncExclusion>
    {
    }
}
