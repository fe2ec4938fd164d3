using System.ServiceProcess;

namespace Update.SystemControlApi
{
    /// <summary>
    /// Remote control of the device's computer: its Windows services, files and processes. A
    /// refused or failed operation is reported as a FaultException.
    /// </summary>
    public interface ISystemControl
    {
        ServiceControllerStatus GetServiceStatus(string serviceName);

        void StartService(string serviceName);

        void StopService(string serviceName);

        byte[] GetFile(string path);

        /// <summary>
        /// Creates the file or replaces its content.
        /// </summary>
        void PutFile(string path, byte[] content);

        void DeleteFile(string path);

        /// <summary>
        /// Runs the file with the arguments and waits at most timeout milliseconds for it to end.
        /// </summary>
        void Execute(string fileName, string arguments, int timeout);
    }
}
