using System;
using System.ServiceModel;

namespace CALREFEN.Toolkit.Interface
{
	/// <summary>
	/// Supplies methods to access system events and to create and add new events.
	/// </summary>
	[ServiceContract]
	public interface ISystemInformationProvider
	{
		/// <summary>
		/// Returns only the events that have not yet been acknowledged. GetSystemEvents returns all
		/// of them.
		/// </summary>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		SystemEventCollection GetUnacknowledgedSystemEvents();

		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		SystemEventCollection GetSystemEvents();

		/// <summary>
		/// Acknowledges one event by id and stores the acknowledgeInfo text with it.
		/// </summary>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		void AcknowledgeSystemEvent(Guid systemEventId, String acknowledgeInfo);

		/// <summary>
		/// Acknowledges several events at once, with the same acknowledgeInfo for each.
		/// </summary>
		[FaultContract(typeof(ApplicationControllerException))]
		[OperationContract]
		void AcknowledgeSystemEvents(Guid[] systemEventIDs, String acknowledgeInfo);

		/// <summary>
		/// Occurs when a system event was added.
		/// </summary>
		event SystemEventHandler SystemEventAdded;

		/// <summary>
		/// Occurs when a system event was removed.
		/// </summary>
		event SystemEventHandler SystemEventRemoved;

		/// <summary>
		/// Occurs when a system event was acknowledged.
		/// </summary>
		event SystemEventHandler SystemEventAcknowledged;
	}
}
