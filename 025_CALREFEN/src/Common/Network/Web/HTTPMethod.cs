/*
 * Names HTTP verbs as constants; the JavaScript generator matches operation verbs exactly against
 * GET and POST.
 */
namespace CALREFEN.Common.Network.Web
{
    public static class HTTPMethod
    {
        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
        public const string DELETE = "DELETE";
        public const string OPTIONS = "OPTIONS";
    }
}
