/*
 * Declares CalendarSyncExclusionBase as an empty subclass of EntityDao for CalendarSyncExclusion
 * entities.
 */
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
namespace PELDEBEX.ServerCluster.Calendar
{
    public class CalendarSyncExclusionBase : EntityDao<CalendarSyncExclusion>
    {
    }
}
