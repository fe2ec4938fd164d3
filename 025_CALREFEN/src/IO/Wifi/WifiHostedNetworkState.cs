/*
 * Hosted-network states numbered from zero, so Unknown is the default.
 */
namespace CALREFEN.IO.Wifi
{
    public enum WifiHostedNetworkState
    {
        Unknown,
        Stopped,
        Started,
        Available
    }
}
