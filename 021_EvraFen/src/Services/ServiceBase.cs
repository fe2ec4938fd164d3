/*
 * Base class for services that report progress as ServiceMessage events and get their dependencies
 * from an IServiceProvider. The Send helpers wrap text in a message of the matching type, drop
 * blank text, and raise OnOperationInfo. The list overloads do this for each item in order. The
 * provider comes from the constructor or from SetServiceProvider, and it must be set before
 * GetService is called.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

// ReSharper disable once CheckNamespace
namespace EvraFen.Services
{
    public abstract class ServiceBase
    {
        public event MessageEventHandler OnOperationInfo;

        protected IServiceProvider ServiceProvider;

        protected void OperationInfo(ServiceMessage message)
        {
            // With no subscribers the message is dropped. Otherwise handlers run synchronously on
            // the caller's thread, in the order they subscribed.
            OnOperationInfo?.Invoke(message);
        }
        protected void OperationInfo(IEnumerable<ServiceMessage> messages)
        {
            foreach (var message in messages)
            {
                OperationInfo(message);
            }
        }

        protected void SendInformationOperationInfo(string message)
        {
            // Null, empty or whitespace-only text produces no message. A list containing such
            // entries still sends all its other entries.
            if (string.IsNullOrWhiteSpace(message)) 
                return;

            OperationInfo(new ServiceMessage(ServiceMessageType.Information, message));
        }
        protected void SendInformationOperationInfo(List<string> messages)
        {
            foreach (var message in messages)
            {
                SendInformationOperationInfo(message);
            }
        }
        protected void SendWarningOperationInfo(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) 
                return;

            OperationInfo(new ServiceMessage(ServiceMessageType.Warning, message));
        }
        protected void SendWarningOperationInfo(List<string> messages)
        {
            foreach (var message in messages)
            {
                SendWarningOperationInfo(message);
            }
        }
        protected void SendErrorOperationInfo(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) 
                return;

            OperationInfo(new ServiceMessage(ServiceMessageType.Error, message));
        }
        protected void SendErrorOperationInfo(List<string> messages)
        {
            foreach (var message in messages)
            {
                SendErrorOperationInfo(message);
            }
        }

        protected ServiceBase()
        {
            
        }

        protected ServiceBase(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }
        
        /// <summary>
        /// Replaces any provider set earlier, including one from the constructor. Later GetService
        /// calls use the new one.
        /// </summary>
        public void SetServiceProvider(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        /// <summary>
        /// Throws when no provider is set. GetRequiredService also throws when TType is not
        /// registered, so this method never returns null.
        /// </summary>
        protected TType GetService<TType>()
        {
            if (ServiceProvider == null)
                throw new ArgumentNullException($"ServiceProvider not set on service '{GetType()}'");

            return ServiceProvider.GetRequiredService<TType>();
        }

        protected IGenericDataService GetGenericDataService(string dataServiceName)
        {
			return null;
		}
        
    }
}
