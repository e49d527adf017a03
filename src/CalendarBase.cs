using Item = PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.MyHttpContext;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.Database;

namespace PELDEBEX.ServerCluster.Calendar
{
	public class CalendarBase : EntityDao<Item.Calendar>
	{
		/// <summary>
		/// Every instance is created only after the calendar privilege check runs, so no load or
		/// save happens without it.
		/// </summary>
		public CalendarBase() => Calendar_ValidatePrivilege();
	}
}
