/*
 * Type for the note-to-calendar link DAO; all its members come from ILinkDao.
 */
namespace PELDEBEX.ServerCluster.Core
{
    public interface INoteToCalendarDao : ILinkDao<NoteToCalendar>
    {
    }
}
