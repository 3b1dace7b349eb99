/*
 * Exception type that NoResponseRetryPolicy treats as retryable; it carries a message and the
 * underlying cause.
 */
using System;

namespace Telrania.Http.Exceptions
{
    public class NoResponseException : Exception
    {
        public NoResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
