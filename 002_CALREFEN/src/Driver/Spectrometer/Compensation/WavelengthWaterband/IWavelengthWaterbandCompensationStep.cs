namespace CALREFEN.Driver.Spectrometer.Compensation.WavelengthWaterband
{
    /// <summary>
    /// SetEnabled is the wavelength-shift flag. It differs from the IsEnabled inherited from
    /// ICompensationStep, which decides whether the step runs at all. Shift sign: +0.5 moves the
    /// spectrum 0.5 nm to the right, -0.5 moves it to the left.
    /// </summary>
    public interface IWavelengthWaterbandCompensationStep : ICompensationStep
    {
        /// <summary>
        /// Set enable flag for wavelength shift. Due the CSCC (automatic wavelength shift) the actual measurement may or may not be shifted which is defined by this setting.
        /// </summary>
        void SetEnabled(bool value);

        /// <summary>
        /// Get enable flag for wavelength shift. Due the CSCC (automatic wavelength shift) the actual measurement may or may not be shifted which is defined by this setting.
        /// </summary>
        bool GetEnabled();

        /// <summary>
        /// Gets wavelength shift in NM used for measurement. This value may differ for each measurement type. Positive values means a shift to the right, negative values means a left shift.
        /// </summary>
        double GetShiftValue(MeasurementType measurementType);

        /// <summary>
        /// Sets wavelength shift in NM used for measurement. This value may differ for each measurement type. Positive values means a shift to the right, negative values means a left shift.
        /// </summary>
        void SetShiftValue(MeasurementType measurementType, double value);

        /// <summary>
        /// Gets detection quality. This value may differ for each measurement type.
        /// </summary>
        double GetDetectionQuality(MeasurementType measurementType);

        /// <summary>
        /// Gets detection threshold value.
        /// </summary>
        double GetDetectionThresholdValue();

        /// <summary>
        /// Sets detection threshold value.
        /// </summary>
        void SetDetectionThresholdValue(double value);
    }
}
