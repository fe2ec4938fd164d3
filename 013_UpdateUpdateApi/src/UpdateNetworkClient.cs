/*
 * Calls the update service over plain HTTP with JSON bodies, and can find service endpoints on the
 * local network. Each IUpdateService member joins the base address and a ServiceUriTemplate name
 * into a URL and issues a fresh HttpWebRequest. An instance therefore holds nothing but the
 * address and can be reused; Dispose has nothing to release. Queries read a JSON reply with
 * DataContractJsonSerializer, commands send a GET and discard the body, and Install posts raw
 * bytes. Discover is static: it sends a WS-Discovery Probe through a DiscoveryBus in client mode
 * and gathers advertised addresses until the timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Update.UpdateApi
{
    public sealed class UpdateNetworkClient : IUpdateService, IDisposable
    {
        private readonly EndpointAddress _address;

        /// <summary>
        /// Builds the address from UpdateNetworkConstants' format string, the computer name and the
        /// port, formatted with the invariant culture.
        /// </summary>
        public UpdateNetworkClient(string targetComputerName) : this(new EndpointAddress(string.Format(CultureInfo.InvariantCulture, UpdateNetworkConstants.NetworkAddressFormatString, targetComputerName, UpdateNetworkConstants.Port)))
        {
        }

        public UpdateNetworkClient(EndpointAddress address)
        {
            _address = address;
        }

        /// <summary>
        /// Blocks the caller for at least the timeout plus 150 ms, then returns each distinct
        /// address that answered; an empty array means no matching reply arrived.
        /// </summary>
        public static EndpointAddress[] Discover(TimeSpan timeout)
        {
            SynchronizedCollection<string> addresses = new SynchronizedCollection<string>();

            // A fresh id per call lets the reply filter below ignore answers to other probes.
            string requestId = Guid.NewGuid().ToString();

            // Probes for the service's Update type; Duration gives responders the search window as
            // an xs:duration, so a 5 second timeout becomes PT5S.
            string data =
                "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" " +
                "xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
                "<s:Header>" +
                "<a:Action s:mustUnderstand=\"1\">http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01/Probe</a:Action>" +
                "<a:MessageID>urn:uuid:" + requestId + "</a:MessageID>" +
                "<a:ReplyTo><a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address></a:ReplyTo>" +
                "<a:To s:mustUnderstand=\"1\">urn:docs-oasis-open-org:ws-dd:ns:discovery:2009:01</a:To></s:Header>" +
                "<s:Body>" +
                "<Probe xmlns=\"http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01\">" +
                "<d:Types xmlns:d=\"http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01\" xmlns:dp0=\"http://www.zenlelio.com/spectroscopy/update/v1\">dp0:Update</d:Types>" +
                "<Duration xmlns=\"http://schemas.microsoft.com/ws/2008/06/discovery\">" + XmlConvert.ToString(timeout) +
                "</Duration>" +
                "</Probe>" +
                "</s:Body>" +
                "</s:Envelope>";

            byte[] message = Encoding.ASCII.GetBytes(data);

            DiscoveryBus bus = new DiscoveryBus();

            // Runs on the bus's receive thread, hence the synchronized collection; replies missing
            // the matching RelatesTo, an XAddrs element or the service namespace are dropped.
            bus.DataReceived += (sender, args) =>
            {
                string content = Encoding.ASCII.GetString(args.Data);

                if (!content.Contains("<a:RelatesTo>urn:uuid:" + requestId + "</a:RelatesTo>"))
                {
                    return;
                }

                if ((!content.Contains("XAddrs")))
                {
                    return;
                }

                if ((!content.Contains("http://www.zenlelio.com/spectroscopy/update/v1")))
                {
                    return;
                }

                // Captures the text between the first <XAddrs> and the last </XAddrs>; group 0 is
                // the whole match, so the loop starts at 1.
                Regex regex = new Regex("<XAddrs>(.*)</XAddrs>");
                Match match = regex.Match(content);
                for (int i = 1; i < match.Groups.Count; i++)
                {
                    string address = match.Groups[i].Value;

                    IPEndPoint endPoint = args.EndPoint as IPEndPoint;

                    if (endPoint != null)
                    {
                        if (address.Contains("0.0.0.0"))
                        {
                            address = address.Replace("0.0.0.0", endPoint.Address.ToString());
                        }
                    }

                    if (!addresses.Contains(address))
                    {
                        addresses.Add(address);
                    }
                }
            };
            bus.Start(true);

            // The probe goes out twice, 150 ms apart, because UDP may drop a datagram; the sleep
            // for the timeout is the collection window.
            bus.SendBroadCast(message);
            Thread.Sleep(150);
            bus.SendBroadCast(message);
            Thread.Sleep(timeout);

            bus.Stop();

            return addresses.Select(x => new EndpointAddress(x)).Distinct().ToArray();
        }

        public void Dispose()
        {
        }

        #region IUpdateService

        string IUpdateService.GetSystemName()
        {
            return Get<string>(ServiceUriTemplate.GetSystemName);
        }

        int IUpdateService.GetSystemRevision()
        {
            return Get<int>(ServiceUriTemplate.GetSystemRevision);
        }

        string IUpdateService.GetSystemSAPNumber()
        {
            return Get<string>(ServiceUriTemplate.GetSystemSAPNumber);
        }

        VersionInfo IUpdateService.GetSystemVersion()
        {
            return Get<VersionInfo>(ServiceUriTemplate.GetSystemVersion);
        }

        bool IUpdateService.GetIsWorking()
        {
            return Get<bool>(ServiceUriTemplate.GetIsWorking);
        }

        BundleDescription IUpdateService.GetCurrentBundle()
        {
            return Get<BundleDescription>(ServiceUriTemplate.GetCurrentBundle);
        }

        BundleDescription IUpdateService.GetTargetBundle()
        {
            return Get<BundleDescription>(ServiceUriTemplate.GetTargetBundle);
        }

        void IUpdateService.Install(Stream stream)
        {
            Post(ServiceUriTemplate.Install, stream);
        }

        /// <summary>
        /// Commands are plain GETs whose reply body is discarded; HTTP errors surface as exceptions
        /// from GetResponse.
        /// </summary>
        void IUpdateService.Uninstall()
        {
            Get(ServiceUriTemplate.Uninstall);
        }

        void IUpdateService.Repair()
        {
            Get(ServiceUriTemplate.Repair);
        }

        void IUpdateService.Reset()
        {
            Get(ServiceUriTemplate.Reset);
        }

        int IUpdateService.GetCurrentStep()
        {
            return Get<int>(ServiceUriTemplate.GetCurrentStep);
        }

        int IUpdateService.GetTotalSteps()
        {
            return Get<int>(ServiceUriTemplate.GetTotalSteps);
        }

        Stream IUpdateService.GetSystemDiagnosticLog()
        {
            return GetStream(ServiceUriTemplate.GetSystemDiagnosticLog);
        }

        string IUpdateService.GetStatusMessage(string langCode)
        {
            // The language code goes out as a JSON string body, and the message comes back as a
            // JSON string.
            return Post<string, string>(ServiceUriTemplate.GetStatusMessage, langCode);
        }

        string IUpdateService.GetErrorMessage(string langCode)
        {
            return Post<string, string>(ServiceUriTemplate.GetErrorMessage, langCode);
        }

        int IUpdateService.GetErrorCode()
        {
            return Get<int>(ServiceUriTemplate.GetErrorCode);
        }

        void IUpdateService.Restart()
        {
            Get(ServiceUriTemplate.Restart);
        }

        void IUpdateService.Reboot()
        {
            Get(ServiceUriTemplate.Reboot);
        }

        #endregion

        #region private internal utility methods
        /// <summary>
        /// Opens and at once disposes the response stream so the request completes; a non-success
        /// status throws WebException from GetResponse.
        /// </summary>
        private void Get(string requestMethod)
        {
            using (this.GetStream(requestMethod))
            {
            }
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it; the base URI must end with a
        /// separator, because the name is appended without one.
        /// </summary>
        private Stream GetStream(string requestMethod)
        {
            HttpWebRequest request = WebRequest.CreateHttp(_address.Uri?.ToString() + requestMethod);
            WebResponse response = request.GetResponse();
            return response.GetResponseStream();
        }

        private TType Get<TType>(string requestMethod)
        {
            HttpWebRequest request = WebRequest.CreateHttp(_address.Uri?.ToString() + requestMethod);
            request.ContentType = "application/json";
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TType));
            using (WebResponse response = request.GetResponse())
            {
                // An empty body yields default(TType): null for references, 0 for int, false for
                // bool. An unknown length (-1) still goes to the serializer.
                if (response.ContentLength == 0)
                {
                    return default(TType);
                }

                using (Stream ms = response.GetResponseStream())
                {
                    if (ms == null)
                    {
                        return default(TType);
                    }

                    return (TType)serializer.ReadObject(ms);
                }
            }
        }

        /// <summary>
        /// Same as Post&lt;TTypeIn, TTypeOut&gt; but hands back the raw response stream, which the
        /// caller must dispose.
        /// </summary>
        private Stream PostStream<TType>(string requestMethod, TType postData)
        {
            HttpWebRequest request = WebRequest.CreateHttp(_address.Uri?.ToString() + requestMethod);
            request.Method = "POST";
            request.ContentType = "application/json";

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TType));
            using (Stream ms = request.GetRequestStream())
            {
                serializer.WriteObject(ms, postData);
            }

            return request.GetResponse().GetResponseStream();
        }

        private TTypeOut Post<TTypeIn, TTypeOut>(string requestMethod, TTypeIn postData)
        {
            HttpWebRequest request = WebRequest.CreateHttp(_address.Uri?.ToString() + requestMethod);
            request.Method = "POST";
            request.ContentType = "application/json";

            // The request body is the JSON form of postData, so a string en is sent as the quoted
            // JSON string "en".
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TTypeIn));
            using (Stream ms = request.GetRequestStream())
            {
                serializer.WriteObject(ms, postData);
            }

            DataContractJsonSerializer serializer2 = new DataContractJsonSerializer(typeof(TTypeOut));
            using (Stream ms = request.GetResponse().GetResponseStream())
            {
                // A null response stream gives default(TTypeOut) rather than an exception.
                if (ms == null)
                {
                    return default(TTypeOut);
                }

                return (TTypeOut)serializer2.ReadObject(ms);
            }
        }

        private void Post(string requestMethod, Stream stream)
        {
            HttpWebRequest webRequest = WebRequest.CreateHttp(_address.Uri?.ToString() + requestMethod);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/octet-stream";

            using (Stream requestStream = webRequest.GetRequestStream())
            {
                // Copies from the stream's current position to its end; the caller's stream stays
                // open and remains the caller's to dispose.
                stream.CopyTo(requestStream);
            }

            // The response is opened and closed only to complete the upload and raise any HTTP
            // error.
            using (webRequest.GetResponse())
            {
            }
        }

        #endregion
    }
}
