/*
 * Builds the message text for a call made without authorization and for an operation the user
 * cancelled; each message names the user id, the method and the class.
 */
namespace PELDEBEX.ServerCluster.Calendar
{
    using System;

    public class CheckRights
    {
        public static string GetAuthorizationExceptionMessage(Guid userId, string methodName, string className)
            => string.Format("DENIED [UserId={0}] attempted to call {1}.{2} without being authorized to do so.", userId, methodName, className);

        /// <summary>
        /// The placeholders are numbered out of argument order: {2} takes userId, and {0}.{1} takes
        /// methodName.className.
        /// </summary>
        public static string GetTransactionExceptionMessage(Guid userId, string methodName, string className)
            => string.Format("USER [UserId={2}] cancelled operation by invoking {0}.{1}.", methodName, className, userId);
    }
}
