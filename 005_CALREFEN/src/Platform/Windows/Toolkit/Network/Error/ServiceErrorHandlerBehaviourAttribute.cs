/*
 * Service behavior attribute that installs one error handler on a CoreWCF host. When the host
 * applies dispatch behaviors, it creates an instance of the configured type and adds it to each
 * channel dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using CoreWCF;
using CoreWCF.Channels;
using CoreWCF.Description;
using CoreWCF.Dispatcher;

namespace CALREFEN.Platform.Windows.Toolkit.Network.Error
{
    public sealed class ServiceErrorHandlerBehaviourAttribute : Attribute, IServiceBehavior
    {
        public ServiceErrorHandlerBehaviourAttribute(Type serviceErrorHandlerType)
        {
            _serviceErrorHandlerType = serviceErrorHandlerType;
        }

        public void Validate(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
            // The type needs a public parameterless constructor and must implement IErrorHandler,
            // or creation or the cast throws; the single instance is shared by all dispatchers.
            var handler = (IErrorHandler) Activator.CreateInstance(_serviceErrorHandlerType);
            foreach (var baseDispatcher in serviceHostBase.ChannelDispatchers)
            {
                var dispatcher = baseDispatcher as ChannelDispatcher;
                dispatcher?.ErrorHandlers.Add(handler);
            }
        }

        private readonly Type _serviceErrorHandlerType;
    }
}
