/*
 * Gives data access to Calendar entities through EntityDao, and checks at construction that the
 * request context holds the calendar privilege.
 */
using Item = PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.MyHttpContext;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Module;

namespace PELDEBEX.ServerCluster.Calendar
{
	public class CalendarBase : EntityDao<Item.Calendar>
	{
		public CalendarBase() => Calendar_ValidatePrivilege();

		/// <summary>
		/// Refuses the call unless its context grants the calendar privilege.
		/// </summary>
		private void Calendar_ValidatePrivilege()
		{
			// A false header stops construction with an AuthorizationException whose message
			// includes the caller's user id, this method's name and the concrete type name.
			if (!ContextHeader.GetHeader<bool>(Modules.Calendar))
				throw new AuthorizationException(CheckRights.GetAuthorizationExceptionMessage(
					ContextHeader.GetHeader<System.Guid>(Modules.UserId), nameof(Calendar_ValidatePrivilege), GetType().Name));
		}
	}
}
