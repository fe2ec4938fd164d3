using System.ServiceModel;
using System.ServiceModel.Channels;
using Update.UpdateApi;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Proxy class providing the <see cref="IServiceInfoProvider"/> interface.
    /// </summary>
    public class ServiceInfoProviderProxy : ClientBase<IServiceInfoProvider>, IServiceInfoProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceInfoProviderProxy" /> class.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public ServiceInfoProviderProxy(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <returns>The name of the service.</returns>
        public string GetServiceName()
        {
            // Forwards over the WCF channel; communication faults surface as exceptions from the
            // channel and are not caught here.
            return Channel.GetServiceName();
        }

        /// <summary>
        /// Gets the description of the service.
        /// </summary>
        /// <returns>The description of the service.</returns>
        public string GetServiceDescription()
        {
            return Channel.GetServiceDescription();
        }

        /// <summary>
        /// Gets the communication protocol of the service.
        /// </summary>
        /// <returns>The communication protocol of the service.</returns>
        public int GetCommunicationProtocolVersion()
        {
            // The protocol version is an integer so client and service can compare it directly.
            return Channel.GetCommunicationProtocolVersion();
        }

        /// <summary>
        /// Gets the version of the service.
        /// </summary>
        /// <returns>The version of the service.</returns>
        public VersionInfo GetServiceImplementationVersion()
        {
            return Channel.GetServiceImplementationVersion();
        }

        /// <summary>
        /// Gets the display version of the service.
        /// </summary>
        /// <returns>The display version of the service.</returns>
        public string GetServiceImplementationDisplayVersion()
        {
            return Channel.GetServiceImplementationDisplayVersion();
        }
    }
}
