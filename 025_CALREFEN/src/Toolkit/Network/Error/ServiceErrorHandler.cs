/*
 * Turns service exceptions into typed SOAP faults and logs them. ServiceErrorHandler is the
 * IErrorHandler. ServiceErrorHandlerBehaviourAttribute is placed on a service class with a handler
 * type; when dispatch behaviors are applied, it creates one handler instance and registers it on
 * every channel dispatcher of the host.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Network.Error
{
    /// <summary>
    /// Default error handler implementation for service hosts.
    /// </summary>
    public class ServiceErrorHandler : IErrorHandler
    {
        /// <summary>
        /// Handles the error.
        /// </summary>
        public bool HandleError(Exception ex)
        {
            // Errors whose message mentions an address filter or the Message.Headers.To check
            // count as handled without logging. Every path returns true, so WCF aborts neither the
            // session nor the instance context for any error.
            if (ex is FaultException faultException && faultException.Message.Contains("AddressFilter"))
                return true;

            if (ex is InvalidOperationException invalidOperationException && invalidOperationException.Message.Contains("Message.Headers.To"))
                return true;

            Logger.Error(ex);
            return true;
        }

        /// <summary>
        /// Provides a fault message for service exceptions.
        /// </summary>
        public void ProvideFault(Exception ex, MessageVersion version, ref Message msg)
        {
            // The fault detail wraps the original exception in ApplicationControllerException, and
            // the reason text is ex.Message, so a client catching
            // FaultException<ApplicationControllerException> receives both.
            var faultException = new FaultException<ApplicationControllerException>(
                new ApplicationControllerException(ex),
                new FaultReason(ex.Message));
            var messageFault = faultException.CreateMessageFault();

            // Replacing msg with a message built for the channel's MessageVersion and the fault's
            // Action makes this the reply the client receives.
            msg = Message.CreateMessage(version, messageFault, faultException.Action);
        }
    }

    /// <summary>
    /// Service behavior attribute for ApplicationController-Service
    /// </summary>
    public sealed class ServiceErrorHandlerBehaviourAttribute : Attribute, IServiceBehavior
    {
        private readonly Type _serviceErrorHandlerType;

        /// <inheritdoc />
        public ServiceErrorHandlerBehaviourAttribute(Type serviceErrorHandlerType)
        {
            _serviceErrorHandlerType = serviceErrorHandlerType;
        }

        /// <inheritdoc />
        public void Validate(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
        }

        /// <inheritdoc />
        public void AddBindingParameters(ServiceDescription description, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        /// <inheritdoc />
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
            // The type must implement IErrorHandler and have a public parameterless constructor;
            // otherwise Activator or the cast throws while the host opens.
            var errorHandler = (IErrorHandler)Activator.CreateInstance(_serviceErrorHandlerType);

            // Only ChannelDispatcher entries carry ErrorHandlers, and all of them share the same
            // handler instance.
            foreach (var dispatcherBase in serviceHostBase.ChannelDispatchers)
                if (dispatcherBase is ChannelDispatcher channelDispatcher)
                    channelDispatcher.ErrorHandlers.Add(errorHandler);
        }
    }
}
