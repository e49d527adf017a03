/*
 * Binds EntityDao to Recurrence; RecurrenceOps calls the load, insert, update and delete it
 * inherits.
 */
using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Calendar
{
    public class RecurrenceBase : EntityDao<Recurrence>
    {
    }
}
