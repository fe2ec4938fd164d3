using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common;
using CALREFEN.Toolkit.Control;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Interface between the HMI and VELTEVIK for Input handling.
    /// </summary>
    public class InputManager : IInputRequestManager, IInputRequestProvider
    {
        /// <summary>
        /// Holds the input requests.
        /// </summary>
        protected readonly InputRequestCollection Requests;

        /// <summary>
        /// Contains pending requests received from the VELTEVIK which await a response from the operator.
        /// </summary>
        protected readonly Dictionary<IInputRequest, Tuple<AutoResetEvent, IInputResponse>> PendingRequests;

        /// <summary>
        /// Coalescing counter for RequestsChanged: 0 means idle, 1 means a notification is running,
        /// above 1 means more changes arrived while it ran.
        /// </summary>
        private int _numInvokeRequestsChanged;

        /// <summary>
        /// Ctor for this instance.
        /// </summary>
        public InputManager()
        {
            Requests = new InputRequestCollection();
            PendingRequests = new Dictionary<IInputRequest, Tuple<AutoResetEvent, IInputResponse>>();
        }

        /// <summary>
        /// Adds the specified request to the internal collection.
        /// </summary>
        /// <param name="request"></param>
        public virtual void AddRequest(IInputRequest request)
        {
            lock (Requests) Requests.Add(request);
            InvokeRequestsChanged();
        }

        /// <summary>
        /// Enables the input request with the specified unique ID in the collection.
        /// </summary>
        /// <param name="requestID"></param>
        public virtual void EnableRequest(Guid requestID)
        {
            lock (Requests)
            {
                var request = Requests.FirstOrDefault(x => x.UniqueID.Equals(requestID));
                if (request == null) return;
                request.IsEnabled = true;
            }
            InvokeRequestsChanged();
        }

        /// <summary>
        /// Disables the input request with the specified unique ID in the collection.
        /// </summary>
        /// <param name="requestID"></param>
        public virtual void DisableRequest(Guid requestID)
        {
            lock (Requests)
            {
                var request = Requests.FirstOrDefault(x => x.UniqueID.Equals(requestID));
                if (request == null) return;
                request.IsEnabled = false;
            }
            InvokeRequestsChanged();
        }

        /// <summary>
        /// Removes the input request with the specified unique ID.
        /// </summary>
        /// <param name="requestID"></param>
        public virtual void DeleteRequest(Guid requestID)
        {
            lock (Requests)
            {
                var request = Requests.FirstOrDefault(x => x.UniqueID.Equals(requestID));
                if (request == null) return;
                Requests.Remove(request);
            }
            InvokeRequestsChanged();
        }

        /// <summary>
        /// Returns all the requests inside this collection.
        /// </summary>
        /// <returns></returns>
        public InputRequestCollection GetRequests()
        {
            lock (Requests)
            {
                return new InputRequestCollection(Requests);
            }
        }

        /// <summary>
        /// Returns all the requests in the collection that are part of the group.
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public InputRequestCollection GetRequests(string group)
        {
            lock (Requests)
            {
                return new InputRequestCollection(Requests.Where(x=>x.Group.Equals(group)));
            }
        }

        /// <summary>
        /// Enables a response to a input request.
        /// </summary>
        public void Respond(IInputResponse response)
        {
            lock(PendingRequests)
            {
                // Matches by UniqueID, not by reference, because the response is a separate object
                // from the request.
                var request = PendingRequests.Keys.FirstOrDefault(k => k.UniqueID == response.UniqueID);
                if (request != null)
                {
                    // The tuple is immutable, so it is replaced to store the response while
                    // keeping the same wait handle; the response is stored before Set so the
                    // waiter reads it on waking.
                    PendingRequests[request] = new Tuple<AutoResetEvent, IInputResponse>(PendingRequests[request].Item1, response);
                    PendingRequests[request].Item1.Set();
                }
            }
            // Raised even when no pending request matched, for example after a timeout has already
            // removed it.
            InvokeResponseReceived(response);
        }

        /// <summary>
        /// Event that is trigged when the user has responded to a question.
        /// </summary>
        public event InputRespondedEventHandler ResponseReceived;

        /// <summary>
        /// Requests the user for an input by forwarding this call to the HMI.
        /// </summary>
        /// <param name="inputRequest"></param>
        /// <param name="timeSpan"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public IInputResponse RequestAndWaitForResponse(IInputRequest inputRequest, TimeSpan timeSpan, CancellationToken cancellationToken)
        {
            void OnRequestPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                InvokeRequestsChanged();
            }

            try
            {
                // Adding under the PendingRequests lock keeps Respond from seeing the request as
                // visible but not yet waitable.
                lock (PendingRequests)
                {
                    AddRequest(inputRequest);
                    EnableRequest(inputRequest.UniqueID);
                    PendingRequests.Add(inputRequest, new Tuple<AutoResetEvent, IInputResponse>(new AutoResetEvent(false), null));
                }

                // WaitAny takes at most int.MaxValue milliseconds (about 24.8 days) and throws
                // above that, so longer spans are clamped.
                if (timeSpan.TotalMilliseconds > int.MaxValue)
                {
                    timeSpan = TimeSpan.FromMilliseconds(int.MaxValue);
                }

                var inputRequestAsPropertyChanged = inputRequest as INotifyPropertyChanged;
                if (inputRequestAsPropertyChanged != null)
                {
                    inputRequestAsPropertyChanged.PropertyChanged += OnRequestPropertyChanged;
                }

                // Returns on response, cancellation or timeout; in the last two cases Item2 is
                // still null, so the caller gets null.
                AutoResetEvent waitHandle;
                lock (PendingRequests) waitHandle = PendingRequests[inputRequest].Item1;
                WaitHandle.WaitAny(new[] {waitHandle, cancellationToken.WaitHandle}, timeSpan);

                if (inputRequestAsPropertyChanged != null)
                {
                    inputRequestAsPropertyChanged.PropertyChanged -= OnRequestPropertyChanged;
                }

                lock (PendingRequests) return PendingRequests[inputRequest].Item2;
            }
            finally
            {
                // Runs on every exit path, including exceptions, so the request never stays listed
                // for the HMI after the wait ends.
                lock (PendingRequests)
                {
                    PendingRequests.Remove(inputRequest);
                }

                DeleteRequest(inputRequest.UniqueID);
            }
        }

        /// <summary>
        /// Requests the user for an input by forwarding this call to the HMI.
        /// </summary>
        /// <param name="inputRequest"></param>
        /// <param name="timeSpan"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<IInputResponse> Request(IInputRequest inputRequest, TimeSpan timeSpan, CancellationToken cancellationToken)
        {
            // The task is returned unstarted; the caller must Start it or it never runs.
            return new Task<IInputResponse>(() => RequestAndWaitForResponse(inputRequest, timeSpan, cancellationToken));
        }


        /// <summary>
        /// Event that is trigged when the requests has changed.
        /// </summary>
        public event EventHandler RequestsChanged;

        /// <summary>
        /// Invokes the requrests changed event.
        /// </summary>
        protected void InvokeRequestsChanged()
        {
            // Only the caller that moves the counter from 0 to 1 starts a task; later callers just
            // bump the count so their change is picked up by the running pass.
            if (Interlocked.Increment(ref _numInvokeRequestsChanged) > 1) return;
            Task.Factory.StartNew(InvokeRequestsChangedInternal);
        }

        void InvokeRequestsChangedInternal()
        {
            // Reset to 1 before raising, so changes made during the handlers or the pause push the
            // count above 1 again.
            Interlocked.Exchange(ref _numInvokeRequestsChanged, 1);
            RequestsChanged?.Invoke(this, EventArgs.Empty);

            // Throttles notifications to at most one pass roughly every 40 ms; changes in this
            // window are merged into one follow-up event.
            Thread.Sleep(40);

            // Back to idle only if nothing came in meanwhile; otherwise another pass is scheduled
            // and the counter stays above 0.
            if (Interlocked.CompareExchange(ref _numInvokeRequestsChanged, 0, 1) > 1)
            {
                Task.Factory.StartNew(InvokeRequestsChangedInternal);
            }
        }

        /// <summary>
        /// Invokes the OnResponseReceived event.
        /// </summary>
        /// <param name="response"></param>
        private void InvokeResponseReceived(IInputResponse response)
        {
            ResponseReceived?.Invoke(this, new InputRespondedEventArgs(response));
        }
    }
}
