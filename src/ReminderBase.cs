/*
 * Binds EntityDao to Reminder; ReminderOps calls the load, insert, update and delete it inherits.
 */
using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Calendar
{
    public class ReminderBase : EntityDao<Reminder>
    {
    }
}
