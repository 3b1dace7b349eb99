/*
 * Base for responses whose body can be read once, as a stream, a string or bytes. The three public
 * readers route through GetContentAsync. It allows a single read, refuses reads after disposal and
 * returns the type's default when there is no content. It also wraps any read failure in
 * ResponseContentReadException. Subclasses supply HasContent, the three raw readers and the
 * disposal of their resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Telrania.Http.Exceptions;
using Telrania.Http.Request;
using Psf.Threading.Tasks;

namespace Telrania.Http.Response
{
    public abstract class HttpContentResponse : HttpResponse, IDisposable
    {
        private bool _contentWasRead;
        private bool _disposed;

        protected HttpContentResponse(
            int statusCode,
            HttpRequest request,
            IDictionary<string, ICollection<string>> headers) :
            base(statusCode, request, headers)
        {
        }

        public abstract bool HasContent { get; }

        public async Task<Stream> GetContentStreamAsync() =>
            await GetContentAsync(GetContentStreamInternalAsync).ConfigureAwaitSafe();

        public async Task<string> ReadContentAsStringAsync() =>
            await GetContentAsync(ReadContentAsStringInternalAsync).ConfigureAwaitSafe();

        public async Task<byte[]> ReadContentAsBytesAsync() =>
            await GetContentAsync(ReadContentAsBytesInternalAsync).ConfigureAwaitSafe();

        protected abstract Task<Stream> GetContentStreamInternalAsync();

        protected abstract Task<string> ReadContentAsStringInternalAsync();

        protected abstract Task<byte[]> ReadContentAsBytesInternalAsync();

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            Dispose(true);
            // The flag is set only after Dispose(bool) returns, so if that throws, a later Dispose
            // call tries again.
            _disposed = true;
        }

        protected abstract void Dispose(bool disposing);

        private async Task<T> GetContentAsync<T>(Func<Task<T>> getFunc)
        {
            // This is checked before disposal, so a read after both reading and disposing reports
            // the repeated read.
            if (_contentWasRead)
            {
                throw new InvalidOperationException("Content data has already been read.");
            }

            if (_disposed)
            {
                throw new ObjectDisposedException("The current instance has already been disposed.");
            }

            // Set before the read starts, so even a failed or empty read uses up the one allowed
            // read.
            _contentWasRead = true;

            try
            {
                // With no content, the result is null for the stream, the string and the byte
                // array alike.
                return HasContent ? await getFunc().ConfigureAwaitSafe() : default;
            }
            catch (Exception exception)
            {
                // Any exception, cancellation included, is wrapped with the response attached, so
                // the caller can still inspect its status and headers.
                throw new ResponseContentReadException(this, "Failed to read response content.", exception);
            }
        }
    }
}
