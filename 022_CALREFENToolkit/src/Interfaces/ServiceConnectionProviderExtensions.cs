namespace CALREFEN.Toolkit.Interfaces
{
    public static class ServiceConnectionProviderExtensions
    {
        public static bool IsCurrentServiceOnRemoteMachine(this IServiceConnectionProvider m)
        {
            return m.CurrentService != null && m.CurrentService.ComputerName != System.Net.IPAddress.Loopback.ToString();
        }
    }
}
