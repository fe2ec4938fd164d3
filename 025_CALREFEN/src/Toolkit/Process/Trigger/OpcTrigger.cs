/*
 * Turns a boolean OPC tag into a trigger. The service's PropertyChanged notifications for the tag
 * reread its value through CheckTrigger. That method compares the value with the previous one and,
 * on the configured edge or while the level is high, sets a flag and an AutoResetEvent. Consumers
 * poll IsTriggered, which returns the flag and clears it in edge modes, or IsChanged, or test the
 * event through WaitUntilTriggered. The flag and the previous value are shared between the
 * notifying thread and the pollers under one lock.
 */
using System;
using System.Threading;
using CALREFEN.Toolkit.EventBroker.Handlers;
using CALREFEN.Toolkit.EventBroker;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.IO.OPC;

namespace CALREFEN.Toolkit.Process.Trigger
{
    public class OpcTrigger : ITrigger
    {
        /// <summary>
        /// Signalled together with _isTriggered; a successful WaitOne resets it automatically,
        /// while Reset() clears only the flag.
        /// </summary>
        private readonly AutoResetEvent _isTriggeredEvent = new AutoResetEvent(false);
        private readonly OpcService _opcService;
        private readonly object _syncRoot = new object();
        private bool _isTriggered;
        private bool _lastIsTriggered;
        /// <summary>
        /// Previous tag value for edge detection; it starts false, so a first reading of true
        /// counts as a rising edge.
        /// </summary>
        private bool _oldValue;        

        public string Tag { get; protected set; }

        public OpcTrigger(OpcService opcService, string namedTag, TriggerEdge mode)
        {
            if (opcService == null)
            {
                throw new ArgumentNullException("opcService");
            }
            if (namedTag == null)
            {
                throw new ArgumentNullException("namedTag");
            }

            PollingDelayMs = 10;

            _opcService = opcService;
            Tag = namedTag;


            TriggerEdge = mode;
            // For every mode except Rising, the current value is read at once. Both and Level fire
            // immediately if it is true, while Falling just stores true, so a later false fires.
            if (TriggerEdge != TriggerEdge.Rising)
            {
                var newValue = _opcService.GetData<bool>(Tag);
                CheckTrigger(newValue);
            }

            opcService.PropertyChanged += OnTagChanged;
        }

        private void CheckTrigger(bool newValue)
        {
            lock (_syncRoot)
            {
                Logger.Trace(@"OPC Trigger", string.Format("Value changed: {0} --> {1} Mode == {2}", _oldValue, newValue, TriggerEdge));
                // Example: in Both mode, false→true and true→false both fire; in Falling mode,
                // only true→false fires. Level mode never matches here and is handled below.
                if ((newValue && !_oldValue && ((TriggerEdge == TriggerEdge.Rising) || (TriggerEdge == TriggerEdge.Both))) ||
                    (!newValue && _oldValue && ((TriggerEdge == TriggerEdge.Falling) || (TriggerEdge == TriggerEdge.Both))))
                {
                    Logger.Trace(@"OPC Trigger", string.Format("Value changed: {0} --> {1} Mode == {2}", _oldValue, newValue, TriggerEdge));
                    _isTriggered = true;
                    _isTriggeredEvent.Set();
                }

                // Level mode follows the value directly: the flag is true exactly while the tag is
                // true.
                if (TriggerEdge == TriggerEdge.Level)
                {
                    if (newValue)
                    {
                        _isTriggered = true;
                        _isTriggeredEvent.Set();
                    }
                    else
                    {
                        _isTriggered = false;
                        _isTriggeredEvent.Reset();
                    }
                }

                _oldValue = newValue;
            }
        }

        private void OnTagChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Tag)
            {
                CheckTrigger(_opcService.GetData<bool>(Tag));
            }
        }

        public uint PollingDelayMs { get; set; }

        /// <summary>
        /// Gets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public TriggerEdge TriggerEdge { get; private set; }        

        /// <summary>
        /// Resets the trigger.
        /// </summary>
        public void Reset()
        {
            lock (_syncRoot)
            {
                // In Level mode the flag stays set, so IsTriggered keeps returning true for as
                // long as the tag is high.
                if (TriggerEdge == TriggerEdge.Level)
                {
                    return;
                }

                Logger.Trace(@"OPC Trigger", "Resetting trigger");

                _isTriggered = false;
            }
        }

        /// <summary>
        /// Determines if the trigger is triggered.
        /// </summary>
        /// <returns>True if the trigger is triggered, false otherwise.</returns>
        public bool IsTriggered()
        {
            lock (_syncRoot)
            {
                var result = _isTriggered;
                if (_isTriggered)
                {
                    // Monitor locks are reentrant, so calling Reset while holding _syncRoot is
                    // allowed; in edge modes this makes each trigger report true once.
                    Reset();
                }

                return result;
            }
        }

        /// <summary>
        /// Logic to determine whether a trigger has changed. For example, if a 
        /// trigger has been triggered and is reset, we can determine there has been 
        /// a change. We can also determine if there is no change either.
        /// </summary>
        /// <returns>True if the trigger state has changed, else False</returns>
        public bool IsChanged()
        {
            var current = IsTriggered();

            // Example in edge mode: a fire gives true (changed); the next poll gives false, since
            // the flag was cleared, and that counts as changed again.
            var isChanged = _lastIsTriggered != current;

            _lastIsTriggered = current;

            return isChanged;
        }

        /// <summary>
        /// Waits the until triggered.
        /// </summary>
        /// <returns></returns>
        public bool WaitUntilTriggered()
        {
            // A zero timeout makes this return immediately with whether the event was signalled,
            // consuming the signal if it was.
            return _isTriggeredEvent.WaitOne(0);
        }

    }


}
