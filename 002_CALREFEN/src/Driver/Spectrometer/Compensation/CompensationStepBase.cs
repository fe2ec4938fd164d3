/*
 * Base for compensation steps: a step starts enabled, keeps the cascade it was assigned to, and
 * routes Assign, Push and Process to overridable hooks. Push reaches OnPush even when the step is
 * disabled, while Process skips OnProcess in that case.
 */
namespace CALREFEN.Driver.Spectrometer.Compensation
{
    public abstract class CompensationStepBase : ICompensationStep
    {
        #region Construction
        protected CompensationStepBase()
        {
            IsEnabled = true;
        }
        #endregion

        #region Public Methods
        public bool IsEnabled { get; set; }
        protected ICompensationCascade Cascade { get; private set; }

        public void Assign(ICompensationCascade cascade)
        {
            // Cascade is set before OnAssign runs, so overrides can already use it.
            Cascade = cascade;
            OnAssign();
        }

        protected virtual void OnAssign()
        {
        }

        public void Push(ICompensationCascadeInput input, ICompensationCascadeSpectrum spectrum,
            MeasurementType? measurementType, SignalType signalType)
        {
            OnPush(input, spectrum, measurementType, signalType);
        }

        protected virtual void OnPush(ICompensationCascadeInput input, ICompensationCascadeSpectrum spectrum,
            MeasurementType? measurementType, SignalType signalType)
        {
        }

        public void Process(ICompensationCascadeHistory history)
        {
            // A disabled step adds nothing to the history.
            if (!IsEnabled) return;
            OnProcess(history);
        }

        protected abstract void OnProcess(ICompensationCascadeHistory history);
        #endregion
    }
}
