using System;
using System.ServiceModel;
using CALREFEN.Exceptions;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Interface to system events.
    /// </summary>
    [ServiceContract]
    public interface ISystemInformationProvider
    {
        /// <summary>
        /// Gets the events.
        /// </summary>
        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        string[] GetRecentEvents();


        /// <summary>
        /// Gets a list of all unacknowledged system events.
        /// </summary>
        /// <returns>List of system events.</returns>
        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        SystemEventCollection GetUnacknowledgedSystemEvents();


        /// <summary>
        /// Gets a list of all system events including acknowledgment information.
        /// </summary>
        /// <returns>List of system events.</returns>
        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        SystemEventCollection GetSystemEvents();


        /// <summary>
        /// Acknowledges the system event that is identified by the given id.
        /// </summary>
        /// <param name="systemEventId">The system event id.</param>
        /// <param name="acknowledgeInfo">The acknowledgment information.</param>
        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        void AcknowledgeSystemEvent(Guid systemEventId, string acknowledgeInfo);


        /// <summary>
        /// Acknowledges the system events that are identified by the given ids.
        /// </summary>
        /// <param name="systemEventIDs">The system event id.</param>
        /// <param name="acknowledgeInfo">The acknowledgment information.</param>
        [FaultContract(typeof(ApplicationControllerException))]
        [OperationContract]
        void AcknowledgeSystemEvents(Guid[] systemEventIDs, string acknowledgeInfo);

        /// <summary>
        /// Occurs when a new system event has been received.
        /// </summary>
        event SystemEventHandler SystemEventAdded;


        /// <summary>
        /// Occurs when this application controller has removed some
        /// system events from history lists.
        /// </summary>
        event SystemEventHandler SystemEventRemoved;


        /// <summary>
        /// Occurs when this application controller is acknowledging some
        /// system events.
        /// </summary>
        event SystemEventHandler SystemEventAcknowledged;
    }
}
