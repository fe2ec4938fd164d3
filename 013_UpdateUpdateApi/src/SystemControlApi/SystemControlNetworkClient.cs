using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceProcess;

namespace Update.SystemControlApi
{
    /// <summary>
    /// Client that drives the device's system control service over plain HTTP requests, in the
    /// way UpdateNetworkClient drives the update service: the operation name follows the endpoint
    /// URI, arguments go in the query string, file content as an octet-stream body, and replies
    /// are JSON or raw bytes.
    /// </summary>
    public sealed class SystemControlNetworkClient : ISystemControl, IDisposable
    {
        /// <summary>
        /// The system control service is served beside the update service, on its port.
        /// </summary>
        public const int Port = 7200;

        private const string AddressFormatString = "http://{0}:{1}/SystemControl/";

        private readonly EndpointAddress _address;

        public SystemControlNetworkClient(string targetComputerName) : this(targetComputerName, Port)
        {
        }

        public SystemControlNetworkClient(string targetComputerName, int port)
            : this(new EndpointAddress(string.Format(CultureInfo.InvariantCulture, AddressFormatString, targetComputerName, port)))
        {
        }

        public SystemControlNetworkClient(EndpointAddress address)
        {
            _address = address;
        }

        public void Dispose()
        {
        }

        #region ISystemControl

        public ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            using (Stream stream = Send(nameof(GetServiceStatus) + Query("serviceName", serviceName), null))
            {
                return (ServiceControllerStatus)new DataContractJsonSerializer(typeof(ServiceControllerStatus)).ReadObject(stream);
            }
        }

        public void StartService(string serviceName)
        {
            Send(nameof(StartService) + Query("serviceName", serviceName), null).Dispose();
        }

        public void StopService(string serviceName)
        {
            Send(nameof(StopService) + Query("serviceName", serviceName), null).Dispose();
        }

        public byte[] GetFile(string path)
        {
            using (Stream stream = Send(nameof(GetFile) + Query("path", path), null))
            using (MemoryStream content = new MemoryStream())
            {
                stream.CopyTo(content);
                return content.ToArray();
            }
        }

        public void PutFile(string path, byte[] content)
        {
            Send(nameof(PutFile) + Query("path", path), content).Dispose();
        }

        public void DeleteFile(string path)
        {
            Send(nameof(DeleteFile) + Query("path", path), null).Dispose();
        }

        public void Execute(string fileName, string arguments, int timeout)
        {
            string query = Query("fileName", fileName) + "&arguments=" + Uri.EscapeDataString(arguments ?? string.Empty) +
                           "&timeout=" + timeout.ToString(CultureInfo.InvariantCulture);
            Send(nameof(Execute) + query, null).Dispose();
        }

        #endregion

        #region private utility methods

        private static string Query(string name, string value)
        {
            return "?" + name + "=" + Uri.EscapeDataString(value ?? string.Empty);
        }

        /// <summary>
        /// A request with content is a POST of that content. The caller owns the returned stream.
        /// An error status from the service becomes a FaultException holding the reply text.
        /// </summary>
        private Stream Send(string requestMethod, byte[] content)
        {
            HttpWebRequest request = WebRequest.CreateHttp(_address.Uri?.ToString() + requestMethod);
            if (content != null)
            {
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(content, 0, content.Length);
                }
            }

            try
            {
                return request.GetResponse().GetResponseStream();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string reason = reader.ReadToEnd();
                    throw new FaultException(string.IsNullOrEmpty(reason) ? response.StatusDescription : reason);
                }
            }
        }

        #endregion
    }
}
