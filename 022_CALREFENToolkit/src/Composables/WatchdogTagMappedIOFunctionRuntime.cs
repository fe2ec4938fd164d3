using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// Runtime for a watchdog integrated into a tag mapped IO function.
    /// </summary>
    public class WatchdogTagMappedIOFunctionRuntime : TagMappedIOFunctionRuntimeBase
    {
        /// <summary>
        /// Tag name for the input value
        /// </summary>
        public const string TagName = "Alive";
        /// <summary>
        /// the watchdog fires only up to this number of times once the watched input has not changed within the configured timeout period
        /// </summary>
        public const int MaxNumberOfNotifications = 100;

        #region Fields

        /// <summary>
        /// Monitored tag
        /// </summary>
        private TagMappedCommunicationTag _inputTag;

        /// <summary>
        /// Tick count (UTC) of last change
        /// </summary>
        private long _changedTicks;

        /// <summary>
        /// Token for watcher task cancellation
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// number of notifications
        /// </summary>
        private int _numNotifications;

        /// <summary>
        /// information about whether task has stopped
        /// </summary>
        private bool _stopped = true;

        #endregion

        /// <summary>
        /// Instantiate a new runtime instance
        /// </summary>
        /// <param name="function">Tag mapped IO function configuration</param>
        public WatchdogTagMappedIOFunctionRuntime(WatchdogTagMappedIOFunction function)
        {
            Function = function;
        }

        #region Properties

        /// <summary>
        /// Gets the parent tag mapped IO function for this instance.
        /// </summary>
        public WatchdogTagMappedIOFunction Function { get; }

        #endregion

        #region Overrides of TagMappedIOFunctionRuntimeBase

        protected override void RegisterTags()
        {
            // A blank configured tag name falls back to "Alive".
            _inputTag = RegisterInputTag<bool>(string.IsNullOrWhiteSpace(Function.TagName) ? TagName : Function.TagName);
            // Registration may yield null, in which case no change handler is attached and only
            // the startup watch runs.
            if (_inputTag != null)
            {
                _inputTag.OnChange = OnInputChanged;
            }
        }

        protected override void SubscribeToEvents()
        {
            // The token source has to exist before StartWatching, because StartWatching returns
            // without doing anything when it is absent.
            _cts = new CancellationTokenSource();
            StartWatching();
        }

        protected override void UnsubscribeFromEvents()
        {
            // The field is cleared before cancelling, so a concurrent input change sees no token
            // and starts no new loop.
            var cts = _cts;
            _cts = null;
            cts?.Cancel();
            cts?.Dispose();
        }

        #endregion

        #region Private methods

        private void OnInputChanged()
        {
            // Every change pushes the deadline forward; the running loop picks up the new tick
            // value on its next pass.
            Interlocked.Exchange(ref _changedTicks, CalrefenDateTime.UtcNow.Ticks);
            // After a timeout the loop has ended, so the next change restarts it.
            if (_stopped)
            {
                StartWatching();
            }
        }

        private void StartWatching()
        {
            // Without a token source, either before subscribing or after unsubscribing, no loop is
            // started.
            if (!(_cts?.Token is CancellationToken ct))
                return;
            _stopped = false;
            Interlocked.Exchange(ref _changedTicks, CalrefenDateTime.UtcNow.Ticks);

            Task.Run(async () =>
            {
                while (!ct.IsCancellationRequested)
                {
                    var changedTicks = Interlocked.Read(ref _changedTicks);
                    var timeoutTicks = TimeSpan.FromSeconds(Function.TimeoutSeconds).Ticks;
                    var nowTicks = CalrefenDateTime.UtcNow.Ticks;

                    // This is the time remaining until the deadline: with a change 4 s ago and a
                    // 10 s timeout, the loop waits 6 s and then checks again.
                    var delayTicks = changedTicks - nowTicks + timeoutTicks;
                    if (delayTicks > 0)
                    {
                        // Rounding up ensures the delay never ends before the deadline, so a check
                        // made just before it does not fire early.
                        await Task.Delay((int)System.Math.Ceiling(TimeSpan.FromTicks(delayTicks).TotalMilliseconds));
                    }
                    else
                    {
                        // The loop stops after one notification and is restarted only by a later
                        // input change.
                        NotifyTimeout();
                        break;
                    }
                }
            });
        }

        private void NotifyTimeout()
        {
            // Beyond 100 timeouts nothing more is reported, and _stopped stays false, so later
            // changes no longer restart the loop.
            if (_numNotifications >= MaxNumberOfNotifications)
            {
                return;
            }

            // A new GUID is passed on every call, so each timeout counts as a separate event.
            SystemEvent.Fire(this, "WatchdogIO_Timeout_Message".ToLocalizableText(), LogLevel.Warning,
                true, null, Guid.NewGuid().ToString(), "WatchdogIO_Timeout_Caption".ToLocalizableText(),
                displayDialog: Function.DisplayDialog);

            _stopped = true;
            ++_numNotifications;
        }

        #endregion
    }
}
