/*
 * Type for the phone-to-calendar link DAO; all its members come from ILinkDao.
 */
namespace PELDEBEX.ServerCluster.Core
{
    public interface IPhoneToCalendarDao : ILinkDao<PhoneToCalendar>
    {
    }
}
