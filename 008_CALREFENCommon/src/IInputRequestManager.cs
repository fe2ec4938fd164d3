using System.Threading;
using System.Threading.Tasks;

namespace CALREFEN.Common
{
    using System;

    /// <summary>
    /// Interface for the asynchronous input request manager which can be used to request input responses.
    /// </summary>
    public interface IInputRequestManager
    {
        /// <summary>
        /// Adds the specified input request to the manager.
        /// </summary>
        /// <param name="request">The input request to add.</param>
        void AddRequest(IInputRequest request);

        /// <summary>
        /// Enables the specfied request.
        /// </summary>
        /// <param name="requestID">ID of the request that shall be enabled</param>
        void EnableRequest(Guid requestID);

        /// <summary>
        /// Disables the specfied request.
        /// </summary>
        /// <param name="requestID">ID of the request that shall be disabled</param>
        void DisableRequest(Guid requestID);

        /// <summary>
        /// Deletes the specified request from the input manager.
        /// </summary>
        /// <param name="requestID"></param>
        void DeleteRequest(Guid requestID);

        /// <summary>
        /// Event that is invoked when all requested has been answered.
        /// Keep in this mind that every input request may have more than one subscriber, but the first 
        /// response will be returned to all subscribers. 
        /// </summary>
        event InputRespondedEventHandler ResponseReceived;

        /// <summary>
        /// Gets the response to the input request by blocking the caller and waiting for the result
        /// until the request has been answered by the user.
        /// </summary>
        /// <param name="inputRequest">Id of the request. This needs to be registered and identifies the request.</param>
        /// <param name="timeSpan">
        /// Optional timeout. The will return after this amount of time with an IInputResponse interface IsCancelled set to true and the
        /// response to the initial IInputRequest interface.
        /// </param>
        /// <param name="cancellationToken">Optional cancellation token</param>
        /// <returns>IInputResponse interface containing the details of the user response</returns>
        IInputResponse RequestAndWaitForResponse(IInputRequest inputRequest, TimeSpan timeSpan, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the response to the input request by blocking the caller and waiting for the result
        /// until the request has been answered by the user.
        /// </summary>
        /// <param name="inputRequest">Id of the request. This needs to be registered and identifies the request.</param>
        /// <param name="timeSpan">
        /// Optional timeout. The will return after this amount of time with an IInputResponse interface IsCancelled set to true and the
        /// response to the initial IInputRequest interface.
        /// </param>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        /// <returns>IInputResponse interface containing the details of the user response</returns>
        Task<IInputResponse> Request(IInputRequest inputRequest, TimeSpan timeSpan, CancellationToken cancellationToken);
    }
}
