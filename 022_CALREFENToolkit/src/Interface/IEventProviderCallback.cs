using System;
using System.ServiceModel;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Interface
{
    /// <summary>
    /// Callback contract of <see cref="IEventProvider"/>: delivers an event of a subscribed topic to the client.
    /// </summary>
    [ServiceKnownType("GetKnownTypes", typeof(ReflectionCache))]
    public interface IEventProviderCallback
    {
        [OperationContract(IsOneWay = true)]
        void InvokeEvent(string eventTopic, EventArgs args);
    }
}
