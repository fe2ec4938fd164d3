using System.ServiceModel;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Delegate used by the 'ApplicationConfigurationChanged' event.
    /// </summary>
    public delegate void ApplicationConfigurationChangedHandler(object sender, ApplicationConfigurationChangedEventArgs resultAvailableEventArgs);

    /// <summary>
    /// Delegate used by the 'EquipmentParametersChanged' event.
    /// </summary>
    /// <param name="sender">Sender of the eveent.</param>
    /// <param name="args">Arguments of the event.</param>
    public delegate void EquipmentParametersChangeEvent(object sender, EquipmentParametersChangeEventArgs args);

    /// <summary>
    /// Delegate for events that signal an available evaluated result.
    /// </summary>
    public delegate void EvaluatedResultAvailableEventHandler(object sender, EvaluatedResultAvailableEventArgs resultAvailableEventArgs);

    /// <summary>
    /// Interface for the system wide event manager.
    /// </summary>
    public interface IEventManager : CALREFEN.Referencing.IReferenceEvents
    {
        /// <summary>
        /// Registers an instance of a IEventReceiver.
        /// This instance is stored in a WeakReference.
        /// 
        /// You have to register your receiver instance 
        /// if you want to receive events.
        /// </summary>
        /// <param name="item">IEventReceiver derived instance</param>
        void Register(object item);


        /// <summary>
        /// Unregisters an instance of a IEventReceiver.
        /// You have to register your receiver instance 
        /// if you want to receive events.
        /// </summary>
        /// <param name="item">IEventReceiver derived instance</param>
        void Unregister(object item);


        /// <summary>
        /// Describes the event manager to the specified text writer.
        /// This information is useful for debugging.
        /// </summary>
        /// <param name="writer">The writer.</param>
        void DescribeTo(System.IO.TextWriter writer);


        /// <summary>
        /// Occurs when the equipment parameters has been changed by the user.
        /// </summary>
        event EquipmentParametersChangeEvent EquipmentParametersChanged;


        /// <summary>
        /// Occurs when currently in use product is changed by one or more process controllers.
        /// </summary>
        event ProductChangeRequestEventHandler ProductChangeRequest;


        /// <summary>
        /// Occurs when currently in use product has been changed.
        /// </summary>
        event ProductChangedEventHandler ProductChanged;


        /// <summary>
        /// Occurs when the reference measurment result is avaiable.
        /// </summary>
        event CALREFEN.Referencing.ReferenceMeasurementFinishedEvent ReferenceMeasurementFinished;


        /// <summary>
        /// Occurs whenever a process controller is started or stopped.
        /// </summary>
        event ProcessControllerStartStopEventHandler ProcessControllerStartStop;


        /// <summary>
        /// Occurs whenever a process controller changes its state.
        /// </summary>
        event ProcessControllerStateChangedEventHandler ProcessControllerStateChanged;


        /// <summary>
        /// Occurs on a system event.
        /// </summary>
        event SystemEventHandler SystemEvent;


        /// <summary>
        /// Occurs whenever a status information is available that was requested via 'SubscribeToStatusChannel'.
        /// </summary>
        event StatusChannelDataAvailableEventHandler StatusChannelDataAvailable;


        /// <summary>
        /// Occurs when the current system configuration should be saved.
        /// </summary>
        event System.EventHandler SaveSystemConfiguration;


        /// <summary>
        /// Occurs when the application configuration changed.
        /// </summary>
        event ApplicationConfigurationChangedHandler ApplicationConfigurationChanged;


        /// <summary>
        /// Occurs when measurement group has been started.
        /// </summary>
        event ProcessControllerMeasurementGroupEventHandler MeasurementGroupStarted;


        /// <summary>
        /// Occurs when measurement group has been stopped.
        /// </summary>
        event ProcessControllerMeasurementGroupEventHandler MeasurementGroupStopped;


        /// <summary>
        /// Occurs when the application controller completed the initialization and is now ready to operate.
        /// </summary>
        event System.EventHandler ApplicationControllerInitialized;


        /// <summary>
        /// Occurs whenever a product has been changed (e.g. in terms of name, type or similiar). 
        /// </summary>
        event ProductViewChangeEventHandler ProductViewChanged;


        /// <summary>
        /// Occurs whenever the initialized state of a measurement unit changes.
        /// This is either because initialization has finished or initialization has started.
        /// </summary>
        event MeasurementUnitInitialiedStateChangedEventHandler MeasurementUnitInitializedStateChanged;
    }
}
