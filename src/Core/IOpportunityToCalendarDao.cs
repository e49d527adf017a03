/*
 * Type for the opportunity-to-calendar link DAO; all its members come from ILinkDao.
 */
namespace PELDEBEX.ServerCluster.Core
{
    public interface IOpportunityToCalendarDao : ILinkDao<OpportunityToCalendar>
    {
    }
}
