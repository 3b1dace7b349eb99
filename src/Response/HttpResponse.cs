/*
 * Holds the status code, the originating request and the response headers, with case-insensitive
 * header lookup. Headers keep their names as given. TryGetHeader searches a lowercased copy of the
 * map, built on first use and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrania.Http.Request;

namespace Telrania.Http.Response
{
    public class HttpResponse
    {
        private IDictionary<string, ICollection<string>> _headers;
        private IDictionary<string, ICollection<string>> _headersWithLowerCaseKeys;

        protected HttpResponse(int statusCode, HttpRequest request, IDictionary<string, ICollection<string>> headers)
        {
            StatusCode = statusCode;
            Request = request;
            // A null header map becomes an empty one, so lookups never meet null.
            _headers = headers ?? new Dictionary<string, ICollection<string>>();
        }

        public int StatusCode { get; }

        public HttpRequest Request { get; }

        public IDictionary<string, ICollection<string>> Headers => _headers;

        public bool TryGetHeader(string headerName, out ICollection<string> headerValues)
        {
            var lower = headerName.ToLowerInvariant();

            // A name present with an empty value collection counts as absent and yields false with
            // null.
            if (GetLowerKeyHeaders().TryGetValue(lower, out var values) && values.Any())
            {
                headerValues = values;
                return true;
            }

            headerValues = null;
            return false;
        }

        private IDictionary<string, ICollection<string>> GetLowerKeyHeaders()
        {
            if (_headersWithLowerCaseKeys != null)
            {
                return _headersWithLowerCaseKeys;
            }

            // Built once from the headers as they are at that moment, so entries added to Headers
            // later are not seen by TryGetHeader.
            _headersWithLowerCaseKeys = new Dictionary<string, ICollection<string>>(_headers.Count);

            foreach (var pair in _headers)
            {
                // Names differing only in case collapse to one key, and the later entry in
                // enumeration order wins. Value collections are shared, not copied.
                _headersWithLowerCaseKeys[pair.Key.ToLowerInvariant()] = pair.Value;
            }

            return _headersWithLowerCaseKeys;
        }
    }
}
