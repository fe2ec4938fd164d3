/*
 * Holds the contract namespace and the pieces of the service address.
 */
namespace RalsaRo.Interface.Remote_v1
{
    public static class RalsaRoAPIConstants
    {
        internal const string Namespace = "http://www.welvelia.com/ralsaro/api/v1";

        /// <summary>
        /// {0} fills the host position and {1} the port, for which Port provides a value.
        /// </summary>
        public const string AddressFormatString = "http://{0}:{1}/v1/";

        public const int Port = 7400;
    }
}
