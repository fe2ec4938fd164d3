namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Defines a procedure that makes out and runs calibration execution.
    /// </summary>
    public interface ICalibrationProcedure
    {
        /// <summary>
        /// Gets a value indicating whether the system needs to run the calibration.
        /// </summary>
        bool NeedsCalibration { get; }

        /// <summary>
        /// Runs the calibration.
        /// </summary>
        bool Calibrate();
    }
}
