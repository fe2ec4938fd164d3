/*
 * Keeps a lock-guarded list of input requests that callers can add, enable, disable, delete and
 * query, and raises RequestsChanged after each change that finds its request. It also keeps a
 * table of pending requests that blocking callers wait on. RequestAndWaitForResponse registers and
 * enables a request, adds a pending entry with an unsignalled event, then waits. Respond stores a
 * response against the matching pending entry, signals it and raises ResponseReceived. The finally
 * block removes both the pending entry and the request, so a request made this way lives only for
 * the duration of the wait.
 */
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Toolkit.Control;

namespace CALREFEN.Toolkit
{
    public class InputManager : IInputRequestManager, IInputRequestProvider
    {
        #region Properties (C#)
        /// <summary>
        /// All reads and writes happen inside lock (Requests). The query methods hand out copies
        /// rather than this instance.
        /// </summary>
        protected readonly InputRequestCollection Requests;

        /// <summary>
        /// Maps each request being waited on to the event its waiter blocks on and to the response
        /// stored so far, which is null until Respond arrives. Guarded by lock (PendingRequests).
        /// </summary>
        protected readonly System.Collections.Generic.Dictionary<IInputRequest, System.Tuple<System.Threading.AutoResetEvent, IInputResponse>> PendingRequests;
        #endregion
        #region Constructor (C#)

        public InputManager()
        {
            Requests = new InputRequestCollection();
            PendingRequests = new System.Collections.Generic.Dictionary<IInputRequest, System.Tuple<System.Threading.AutoResetEvent, IInputResponse>>();
        }
        #endregion
        #region Methods (C#)

        public virtual void AddRequest(IInputRequest request)
        {
            lock (Requests)
                Requests.Add(request);
            // The event is raised after the lock is released, so handlers run without holding
            // Requests.
            InvokeRequestsChanged();
        }

        public virtual void EnableRequest(System.Guid requestID)
        {
            lock (Requests)
            {
                var request = Requests.FirstOrDefault(x => x.UniqueID.Equals(requestID));
                // An unknown ID returns early and raises no RequestsChanged. DisableRequest and
                // DeleteRequest behave the same way.
                if (request == null)
                    return;
                request.IsEnabled = true;
            }
            InvokeRequestsChanged();
        }

        public virtual void DisableRequest(System.Guid requestID)
        {
            lock (Requests)
            {
                var request = Requests.FirstOrDefault(x => x.UniqueID.Equals(requestID));
                if (request == null)
                    return;
                request.IsEnabled = false;
            }
            InvokeRequestsChanged();
        }

        public virtual void DeleteRequest(System.Guid requestID)
        {
            lock (Requests)
            {
                var request = Requests.FirstOrDefault(x => x.UniqueID.Equals(requestID));
                if (request == null)
                    return;
                Requests.Remove(request);
            }
            InvokeRequestsChanged();
        }

        public InputRequestCollection GetRequests()
        {
            // Returns a snapshot copy, so callers can enumerate it while other threads change the
            // list.
            lock (Requests)
                return new InputRequestCollection(Requests);
        }

        /// <summary>
        /// string.Equals(string) is an ordinal, case-sensitive match on Group.
        /// </summary>
        public InputRequestCollection GetRequests(string group)
        {
            lock (Requests)
                return new InputRequestCollection(Requests.Where(x => x.Group.Equals(group)));
        }
        #endregion

        #region IInputResponseProvider Members (C#)

        public void Respond(IInputResponse response)
        {
            lock (PendingRequests)
            {
                // Matches by UniqueID, so a response reaches only a waiter whose request carries
                // the same ID.
                var request = PendingRequests.Keys.FirstOrDefault(k => k.UniqueID == response.UniqueID);
                if (request != null)
                {
                    // Tuple is immutable, so the entry is replaced with the same event and the new
                    // response before signalling. The waiter reads Item2 after it wakes.
                    PendingRequests[request] = new System.Tuple<System.Threading.AutoResetEvent, IInputResponse>(PendingRequests[request].Item1, response);
                    PendingRequests[request].Item1.Set();
                }
            }
            // Raised even when no pending request matched, so listeners also see responses to
            // requests added with AddRequest.
            InvokeResponseReceived(response);
        }

        /// <summary>
        /// Triggers the ResponseReceived event
        /// </summary>
        private void InvokeResponseReceived(IInputResponse response)
        {
            var handler = ResponseReceived;
            if (handler != null)
                handler(this, new InputRespondedEventArgs(response));
        }
        #endregion IInputResponseProvider Members

        #region IInputRequestProvider Members (C#)

        public event InputRespondedEventHandler ResponseReceived;
        #endregion

        #region Methods (C#)

        /// <summary>
        /// Returns the stored response, or null if the timeout elapsed or the token was cancelled
        /// before Respond ran. The outcome is read only from Item2, not from WaitAny's return
        /// value.
        /// </summary>
        public IInputResponse RequestAndWaitForResponse(IInputRequest inputRequest, System.TimeSpan timeSpan, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                lock (PendingRequests)
                {
                    AddRequest(inputRequest);
                    EnableRequest(inputRequest.UniqueID);
                    PendingRequests.Add(inputRequest, new System.Tuple<System.Threading.AutoResetEvent, IInputResponse>(new System.Threading.AutoResetEvent(false), null));
                }
                // WaitAny rejects timeouts above int.MaxValue milliseconds. For example, a
                // TimeSpan of 30 days (2,592,000,000 ms) is cut to 2,147,483,647 ms, about 24.8
                // days.
                if (timeSpan.TotalMilliseconds > int.MaxValue)
                    timeSpan = System.TimeSpan.FromMilliseconds(int.MaxValue);

                System.Threading.AutoResetEvent signal;
                lock (PendingRequests)
                    signal = PendingRequests[inputRequest].Item1;
                // Wakes on a response signal, on cancellation of the token, or on timeout,
                // whichever comes first.
                System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] { signal, cancellationToken.WaitHandle }, timeSpan);
                lock (PendingRequests)
                    return PendingRequests[inputRequest].Item2;
            }
            finally
            {
                // Runs on every exit path, including exceptions, so the pending entry and the
                // registered request are removed even when the wait fails.
                lock (PendingRequests)
                    PendingRequests.Remove(inputRequest);
                DeleteRequest(inputRequest.UniqueID);
            }
        }
        #endregion

        #region Methods (C#)

        public System.Threading.Tasks.Task<IInputResponse> Request(IInputRequest inputRequest, System.TimeSpan timeSpan, System.Threading.CancellationToken cancellationToken)
        {
            // The task is created but not started. The caller must start it before awaiting, and
            // its body blocks a thread for the whole wait.
            return new System.Threading.Tasks.Task<IInputResponse>(() => 
                RequestAndWaitForResponse(inputRequest, timeSpan, cancellationToken));
        }
        #endregion

        #region Events (C#)

        public event System.EventHandler RequestsChanged;

        /// <summary>
        /// Triggers the IInputRequestManager.RequestsChanged event
        /// </summary>
        protected void InvokeRequestsChanged()
        {
            var handler = RequestsChanged;
            if (handler != null)
                handler(this, new System.EventArgs());
        }
        #endregion
    }
}
