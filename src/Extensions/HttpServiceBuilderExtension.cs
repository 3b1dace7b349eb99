/*
 * Fluent registration of decorators on an HttpServiceBuilder, each given a factory and a fixed
 * integer for Decorate: int.MinValue for time tracking, -100 for throttling, -90 for the
 * network-error retry and -80 for the 5xx retry. How those numbers order the wrapping is decided
 * by the builder. Every method returns the same builder.
 */
using System;
using Telrania.Http.Decorators;

namespace Telrania.Http.Extensions
{
    public static class HttpServiceBuilderExtension
    {
        public static HttpServiceBuilder ThrottleRequests(this HttpServiceBuilder builder, int maxRequestCount)
        {
            builder.Decorate(
                service => new ThrottlingDecorator(service, maxRequestCount),
                -100);

            return builder;
        }

        public static HttpServiceBuilder TrackRequestsTime(this HttpServiceBuilder builder, ITimeTrackingLogger logger)
        {
            if (logger == null)
            {
                // Checked now, at registration, rather than later when the factory runs.
                throw new ArgumentNullException(nameof(logger));
            }

            builder.Decorate(service => new TimeTrackingDecorator(service, logger), int.MinValue);

            return builder;
        }

        public static HttpServiceBuilder RetryOnNetworkErrors(
            this HttpServiceBuilder builder,
            NoResponseRetryPolicy retryPolicy = null)
        {
            builder.Decorate(
                service => new RetryHttpServiceDecorator(service, retryPolicy ?? new NoResponseRetryPolicy()),
                -90);

            return builder;
        }

        public static HttpServiceBuilder RetryOn500(
            this HttpServiceBuilder builder,
            ServerErrorsRetryPolicy retryPolicy = null)
        {
            builder.Decorate(
                service => new RetryHttpServiceDecorator(service, retryPolicy ?? new ServerErrorsRetryPolicy()),
                -80);

            return builder;
        }
    }
}
