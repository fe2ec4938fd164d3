/*
 * Endpoint behavior whose only work happens at dispatch: it attaches a CORSEnabledMessageInspector
 * to the endpoint's runtime and passes it the contract operations that carry a WebInvokeAttribute
 * behavior. Its other three interface members are empty.
 */
namespace CALREFEN.Platform.Windows.Network.Web
{
    using CoreWCF.Channels;
    using CoreWCF.Description;
    using CoreWCF.Dispatcher;
    using CoreWCF.Web;
    using System.Linq;

    /// <summary>
    /// Defines the Cross Origin resource sharing behaviour. For SOAP JavaScript clients.
    /// </summary>
    public class CORSBehavior : IEndpointBehavior
    {
        /// <inheritdoc />
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <inheritdoc />
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        /// <inheritdoc />
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Where is deferred, so this filter runs whenever the inspector enumerates it rather
            // than here; an operation counts only if a WebInvokeAttribute entry exists and is not
            // null.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new CORSEnabledMessageInspector(
                endpoint.Contract.Operations.Where(o => o.OperationBehaviors.TryGetValue(typeof(WebInvokeAttribute), out IOperationBehavior behavior) && behavior != null)));
        }

        /// <inheritdoc />
        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
