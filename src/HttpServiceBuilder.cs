using System;
using System.Collections.Generic;
using System.Linq;
using Telrania.Http.Decorators;

namespace Telrania.Http
{
    /// <summary>
    /// Builds the service that sends, with the monitoring events, and wraps it in the decorators in
    /// ascending order: the lowest order sits nearest the core.
    /// </summary>
    public class HttpServiceBuilder
    {
        private readonly List<KeyValuePair<int, Func<IHttpService, IHttpService>>> _decorators =
            new List<KeyValuePair<int, Func<IHttpService, IHttpService>>>();

        public void Decorate(Func<IHttpService, IHttpService> decorate, int order)
        {
            _decorators.Add(new KeyValuePair<int, Func<IHttpService, IHttpService>>(order, decorate));
        }

        public IHttpService Build()
        {
            IHttpService service = new MetronomeDecorator(new MessageHandlerHttpService());

            foreach (var decorator in _decorators.OrderBy(pair => pair.Key))
            {
                service = decorator.Value(service);
            }

            return service;
        }
    }
}
