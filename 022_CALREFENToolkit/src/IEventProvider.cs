using System.ServiceModel;
using CALREFEN.Common.Reflection;
using CALREFEN.Exceptions;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Duplex WCF contract, so subscribers must supply an IEventProviderCallback. Both calls can
    /// fail with an ApplicationControllerException fault. Known types come from
    /// ReflectionCache.GetKnownTypes.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IEventProviderCallback))]
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface IEventProvider
    {
        /// <summary>
        /// Subscribes the client in order to receive events with the specified event topic.
        /// </summary>
        /// <param name="eventTopic">Event topic</param>
        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        void Subscribe(string eventTopic);

        /// <summary>
        /// Unsubscribes the client from any events with the specified event topic.
        /// When 'eventTopic' is empty, the unsubscription is for all event topics.
        /// </summary>
        /// <param name="eventTopic">Event topic</param>
        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        void Unsubscribe(string eventTopic);
    }
}
