/*
 * Checks header lookup and charset resolution on a response built directly, with a null request
 * and null content.
 */
using System.Collections.Generic;
using System.Text;
using Telrania.Http.Extensions;
using Telrania.Http.Response;
using Xunit;

namespace Telrania.Http.Tests
{
    public class ResponseTests
    {
        [Fact]
        public void HeaderLookupIgnoresCaseAndSkipsEmptyHeaders()
        {
            var response = new HttpResponseWithStringContent(
                200,
                null,
                new Dictionary<string, ICollection<string>>
                {
                    ["Content-Type"] = new List<string> {"text/plain", "text/plain; charset=utf-16"},
                    ["X-Empty"] = new List<string>()
                },
                null);

            Assert.True(response.TryGetHeader("content-type", out var values));
            Assert.Equal(2, values.Count);
            // A header with no values counts as missing.
            Assert.False(response.TryGetHeader("X-Empty", out _));
            // utf-16 in the second Content-Type value resolves to Encoding.Unicode; with no
            // headers at all, the encoding falls back to UTF-8.
            Assert.Equal(Encoding.Unicode, response.ResolveEncoding());
            Assert.Equal(Encoding.UTF8, new HttpResponseWithStringContent(200, null, null, null).ResolveEncoding());
        }
    }
}
