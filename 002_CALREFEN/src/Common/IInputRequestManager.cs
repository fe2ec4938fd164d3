/*
 * Manages input requests by their ID and obtains a response either blocking or as a task, each
 * bounded by a timeout and a cancellation token; responses are also raised through
 * ResponseReceived.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CALREFEN.Common
{
	public interface IInputRequestManager
	{
		void AddRequest(IInputRequest request);

		void EnableRequest(Guid requestID);

		void DisableRequest(Guid requestID);

		void DeleteRequest(Guid requestID);

		event InputRespondedEventHandler ResponseReceived;

		IInputResponse RequestAndWaitForResponse(IInputRequest inputRequest, TimeSpan timeSpan, CancellationToken cancellationToken);

		Task<IInputResponse> Request(IInputRequest inputRequest, TimeSpan timeSpan, CancellationToken cancellationToken);
	}
}
