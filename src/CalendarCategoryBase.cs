/*
 * Gives data access to CalendarCategory entities through EntityDao.
 */
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.MyHttpContext;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.Database;
namespace PELDEBEX.ServerCluster.Calendar
{
	public class CalendarCategoryBase : EntityDao<CalendarCategory>
	{
		/// <summary>
		/// Runs CalendarCategory_ValidatePrivilege during construction, so an exception thrown
		/// there means the caller never gets an instance.
		/// </summary>
		public CalendarCategoryBase() => CalendarCategory_ValidatePrivilege();
	}
}
