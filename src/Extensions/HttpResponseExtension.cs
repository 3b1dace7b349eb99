/*
 * Picks the text encoding of a response from the charset in its Content-Type header, falling back
 * to UTF-8.
 */
using System.Net.Mime;
using System.Text;
using Telrania.Http.Response;

namespace Telrania.Http.Extensions
{
    public static class HttpResponseExtension
    {
        public static Encoding ResolveEncoding(this HttpResponse response)
        {
            var encoding = Encoding.UTF8;

            if (response.TryGetHeader("Content-Type", out var contentTypeArray))
            {
                foreach (var contentType in contentTypeArray)
                {
                    try
                    {
                        // The first Content-Type value that parses and names a known charset wins.
                        // A parse failure, a missing charset (null name) or an unknown encoding
                        // name is swallowed and the next value is tried. If none succeed, the
                        // result stays UTF-8.
                        encoding = Encoding.GetEncoding(new ContentType(contentType).CharSet);
                        break;
                    }
                    catch
                    {
                    }
                }
            }

            return encoding;
        }
    }
}
