/*
 * Makes a WCF service host answer WS-Discovery probes, and lets a client find the addresses of
 * hosts that expose a contract. EnableDiscovery is for the service side. DiscoverAddresses is for
 * the client side; it blocks while it collects replies.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery;
using System.ServiceModel.Web;

namespace CALREFEN.Common.Network
{
	public static class DiscoveryHelper
	{
		/// <summary>
		/// This is the standard WS-Discovery UDP port.
		/// </summary>
		public const int DiscoveryPort = 3702;

		public static void EnableDiscovery(this ServiceHost host)
		{
			host.AddServiceEndpoint(new UdpDiscoveryEndpoint());
			host.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
		}

		public static EndpointAddress[] DiscoverAddresses<T>()
		{
			return DiscoverAddresses<T>(TimeSpan.FromSeconds(5));
		}

		/// <summary>
		/// Blocks for the full Duration and returns the address of every endpoint that answered for
		/// contract T. It returns an empty array when nothing responds; the no-argument overload
		/// waits five seconds.
		/// </summary>
		public static EndpointAddress[] DiscoverAddresses<T>(TimeSpan timeSpan)
		{
			FindResponse discoveriesResult;
			UdpDiscoveryEndpoint endpoint = new UdpDiscoveryEndpoint();
			endpoint.Behaviors.Add(new WcfDiscoveryAddressFixEndpointBehavior());
			using (var discovery = new DiscoveryClient(endpoint))
			{
				FindCriteria criteria = new FindCriteria(typeof(T)) { Duration = timeSpan };
				discoveriesResult = discovery.Find(criteria);
			}
			EndpointAddress[] result = discoveriesResult.Endpoints.Select(x => x.Address).ToArray();

			return result;
		}
	}
}
