/*
 * Joins the internal and external verification settings with further checks on integration time,
 * dark, signal, net signal and black levels, lamp switch time and distance range. Each check has
 * its own Verify switch and its own limits.
 */
namespace CALREFEN.Driver.Core
{
    public interface IReferenceMeasurementVerificationSettings : IInternalReferenceVerificationSettings,
        IExternalReferenceVerificationSettings
    {
        bool VerifyIntegrationTime { get; set; }

        double CriticalIntegrationTime { get; set; }

        bool VerifyDarkLevel { get; set; }

        double CriticalDarkLevelPercent { get; set; }

        bool VerifySignalLevel { get; set; }

        /// <summary>
        /// The signal level has two bands, a warning band and an error band, each with a minimum
        /// and a maximum in percent.
        /// </summary>
        double WarningMinSignalLevelPercent { get; set; }

        double WarningMaxSignalLevelPercent { get; set; }

        double ErrorMinSignalLevelPercent { get; set; }

        double ErrorMaxSignalLevelPercent { get; set; }

        bool VerifyNettoSignalLevel { get; set; }

        double CriticalNettoSignalAtMaxLevelPercent { get; set; }

        double CriticalNettoSignalInInterpolRangeLevelPercent { get; set; }

        bool VerifyBlackLevel { get; set; }

        double CriticalBlackLevelPercent { get; set; }

        bool VerifyExtendedLampSwitchTime { get; set; }

        bool SwitchExternalMinAndMaxRefForTransmission { get; set; }

        bool VerifyDistanceRange { get; set; }

        /// <summary>
        /// The distance limits are integers in millimetres, unlike the double and percentage limits
        /// above.
        /// </summary>
        int AllowedMinDistanceMm { get; set; }

        int AllowedMaxDistanceMm { get; set; }
    }
}
