namespace CALREFEN.Toolkit
{
	using System;
	using System.IO;

	using CALREFEN.Composables;
	using CALREFEN.Toolkit.Data;
	using CALREFEN.Toolkit.Product;
	using CALREFEN.Toolkit.Process.Referencing;

	/// <summary>
	/// Defines an event manager.
	/// </summary>
	public interface IEventManager
	{
		#region Methods

		/// <summary>
		/// Registers the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		void Register( object item ); 
		
		/// <summary>
		/// Unregisters the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		void Unregister( object item );

		/// <summary>
		/// Describes to.
		/// </summary>
		/// <param name="writer">The writer.</param>
		void DescribeTo( TextWriter writer );

		/// <summary>
		/// Executes all callbacks for a specific topic.
		/// </summary>
		/// <param name="topic">The topic.</param>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		void Fire(string topic, object sender, EventArgs e);

		#endregion

		#region Events

		/// <summary>
		/// Occurs when equipment parameters change.
		/// </summary>
		event EquipmentParametersChangeEvent EquipmentParametersChanged;

		/// <summary>
		/// Occurs when a product change is requested. A service can then reject a change or 
		/// but set up everything so it can be changed.
		/// </summary>
		event ProductChangeRequestEventHandler ProductChangeRequest;

		/// <summary>
		/// Occurs when the product has been changed. At the time this is raised
		/// the product can be retrieved from the process controller.
		/// </summary>
		event ProductChangedEventHandler ProductChanged;

		/// <summary>
		/// Occurs when a reference measurement is requested by a façade.
		/// </summary>
		event ReferenceMeasurementRequestEvent ReferenceMeasurementRequested;

		/// <summary>
		/// Occurs when reference measurement is finished.
		/// </summary>
		event ReferenceMeasurementFinishedEvent ReferenceMeasurementFinished;
		
		/// <summary>
		/// Occurs when the process controller start start state changes.
		/// </summary>
		event ProcessControllerStartStopEventHandler ProcessControllerStartStop;

		/// <summary>
		/// Occurs when the process controller state has changed.
		/// </summary>
		event ProcessControllerStateChangedEventHandler ProcessControllerStateChanged;

		/// <summary>
		/// Occurs when a system event message is being posted.
		/// </summary>
		event SystemEventHandler SystemEvent;

		/// <summary>
		/// Occurs when a status channel data is available.
		/// </summary>
		event StatusChannelDataAvailableEventHandler StatusChannelDataAvailable;

		/// <summary>
		/// Occurs when system configuration has changed.
		/// </summary>
		event EventHandler SaveSystemConfiguration;

		/// <summary>
		/// Occurs when the application configuration has changed.
		/// </summary>
		event ApplicationConfigurationChangedHandler ApplicationConfigurationChanged;

		/// <summary>
		/// Occurs when a process controller has started a measurement group.
		/// </summary>
		event ProcessControllerMeasurementGroupEventHandler MeasurementGroupStarted;

		/// <summary>
		/// Occurs when a process controller has stopped a measurement group.
		/// </summary>
		event ProcessControllerMeasurementGroupEventHandler MeasurementGroupStopped;

		/// <summary>
		/// Occurs when an application controller has initialized.
		/// </summary>
		event EventHandler ApplicationControllerInitialized;

		/// <summary>
		/// Occurs when the product view has been changed.
		/// </summary>
		event ProductViewChangeEventHandler ProductViewChanged;
		/// <summary>
		/// The delegate type is spelled "Initialied" while the event is spelled "Initialized". Both
		/// are public names, so renaming either breaks existing subscribers.
		/// </summary>
		event MeasurementUnitInitialiedStateChangedEventHandler MeasurementUnitInitializedStateChanged;
		#endregion
	}
}
