namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Implemented by equipment that may need calibration. Callers check NeedsCalibration before
    /// starting Calibrate.
    /// </summary>
    public interface ICalibrationProcedure
    {
        /// <summary>
        /// Gets a value whether this equipment needs a calibration procedure.
        /// </summary>
        bool NeedsCalibration { get; }

        /// <summary>
        /// Starts the calibration procedure.
        /// </summary>
        /// <returns><see langword="true"/>, if the calibration was successfull,
        /// otherwise <see langword="false"/>.</returns>
        bool Calibrate();
    }
}
