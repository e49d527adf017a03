using System;

namespace PELDEBEX.ServerCluster.CustomException
{
    /// <summary>
    /// A call that the caller's context does not grant.
    /// </summary>
    public class AuthorizationException : Exception
    {
        public AuthorizationException(string message)
            : base(message)
        {
        }
    }
}
