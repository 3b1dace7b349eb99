/*
 * Thrown when reading a response body fails. It keeps the response whose content could not be
 * read, along with the message and the original error.
 */
using System;
using Telrania.Http.Response;

namespace Telrania.Http.Exceptions
{
    public class ResponseContentReadException : Exception
    {
        public HttpResponse Response { get; }

        public ResponseContentReadException(HttpResponse response, string message, Exception innerException)
            : base(message, innerException)
        {
            Response = response;
        }
    }
}
