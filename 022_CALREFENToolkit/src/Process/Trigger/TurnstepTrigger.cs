using CALREFEN.Driver;
using CALREFEN.Common.Data;
using System.Threading;
using CALREFEN.Driver.Turnstep;

namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// Trigger implementation based on digital input lines that are connected with a turnstep button.
    /// The driver will map the triggert digital input to the turnstep button inputs.
    /// </summary>
    public class TurnstepTrigger : ITrigger
    {
        private readonly Driver.Turnstep.Turnstep _turnstep;
        private readonly TurnstepButton _button;

        private bool _isReset = false;
        private bool _lastIsTriggered = false;

        /// <summary>
        /// Delay time in milliseconds between polling measurements (default: 10ms)
        /// </summary>
        public uint PollingDelayMs { get; set; }

        /// <summary>
        /// Use the given DigitalInputChannel as digital trigger source.
        /// </summary>
        /// <param name="digitalIn">digital input channel to poll for the trigger</param>
        /// <param name="button">turnstep button</param>
        public TurnstepTrigger(IDigitalInputChannel digitalIn, TurnstepButton button)
        {
            PollingDelayMs = 10;
            _turnstep = new Driver.Turnstep.Turnstep(digitalIn);
            _button = button;
            Reset();
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            _lastIsTriggered = false;
            _isReset = true;
        }

        /// <summary>
        /// Checks (once) if trigger conditions are fulfilled.
        /// </summary>
        /// <returns>true when conditions are fullfilled, otherwise false</returns>
        public bool IsTriggered()
        {
            // Any other button value leaves the previous state in place.
            switch (_button)
            {
                case TurnstepButton.StartMeasurement:
                    _lastIsTriggered = _turnstep.IsMeasurementTriggered();
                    break;
                case TurnstepButton.StartWhiteReferenceMeasurement:
                    _lastIsTriggered = _turnstep.IsWhiteReferenceMeasurementTriggered();
                    break;
                case TurnstepButton.StartBlackReferenceMeasurement:
                    _lastIsTriggered = _turnstep.IsBlackReferenceMeasurementTriggered();
                    break;
            }

            // avoid triggering directly after a Reset call
            if (_isReset)
            {
                _isReset = false;
                return false;
            }

            return _lastIsTriggered;
        }

        /// <summary>
        /// Checks if the triggered flank has changed since the last call
        /// </summary>
        /// <returns>true when the flank has changed</returns>
        public bool IsChanged()
        {
            // Both IsTriggered and IsChanged write _lastIsTriggered, so mixing them changes what
            // IsChanged reports.
            bool isTriggered = false;

            switch (_button)
            {
                case TurnstepButton.StartMeasurement:
                    isTriggered = _turnstep.IsMeasurementTriggered();
                    break;
                case TurnstepButton.StartWhiteReferenceMeasurement:
                    isTriggered = _turnstep.IsWhiteReferenceMeasurementTriggered();
                    break;
                case TurnstepButton.StartBlackReferenceMeasurement:
                    isTriggered = _turnstep.IsBlackReferenceMeasurementTriggered();
                    break;
            }

            // avoid triggering directly after a Reset call
            if (_isReset)
            {
                _isReset = false;
                // After Reset, the first call only records the state, so a button already pressed
                // does not count as a change.
                _lastIsTriggered = isTriggered;
                return false;
            }

            if (_lastIsTriggered == isTriggered)
            {
                return false;
            }

            _lastIsTriggered = isTriggered;
            return true;
        }

        /// <summary>
        /// Waits until IsTriggered returns true
        /// </summary>
        /// <returns>always true</returns>
        public bool WaitUntilTriggered()
        {
            // No timeout: if the button is never pressed, this blocks forever.
            while (!IsTriggered())
            {
                Thread.Sleep((int)PollingDelayMs);
            }

            return true;
        }
    }
}
