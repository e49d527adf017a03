/*
 * Task-to-calendar link DAO whose behaviour comes entirely from LinkDao<TaskToCalendar>.
 */
namespace PELDEBEX.ServerCluster.Core
{
    public class TaskToCalendarDao : LinkDao<TaskToCalendar>, ITaskToCalendarDao
    {
    }
}
