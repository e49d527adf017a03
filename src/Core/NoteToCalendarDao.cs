/*
 * Note-to-calendar link DAO whose behaviour comes entirely from LinkDao<NoteToCalendar>.
 */
namespace PELDEBEX.ServerCluster.Core
{
    public class NoteToCalendarDao : LinkDao<NoteToCalendar>, INoteToCalendarDao
    {
    }
}
