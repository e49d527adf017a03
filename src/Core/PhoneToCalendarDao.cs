/*
 * Phone-to-calendar link DAO whose behaviour comes entirely from LinkDao<PhoneToCalendar>.
 */
namespace PELDEBEX.ServerCluster.Core
{
    public class PhoneToCalendarDao : LinkDao<PhoneToCalendar>, IPhoneToCalendarDao
    {
    }
}
