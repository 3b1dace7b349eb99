/*
 * Adapts a System.Net.Http HttpResponseMessage to HttpContentResponse. The status code comes from
 * the message, and the raw readers call the message content's ReadAs methods behind the base
 * class's single-read and disposal checks. Headers are passed in separately rather than read from
 * the message.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Telrania.Http.Request;

namespace Telrania.Http.Response
{
    public class MessageHandlerContentResponse : HttpContentResponse
    {
        private readonly HttpResponseMessage _message;

        public MessageHandlerContentResponse(
            HttpResponseMessage message,
            HttpRequest request,
            IDictionary<string, ICollection<string>> headers) : base((int)message.StatusCode, request, headers)
        {
            _message = message;
        }

        /// <summary>
        /// Null content makes the public readers return null without calling the raw readers.
        /// </summary>
        public override bool HasContent => _message.Content != null;

        protected override Task<Stream> GetContentStreamInternalAsync() => _message.Content.ReadAsStreamAsync();

        protected override Task<byte[]> ReadContentAsBytesInternalAsync() => _message.Content.ReadAsByteArrayAsync();

        protected override Task<string> ReadContentAsStringInternalAsync() => _message.Content.ReadAsStringAsync();

        /// <summary>
        /// Disposing the response disposes the wrapped message and its content.
        /// </summary>
        protected override void Dispose(bool disposing) => _message.Dispose();
    }
}
