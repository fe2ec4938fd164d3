namespace CALREFEN.Driver.Core
{
    /// <summary>
    /// Both methods only start a background task and return before the temperature has been read.
    /// </summary>
    public interface IInternalReferenceMeasurementRefreshTemperatures
    {
        /// <summary>
        /// Starts a background task to refresh current temperature. This function
        /// respects the <see cref="IInternalReferenceVerificationSettings.VerifyDeltaTemperature"/>
        /// flag
        /// </summary>
        void RefreshTemperatures();

        /// <summary>
        /// Starts a background task to refresh the temperature of the last
        /// available internal reference. This function ignores the
        /// <see cref="IInternalReferenceVerificationSettings.VerifyDeltaTemperature"/>
        /// flag, when triggered manually the module can only tell whether
        /// the module is still operational
        /// </summary>
        void RefreshTemperaturesOfLastInternalRef();
    }
}
