/*
 * Kinds of change a calendar message can report.
 */
namespace PELDEBEX.ServerCluster.Calendar
{
    public enum CalendarMessageType
    {
        Create,
        Update,
        Delete
    }
}
