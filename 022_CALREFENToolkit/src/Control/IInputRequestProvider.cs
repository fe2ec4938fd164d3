/*
 * WCF contract to fetch all input requests or those of one group and to send a response to a
 * request.
 */
namespace CALREFEN.Toolkit.Control
{
    using CALREFEN.Common;
    using CALREFEN.Exceptions;

    using System;
    using System.ServiceModel;

    [ServiceContract]
    public interface IInputRequestProvider
    {
        /// <summary>
        /// The two GetRequests overloads get distinct operation names, since operation names in one
        /// WCF contract must be unique.
        /// </summary>
        [OperationContract(Name="GetRequests")]
        [FaultContract(typeof(ApplicationControllerException))]
        InputRequestCollection GetRequests();

        [OperationContract(Name="GetGroupRequests")]
        [FaultContract(typeof(ApplicationControllerException))]
        InputRequestCollection GetRequests(string group);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void Respond(IInputResponse response);

        /// <summary>
        /// Not an operation, so only in-process subscribers receive it.
        /// </summary>
        event EventHandler RequestsChanged;
    }
}
