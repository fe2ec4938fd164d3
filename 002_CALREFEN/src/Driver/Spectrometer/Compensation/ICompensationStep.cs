namespace CALREFEN.Driver.Spectrometer.Compensation
{
    /// <summary>
    /// A step runs in two phases. First every step receives the raw data through Push. Then Process
    /// runs with the history of earlier results. A disabled step is skipped but still leaves a
    /// disabled result in the history.
    /// </summary>
    public interface ICompensationStep
    {
        /// <summary>
        /// Returns or sets if compensation step is enabled. If hidden/disabled compensation step is executed a cascade will not execute this step.
        /// Each disabled compensation step will be added to history as disabled compensation step result of GetType() == typeof(ConcreteCompensationStep)
        /// </summary>
        bool IsEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Must assign the compensation cascade to this step. Example:
        /// 
        /// public void Assign(ICompensationCascade cascade)
        /// {
        ///   mCascade = cascade;
        /// }
        /// </summary>
        void Assign(ICompensationCascade cascade);

        /// <summary>
        /// Push pure data with additional information to step.
        /// Push works in synchronous context. Either you process data in a different thread or handle IsEnabled correctly.
        /// </summary>
        void Push(ICompensationCascadeInput input, ICompensationCascadeSpectrum spectrum, MeasurementType? measurementType, SignalType signalType);

        /// <summary>
        /// Process is executed after the whole compensation cascade pushed pure data to compensation steps.
        /// Because each compensation step inquires previous compensation step results are faster accessible via history.
        /// </summary>
        void Process(ICompensationCascadeHistory history);
    }
}
