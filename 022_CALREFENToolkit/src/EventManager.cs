/*
 * Bridges the topic-based event broker to ordinary .NET events. The constructor registers the
 * manager with its own broker. Each method marked with EventSubscription receives one topic string
 * and re-raises it through the matching public event; nothing happens if no handler is attached.
 * Callers publish through Fire, which hands a topic to the same broker and logs any exception
 * instead of propagating it. Register and Unregister let other objects join or leave that broker,
 * so their own subscription methods can receive the same topics. Topic strings must match exactly
 * between publisher and subscriber.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Process;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.EventBroker;

namespace CALREFEN.Toolkit
{
	public class EventManager : IEventManager, IReferenceEvents
	{
		/// <summary>
		/// One broker per manager instance; the manager itself and everything passed to Register
		/// are registered on this instance.
		/// </summary>
		protected EventBroker.EventBroker EventBroker = new EventBroker.EventBroker();

		public EventManager()
		{
			// Registering itself here is what hooks the EventSubscription methods below to this
			// broker; without it they would not receive fired topics.
			EventBroker.Register(this);
		}

		~EventManager()
		{
		}

		/// <summary>
		/// This event is fired after the pattern changes were applied.
		/// Informs the recipient that the constants and parameters have changed
		/// in the process controller.
		/// </summary>
		/// 
		public event EquipmentParametersChangeEvent EquipmentParametersChanged;

		[EventSubscription("topic://ApplicationController/EquipmentParametersChanged", typeof(EventBroker.Handlers.Publisher))]
		public void OnEquipmentParametersChanged(object sender, EquipmentParametersChangeEventArgs measurementPatternChangeRequest)
		{
			// The null-conditional invoke means a topic with no attached handler is simply
			// dropped; sender and args pass through unchanged.
			EquipmentParametersChanged?.Invoke(sender, measurementPatternChangeRequest);
		}

		/// <summary>
		/// This event requests the change of the product
		/// Use this event if you need to change the product selection
		/// </summary>
		/// 
		public event ProductChangeRequestEventHandler ProductChangeRequest;

		/// <summary>
		/// The method is named MethodChangeRequest, but the topic and the raised event are
		/// ProductChangeRequest; publishers must use the topic string, not the method name.
		/// </summary>
		[EventSubscription("topic://ApplicationController/ProductChangeRequest", typeof(EventBroker.Handlers.Publisher))]
		public void OnMethodChangeRequest(object sender, ProductChangeEventArgs measurementPatternChangeRequest)
		{
			ProductChangeRequest?.Invoke(sender, measurementPatternChangeRequest);
		}

		/// <summary>
		/// This event informs the recipient that the measurement method
		/// has changed.
		/// </summary>
		/// 
		public event ProductChangedEventHandler ProductChanged;

		/// <summary>
		/// Subscribes to the MethodChanged topic yet raises ProductChanged, so a publisher must
		/// fire the MethodChanged topic string to reach ProductChanged handlers.
		/// </summary>
		[EventSubscription("topic://ApplicationController/MethodChanged", typeof(EventBroker.Handlers.Publisher))]
		public void OnProductChanged(object sender, ProductChangeEventArgs args)
		{
			ProductChanged?.Invoke(sender, args);
		}

		/// <summary>
		/// This event requests a pattern reference measurement
		/// </summary>
		/// 
		public event ReferenceMeasurementRequestEvent ReferenceMeasurementRequested;

		[EventSubscription("topic://ApplicationController/ReferenceMeasurementRequested", typeof(EventBroker.Handlers.Publisher))]
		public void OnReferenceMeasurementRequest(object sender, ReferenceMeasurementRequestEventArgs referenceMeasurementRequestEventArgs)
		{
			ReferenceMeasurementRequested?.Invoke(sender, referenceMeasurementRequestEventArgs);
		}

		[EventSubscription("topic://ApplicationController/ApplicationControllerInitialized", typeof(EventBroker.Handlers.Publisher))]
		public void OnApplicationControllerInitialized(object sender, EventArgs applicationControllerInitializedEventArgs)
		{
			ApplicationControllerInitialized?.Invoke(sender, applicationControllerInitializedEventArgs);
		}

		public event EventHandler ApplicationControllerInitialized;
		public event ReferenceMeasurementFinishedEvent ReferenceMeasurementFinished;

		[EventSubscription("topic://ApplicationController/ReferenceMeasurementFinished", typeof(EventBroker.Handlers.Publisher))]
		public void OnReferenceMeasurementFinished(object sender, ReferenceMeasurementFinishedEventArgs referenceMeasurementRequestEventArgs)
		{
			ReferenceMeasurementFinished?.Invoke(sender, referenceMeasurementRequestEventArgs);
		}

		/// <summary>
		/// Adds another object to this manager's broker so that its EventSubscription methods
		/// receive topics fired here; Unregister removes it again.
		/// </summary>
		public void Register(object item)
		{
			EventBroker.Register(item);
		}

		public void Unregister(object item)
		{
			EventBroker.Unregister(item);
		}

		#region IDescribable Members

		/// <summary>
		/// Delegates entirely to the broker, so the text written is whatever the broker writes.
		/// </summary>
		public void DescribeTo(System.IO.TextWriter writer)
		{
			EventBroker.DescribeTo(writer);
		}

		#endregion

		#region IEventManager Members

		/// <summary>
		/// Fires a topic using the event broker.
		/// Errors raised while invoking the topic are logged.
		/// </summary>
		/// 
		/// <param name="topic">The topic that should be fired.</param>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">The EventArgs that are passed to the event.</param>
		public virtual void Fire(string topic, object sender, EventArgs e)
		{
			// Any exception that escapes EventBroker.Fire is caught and logged with only the topic
			// and message, so the caller gets no indication of failure and the stack trace is not
			// recorded.
			try
			{
				EventBroker.Fire(topic, sender, e);
			}
			catch (Exception exception)
			{
				Common.Logging.Logger.Error("Error invoking EventTopic " + topic + " (" + exception.Message + ").");
			}
		}
		#endregion

		public event SystemEventHandler SystemEvent;

		/// <summary>
		/// This is the topic string that EventManagerExtensions.FireSystemEvent publishes.
		/// </summary>
		[EventSubscription("topic://ApplicationController/SystemEvent", typeof(EventBroker.Handlers.Publisher))]
		public void OnSystemevent(object sender, SystemEventArgs args)
		{
			SystemEvent?.Invoke(sender, args);
		}

		public event ProcessControllerStartStopEventHandler ProcessControllerStartStop;

		[EventSubscription("topic://ApplicationController/ProcessControllerStartStop", typeof(EventBroker.Handlers.Publisher))]
		public void OnProcessControllerStartStop(object sender, ProcessControllerStartStopEventArgs args)
		{
			ProcessControllerStartStop?.Invoke(sender, args);
		}


		public event ProcessControllerStateChangedEventHandler ProcessControllerStateChanged;

		[EventSubscription("topic://ApplicationController/ProcessControllerStateChanged", typeof(EventBroker.Handlers.Publisher))]
		public void OnProcessControllerStateChanged(object sender, ProcessControllerStateChangedEventArgs args)
		{
			ProcessControllerStateChanged?.Invoke(sender, args);
		}

		public event StatusChannelDataAvailableEventHandler StatusChannelDataAvailable;

		[EventSubscription("topic://ApplicationController/StatusChannelDataAvailable", typeof(EventBroker.Handlers.Publisher))]
		public void OnStatusChannelDataAvailable(object sender, StatusChannelDataAvailableEventArgs args)
		{
			StatusChannelDataAvailable?.Invoke(sender, args);
		}

		public event EventHandler SaveSystemConfiguration;

		[EventSubscription("topic://ApplicationController/SaveSystemConfiguration", typeof(EventBroker.Handlers.Publisher))]
		public void OnSaveSystemConfiguration(object sender, EventArgs args)
		{
			SaveSystemConfiguration?.Invoke(sender, args);
		}

		public event ApplicationConfigurationChangedHandler ApplicationConfigurationChanged;

		[EventSubscription("topic://ApplicationController/ApplicationConfigurationChanged", typeof(EventBroker.Handlers.Publisher))]
		public void OnApplicationConfigurationChanged(object sender, ApplicationConfigurationChangedEventArgs args)
		{
			ApplicationConfigurationChanged?.Invoke(sender, args);
		}

		public event InputRequestedEventHandler InputRequested;

		[EventSubscription("topic://ApplicationController/InputRequested", typeof(EventBroker.Handlers.Publisher))]
		public void OnInputRequested(object sender, InputRequestedEventArgs args)
		{
			InputRequested?.Invoke(sender, args);
		}

		public event InputRespondedEventHandler InputResponded;

		[EventSubscription("topic://ApplicationController/InputResponded", typeof(EventBroker.Handlers.Publisher))]
		public void OnInputResponded(object sender, InputRespondedEventArgs args)
		{
			InputResponded?.Invoke(sender, args);
		}

		public event ProcessControllerMeasurementGroupEventHandler MeasurementGroupStarted;

		/// <summary>
		/// This subscription and MeasurementGroupStopped use the ProcessController/ prefix rather
		/// than ApplicationController/; both raise events of the same handler type and differ only
		/// by topic.
		/// </summary>
		[EventSubscription("topic://ProcessController/MeasurementGroupStarted", typeof(EventBroker.Handlers.Publisher))]
		public void OnProcessControllerMeasurementGroupStarted(object sender, ProcessControllerMeasurementGroupEventArgs args)
		{
			MeasurementGroupStarted?.Invoke(sender, args);
		}

		public event ProcessControllerMeasurementGroupEventHandler MeasurementGroupStopped;

		[EventSubscription("topic://ProcessController/MeasurementGroupStopped", typeof(EventBroker.Handlers.Publisher))]
		public void OnProcessControllerMeasurementGroupStopped(object sender, ProcessControllerMeasurementGroupEventArgs args)
		{
			MeasurementGroupStopped?.Invoke(sender, args);
		}

		public event ProductViewChangeEventHandler ProductViewChanged;

		[EventSubscription("topic://ApplicationController/ProductViewChanged", typeof(EventBroker.Handlers.Publisher))]
		public void OnProductViewChanged(object sender, ProductViewChangedArgs args)
		{
			ProductViewChanged?.Invoke(sender, args);
		}


		public event MeasurementUnitInitialiedStateChangedEventHandler MeasurementUnitInitializedStateChanged;

		/// <summary>
		/// The topic is DeviceInitializedStateChanged, while the raised event is
		/// MeasurementUnitInitializedStateChanged; publishers must match the topic string.
		/// </summary>
		[EventSubscription("topic://ApplicationController/DeviceInitializedStateChanged", typeof(EventBroker.Handlers.Publisher))]
		public void OnDeviceInitializedStateChanged(object sender, MeasurementUnitInitializedStateChangedEventArgs args)
		{
			MeasurementUnitInitializedStateChanged?.Invoke(sender, args);
		}
	}
}
