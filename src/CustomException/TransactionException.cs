using System;

namespace PELDEBEX.Utils.Common.ExceptionHandler
{
    /// <summary>
    /// A change that was rolled back; the inner exception tells why.
    /// </summary>
    public class TransactionException : Exception
    {
        public TransactionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
