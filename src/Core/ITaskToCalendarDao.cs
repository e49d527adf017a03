/*
 * Type for the task-to-calendar link DAO; all its members come from ILinkDao.
 */
namespace PELDEBEX.ServerCluster.Core
{
    public interface ITaskToCalendarDao : ILinkDao<TaskToCalendar>
    {
    }
}
