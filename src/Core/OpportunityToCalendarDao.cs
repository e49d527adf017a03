/*
 * Opportunity-to-calendar link DAO whose behaviour comes entirely from
 * LinkDao<OpportunityToCalendar>.
 */
namespace PELDEBEX.ServerCluster.Core
{
    public class OpportunityToCalendarDao : LinkDao<OpportunityToCalendar>, IOpportunityToCalendarDao
    {
    }
}
