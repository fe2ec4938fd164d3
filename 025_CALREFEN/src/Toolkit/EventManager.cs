/*
 * Turns the topic-based EventBroker into ordinary .NET events. The constructor registers the
 * manager itself with its broker. Each EventSubscription method below then receives what is fired
 * on its topic string and re-raises it through the matching event; if nothing is attached, the
 * call does nothing. Other objects join the same broker through Register and Unregister and
 * publish through Fire. Topic strings must match exactly between publisher and subscriber. Several
 * method names differ from their topic or event names (MethodChanged,
 * DeviceInitializedStateChanged), so go by the topic string.
 */
using CALREFEN.Common;
using CALREFEN.Toolkit.EventBroker;
using CALREFEN.Toolkit.EventBroker.Handlers;
using System;
using System.IO;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit
{
    public class EventManager : IEventManager
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the broker already exists when
        /// the constructor registers this instance; derived classes share the same broker.
        /// </summary>
        protected EventBroker.EventBroker EventBroker = new EventBroker.EventBroker();

        public EventManager()
        {
            // This attaches the EventSubscription methods of this instance to their topics;
            // without it, Fire would never reach them.
            EventBroker.Register(this);
        }

        ~EventManager()
        {
        }

        public event EquipmentParametersChangeEvent EquipmentParametersChanged;

        /// <summary>
        /// The second attribute argument is kept the same on every subscription here.
        /// </summary>
        [EventSubscription("topic://ApplicationController/EquipmentParametersChanged", typeof (Publisher))]
        public void OnEquipmentParametersChanged(object sender, EquipmentParametersChangeEventArgs measurementPatternChangeRequest)
        {
            EquipmentParametersChanged?.Invoke(sender, measurementPatternChangeRequest);
        }

        public event ProductChangeRequestEventHandler ProductChangeRequest;
        /// <summary>
        /// The method name says Method, but it subscribes to the ProductChangeRequest topic and
        /// raises ProductChangeRequest.
        /// </summary>
        [EventSubscription("topic://ApplicationController/ProductChangeRequest", typeof(Publisher))]
        public void OnMethodChangeRequest(object sender, ProductChangeEventArgs measurementPatternChangeRequest)
        {
            ProductChangeRequest?.Invoke(sender, measurementPatternChangeRequest);
        }

        public event ProductChangedEventHandler ProductChanged;

        /// <summary>
        /// A product change reaches ProductChanged only when it is fired on the MethodChanged topic
        /// string.
        /// </summary>
        [EventSubscription("topic://ApplicationController/MethodChanged", typeof(Publisher))]
        public void OnProductChanged(object sender, ProductChangeEventArgs args)
        {
            ProductChanged?.Invoke(sender, args);
        }

        public event ReferenceMeasurementRequestEvent ReferenceMeasurementRequested;

        [EventSubscription("topic://ApplicationController/ReferenceMeasurementRequested", typeof(Publisher))]
        public void OnReferenceMeasurementRequest(object sender, ReferenceMeasurementRequestEventArgs referenceMeasurementRequestEventArgs)
        {
            ReferenceMeasurementRequested?.Invoke(sender, referenceMeasurementRequestEventArgs);
        }

        /// <summary>
        /// It accepts plain EventArgs, so a publisher may send any argument type on this topic.
        /// </summary>
        [EventSubscription("topic://ApplicationController/ApplicationControllerInitialized", typeof(Publisher))]
        public void OnApplicationControllerInitialized(object sender, EventArgs applicationControllerInitializedEventArgs)
        {
            ApplicationControllerInitialized?.Invoke(sender, applicationControllerInitializedEventArgs);
        }
        
        public event EventHandler ApplicationControllerInitialized;

        public event ReferenceMeasurementFinishedEvent ReferenceMeasurementFinished;

        [EventSubscription("topic://ApplicationController/ReferenceMeasurementFinished", typeof(Publisher))]
        public void OnReferenceMeasurementFinished(object sender, ReferenceMeasurementFinishedEventArgs referenceMeasurementRequestEventArgs)
        {
            ReferenceMeasurementFinished?.Invoke(sender, referenceMeasurementRequestEventArgs);
        }

        #region IEventManager and subscriptions

        /// <summary>
        /// An item registered here shares topics with this manager, so it can both receive and
        /// publish the same topics.
        /// </summary>
        public void Register(object item)
        {
            EventBroker.Register(item);
        }

        public void Unregister(object item)
        {
            EventBroker.Unregister(item);
        }

        public void DescribeTo(TextWriter writer)
        {
            EventBroker.DescribeTo(writer);
        }

        /// <summary>
        /// Virtual, so derived managers can change how events are published. Any exception thrown
        /// while the broker fires is caught and logged with the topic and its message only, without
        /// the stack trace, so callers of Fire never see the failure.
        /// </summary>
        public virtual void Fire(string topic, object sender, EventArgs e)
        {
            try
            {
                EventBroker.Fire(topic, sender, e);
            }
            catch (Exception ex)
            {
                Logger.Error("Error invoking EventTopic " + topic + " (" + ex.Message + ").");
            }
        }
        
        public event SystemEventHandler SystemEvent;

        /// <summary>
        /// EventManagerExtensions.FireSystemEvent publishes to this same topic.
        /// </summary>
        [EventSubscription("topic://ApplicationController/SystemEvent", typeof(Publisher))]
        public void OnSystemevent(object sender, SystemEventArgs args)
        {
            SystemEvent?.Invoke(sender, args);
        }

        public event ProcessControllerStartStopEventHandler ProcessControllerStartStop;
        [EventSubscription("topic://ApplicationController/ProcessControllerStartStop", typeof(Publisher))]
        public void OnProcessControllerStartStop(object sender, ProcessControllerStartStopEventArgs args)
        {
            ProcessControllerStartStop?.Invoke(sender, args);
        }
        
        public event ProcessControllerStateChangedEventHandler ProcessControllerStateChanged;
        [EventSubscription("topic://ApplicationController/ProcessControllerStateChanged", typeof(Publisher))]
        public void OnProcessControllerStateChanged(object sender, ProcessControllerStateChangedEventArgs args)
        {
            ProcessControllerStateChanged?.Invoke(sender, args);
        }
        
        public event StatusChannelDataAvailableEventHandler StatusChannelDataAvailable;
        [EventSubscription("topic://ApplicationController/StatusChannelDataAvailable", typeof(Publisher))]
        public void OnStatusChannelDataAvailable(object sender, StatusChannelDataAvailableEventArgs args)
        {
            StatusChannelDataAvailable?.Invoke(sender, args);
        }
        
        public event EventHandler SaveSystemConfiguration;
        [EventSubscription("topic://ApplicationController/SaveSystemConfiguration", typeof(Publisher))]
        public void OnSaveSystemConfiguration(object sender, EventArgs args)
        {
            SaveSystemConfiguration?.Invoke(sender, args);
        }
        
        public event ApplicationConfigurationChangedHandler ApplicationConfigurationChanged;
        [EventSubscription("topic://ApplicationController/ApplicationConfigurationChanged", typeof(Publisher))]
        public void OnApplicationConfigurationChanged(object sender, ApplicationConfigurationChangedEventArgs args)
        {
            ApplicationConfigurationChanged?.Invoke(sender, args);
        }
        
        public event InputRequestedEventHandler InputRequested;
        [EventSubscription("topic://ApplicationController/InputRequested", typeof(Publisher))]
        public void OnInputRequested(object sender, InputRequestedEventArgs args)
        {
            InputRequested?.Invoke(sender, args);
        }

        public event InputRespondedEventHandler InputResponded;
        [EventSubscription("topic://ApplicationController/InputResponded", typeof(Publisher))]
        public void OnInputResponded(object sender, InputRespondedEventArgs args)
        {
            InputResponded?.Invoke(sender, args);
        }
        
        public event ProcessControllerMeasurementGroupEventHandler MeasurementGroupStarted;
        /// <summary>
        /// Both measurement-group topics use the ProcessController prefix; every other topic here
        /// uses ApplicationController.
        /// </summary>
        [EventSubscription("topic://ProcessController/MeasurementGroupStarted", typeof(Publisher))]
        public void OnProcessControllerMeasurementGroupStarted(object sender, ProcessControllerMeasurementGroupEventArgs args)
        {
            MeasurementGroupStarted?.Invoke(sender, args);
        }
        
        public event ProcessControllerMeasurementGroupEventHandler MeasurementGroupStopped;
        [EventSubscription("topic://ProcessController/MeasurementGroupStopped", typeof(Publisher))]
        public void OnProcessControllerMeasurementGroupStopped(object sender, ProcessControllerMeasurementGroupEventArgs args)
        {
            MeasurementGroupStopped?.Invoke(sender, args);
        }
        
        public event ProductViewChangeEventHandler ProductViewChanged;
        [EventSubscription("topic://ApplicationController/ProductViewChanged", typeof(Publisher))]
        public void OnProductViewChanged(object sender, ProductViewChangedArgs args)
        {
            ProductViewChanged?.Invoke(sender, args);
        }

        public event MeasurementUnitInitialiedStateChangedEventHandler MeasurementUnitInitializedStateChanged;
        /// <summary>
        /// The topic says Device while the event says MeasurementUnit; publishers must use the
        /// Device topic string.
        /// </summary>
        [EventSubscription("topic://ApplicationController/DeviceInitializedStateChanged", typeof(Publisher))]
        public void OnDeviceInitializedStateChanged(object sender, MeasurementUnitInitializedStateChangedEventArgs args)
        {
            MeasurementUnitInitializedStateChanged?.Invoke(sender, args);
        }
        #endregion
    }
}
