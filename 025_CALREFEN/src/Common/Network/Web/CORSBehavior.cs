/*
 * Registers a WCF endpoint behavior, usable from configuration through BehaviorType and
 * CreateBehavior. On the service side, it adds a CORS message inspector to the endpoint's dispatch
 * runtime. The client and validation hooks do nothing.
 */
using System;
using System.Linq;
using System.Net.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace CALREFEN.Common.Network.Web
{
	/// <summary>
	/// This behavior adds a Message Inspector and populates it with all operations that have a web invoke attribute.
	/// </summary>
	public class CORSBehavior : BehaviorExtensionElement, IEndpointBehavior
	{
		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{
			// Filtering on WebInvokeAttribute excludes operations marked only with WebGet, so the
			// inspector receives just the non-GET web operations.
			endpointDispatcher.DispatchRuntime.MessageInspectors.Add(
					new CORSEnabledMessageInspector(endpoint.Contract.Operations.Where(o => o.Behaviors.Find<WebInvokeAttribute>() != null)));
		}

		public void Validate(ServiceEndpoint endpoint) { }

		public override Type BehaviorType
		{
			get { return typeof(CORSBehavior); }
		}

		protected override object CreateBehavior()
		{
			return new CORSBehavior();
		}
	}
}
