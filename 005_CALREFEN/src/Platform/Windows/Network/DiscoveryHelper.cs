/*
 * Finds addresses of a service contract on the local network with a one-shot WS-Discovery probe.
 * It builds a Probe from the contract's ServiceContractAttribute, starts a client-mode
 * DiscoveryBus and broadcasts the probe twice. It then collects XAddrs from replies that relate to
 * its own request ID and stops the bus once the timeout ends. The call blocks for the whole
 * timeout plus the 150 ms gap between sends, however soon replies arrive.
 */
namespace CALREFEN.Platform.Windows.Network
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// Helper class to discover services.
    /// </summary>
    public class DiscoveryHelper
    {
        /// <summary>
        /// Discovers an <see cref="EndpointAddress"/> for the given service contract and timeout.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <param name="timeout">Expected timeout.</param>
        /// <returns>Array of <see cref="EndpointAddress"/>.</returns>
        public static EndpointAddress[] DiscoverAddresses<T>(TimeSpan timeout)
        {
            // First throws when T carries no ServiceContractAttribute.
            var serviceContractAttribute = typeof(T).GetCustomAttributes(true).OfType<ServiceContractAttribute>().First();
            var name = serviceContractAttribute.Name;
            var serviceNamespace = serviceContractAttribute.Namespace;

            var addresses = new System.Collections.Generic.SynchronizedCollection<string>();
            // Fresh for each call, so replies to any other probe fail the RelatesTo check below.
            var requestId = Guid.NewGuid().ToString();

            // Asks for type dp0:Name in the contract's namespace, the shape that a server-side
            // DiscoveryBus parses back out of the probe.
            string messageTemplate = $"<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\"><s:Header>" +
                "<a:Action s:mustUnderstand=\"1\">http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01/Probe</a:Action>" +
                $"<a:MessageID>urn:uuid:{requestId}</a:MessageID>" +
                "<a:ReplyTo><a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address></a:ReplyTo>" +
                "<a:To s:mustUnderstand=\"1\">urn:docs-oasis-open-org:ws-dd:ns:discovery:2009:01</a:To>" +
                "</s:Header><s:Body>" +
                "<Probe xmlns=\"http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01\">" +
                $"<d:Types xmlns:d=\"http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01\" xmlns:dp0=\"{serviceNamespace}\">" +
                $"dp0:{name}" +
                $"</d:Types>" +
                $"<Duration xmlns=\"http://schemas.microsoft.com/ws/2008/06/discovery\">{XmlConvert.ToString(timeout)}</Duration>" +
                "</Probe></s:Body></s:Envelope>";

            var data = Encoding.ASCII.GetBytes(messageTemplate);

            // Client mode with no options: sockets bind ephemeral ports and this bus never answers
            // probes itself.
            var discoveryBus = new DiscoveryBus
            {
                ForClient = true,
            };

            // Runs on the bus's receive thread, which is why the results go into a synchronized
            // collection.
            discoveryBus.DataReceived += (sender, args) =>
            {
                var receivedMessage = Encoding.ASCII.GetString(args.Data);

                if (!receivedMessage.Contains("<a:RelatesTo>urn:uuid:" + requestId + "</a:RelatesTo>"))
                {
                    return;
                }

                if (!receivedMessage.Contains("XAddrs"))
                {
                    return;
                }

                if (!receivedMessage.Contains(serviceNamespace))
                {
                    return;
                }

                // Only the first match is used and the pattern has one group, so the loop below
                // takes a single address per reply.
                var addressRegex = new Regex("<XAddrs>(.*)</XAddrs>");
                var addressMatch = addressRegex.Match(receivedMessage);

                if (!addressMatch.Success)
                {
                    return;
                }

                for (int index = 1; index < addressMatch.Groups.Count; index++)
                {
                    var xAddress = addressMatch.Groups[index].Value;

                    if (args.EndPoint is System.Net.IPEndPoint ept && xAddress.Contains("0.0.0.0"))
                    {
                        xAddress = xAddress.Replace("0.0.0.0", ept.Address.ToString());
                    }

                    // Both probes draw answers from the same server, so the repeated address is
                    // skipped here.
                    if (!addresses.Contains(xAddress))
                    {
                        addresses.Add(xAddress);
                    }
                }
            };

            discoveryBus.StartAsync(CancellationToken.None).Wait();

            // Sending twice means a single lost datagram doesn't hide a server; both copies share
            // requestId, so either answer passes the filter.
            discoveryBus.SendBroadCast(data);
            Thread.Sleep(150);
            discoveryBus.SendBroadCast(data);

            Thread.Sleep(timeout);

            // Stopped before the result is built, so the handler no longer adds addresses while
            // they are read.
            discoveryBus.StopAsync(CancellationToken.None).Wait();

            return addresses.Select(x => new EndpointAddress(x)).Distinct().ToArray();
        }
    }
}
