/*
 * MIME type strings kept as constants; JsonUTF adds a UTF-8 charset parameter that Json leaves
 * out.
 */
namespace Cards.Services
{
    public static class ContentTypes
    {
        public const string Stream = "application/octet-stream";

        public const string JsonUTF = "application/json; charset=utf-8";

        public const string Json = "application/json";
        
        public const string XML = "application/xml";

        public const string PDF = "application/pdf";
    }
}
