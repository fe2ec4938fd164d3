/*
 * Wi-Fi connection states; values 6 to 9 are unused.
 */
namespace CALREFEN.IO.Wifi
{
    public enum WifiConnectionState
    {
        Unknown = 0,
        Disconnected = 1,
        Connecting = 2,
        Connected = 3,
        Disconnecting = 4,
        ConnectTimeout = 5,
        Error = 10
    }
}
