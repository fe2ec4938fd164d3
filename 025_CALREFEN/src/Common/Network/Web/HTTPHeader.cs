/*
 * Holds the standard CORS header names as internal constants, so code in this assembly shares one
 * spelling of each name.
 */
namespace CALREFEN.Common.Network.Web
{
    internal static class HTTPHeader
    {
        internal const string Origin = "Origin";
        internal const string AccessControlAllowOrigin = "Access-Control-Allow-Origin";
        internal const string AccessControlRequestMethod = "Access-Control-Request-Method";
        internal const string AccessControlRequestHeaders = "Access-Control-Request-Headers";
        internal const string AccessControlAllowMethods = "Access-Control-Allow-Methods";
        internal const string AccessControlAllowHeaders = "Access-Control-Allow-Headers";
    }
}
