/*
 * Holds an encoded request body, its media type and the charset name used to encode it. The fields
 * are readonly, and the constructor stores the byte array it is given without copying it.
 */
namespace Telrania.Http.Request
{
    public class RequestContent
    {
        public readonly byte[] Content;
        public readonly string MediaType;
        public readonly string Charset;

        public RequestContent(byte[] content, string mediaType, string charset)
        {
            Content = content;
            MediaType = mediaType;
            Charset = charset;
        }
    }
}
