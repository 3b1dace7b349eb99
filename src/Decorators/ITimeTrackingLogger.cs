using Telrania.Http.Request;

namespace Telrania.Http.Decorators
{
    /// <summary>
    /// Implemented by the library's caller; TimeTrackingDecorator hands it every call's time.
    /// </summary>
    public interface ITimeTrackingLogger
    {
        void LogRequestTime(HttpRequest request, long elapsedMs);
    }
}
