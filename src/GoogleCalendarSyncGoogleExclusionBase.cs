/*
 * Declares GoogleCalendarSyncGoogleExclusionBase as an EntityDao over
 * GoogleCalendarSyncGoogleExclusion, with no members added.
 */
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.IO;
namespace PELDEBEX.ServerCluster.Calendar
{
    public class GoogleCalendarSyncGoogleExclusionBase : EntityDao<GoogleCalendarSyncGoogleExclusion>
    {
    }
}
