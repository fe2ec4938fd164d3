namespace CALREFEN.Platform.Windows.Network.Web
{
    using CoreWCF.Channels;
    using CoreWCF.Description;
    using CoreWCF.Dispatcher;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Adds the Cross Origin resource sharing headers to the replies of the given operations.
    /// </summary>
    public class CORSEnabledMessageInspector : IDispatchMessageInspector
    {
        private readonly List<string> _corsEnabledOperationNames;

        /// <summary>
        /// Creates an inspector for the given operations.
        /// </summary>
        /// <param name="corsEnabledOperations">The operations whose replies get the CORS headers.</param>
        public CORSEnabledMessageInspector(IEnumerable<OperationDescription> corsEnabledOperations)
        {
            _corsEnabledOperationNames = corsEnabledOperations.Select(o => o.Name).ToList();
        }

        /// <inheritdoc />
        public object AfterReceiveRequest(ref Message request, object channel, object instanceContext)
        {
            // The correlation state tells BeforeSendReply whether the request was for a CORS operation.
            var action = request.Headers.Action ?? string.Empty;
            return _corsEnabledOperationNames.Any(name => action.EndsWith("/" + name) || action == name);
        }

        /// <inheritdoc />
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (!(correlationState is bool isCorsRequest) || !isCorsRequest)
                return;

            if (!reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out var property))
            {
                property = new HttpResponseMessageProperty();
                reply.Properties.Add(HttpResponseMessageProperty.Name, property);
            }

            var headers = ((HttpResponseMessageProperty)property).Headers;
            headers["Access-Control-Allow-Origin"] = "*";
            headers["Access-Control-Allow-Methods"] = "POST, GET, OPTIONS";
            headers["Access-Control-Allow-Headers"] = "Content-Type, Accept, SOAPAction";
        }
    }
}
