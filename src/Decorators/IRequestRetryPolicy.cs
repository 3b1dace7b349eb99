/*
 * Decides, for a given attempt index, whether a response or an exception calls for another try,
 * and how long to wait first.
 */
using System;
using Telrania.Http.Response;

namespace Telrania.Http.Decorators
{
    public interface IRequestRetryPolicy
    {
        int GetNextRetryDelayMs(int attemptIndex);

        bool ShouldRetryOnResponse(HttpResponse response, int attemptIndex);

        bool ShouldRetryOnException(Exception exception, int attemptIndex);
    }
}
