/*
 * Combines the inherited reference verification thresholds with options for automatic internal and
 * external reference measurements, and builds an instance from a spectral measurement unit.
 * CreateFrom copies only the inherited verification values from the unit. The external reference
 * options, the per-module integration times and averages, and the two flags at the end of the
 * class keep their defaults (false, 0 or null) until a caller sets them. Every property is a data
 * member, so the whole object can be written and read by a DataContract serializer.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;


namespace CALREFEN.Driver.Core
{
    /// <summary>
    /// Inherits every verification property, so one instance serves both the verification settings
    /// interfaces and the measurement settings interface.
    /// </summary>
    [Serializable]
    [DataContract(Name = nameof(ReferenceMeasurementSettings))]
    public class ReferenceMeasurementSettings : ReferenceMeasurementVerificationSettings, IReferenceMeasurementSettings
    {
        #region ISpectralExternalReferenceMeasurementSettings

        [DataMember(Name = nameof(DetermineIntegrationTimeOnExternalReference))]
        public bool DetermineIntegrationTimeOnExternalReference { get; set; }
        [DataMember(Name = nameof(IgnoresMinimumReferenceForNormalization))]
        public bool IgnoresMinimumReferenceForNormalization { get; set; }
        [DataMember(Name = nameof(DarkOnExternalReferenceBehavior))]
        public Driver.DarkOnExternalReferenceBehavior DarkOnExternalReferenceBehavior { get; set; }

        #endregion

        #region IBasicExternalReferenceMeasurementSettings

        /// <summary>
        /// Unlike its neighbours, this key is a fixed string, so renaming the property keeps the
        /// stored name unchanged.
        /// </summary>
        [DataMember(Name = "AutomaticExternalReferenceMeasurement")]
        public bool AutomaticExternalReferenceMeasurement { get; set; }
        [DataMember(Name = nameof(ReferenceMeasurementMeasuringTimeMs))]
        public double ReferenceMeasurementMeasuringTimeMs { get; set; }
        [DataMember(Name = nameof(ExternalReferenceMeasurementGroupingIndex))]
        public int ExternalReferenceMeasurementGroupingIndex { get; set; }
        /// <summary>
        /// Per-module array with no length check here; CreateFrom leaves both this array and the
        /// averages array null.
        /// </summary>
        [DataMember(Name = nameof(ReferenceMeasurementModuleIntegrationTimesMs))]
        public double[] ReferenceMeasurementModuleIntegrationTimesMs { get; set; }
        [DataMember(Name = nameof(ReferenceMeasurementAverages))]
        public uint[] ReferenceMeasurementAverages { get; set; }

        #endregion

        /// <summary>
        /// Not set by CreateFrom, so it stays false unless a caller sets it.
        /// </summary>
        [DataMember(Name = nameof(AutomaticInternalReferenceMeasurement))]
        public bool AutomaticInternalReferenceMeasurement { get; set; }
        [DataMember(Name = nameof(UseInterpolatedValues))]
        public bool UseInterpolatedValues { get; set; }


        /// <summary>
        /// Throws NullReferenceException when given null, because it reads members of the argument
        /// straight away; it returns a new instance on each call.
        /// </summary>
        public static ReferenceMeasurementSettings CreateFrom(SpectralMeasurementUnitBase spectralMeasurementUnitBase)
        {
            // Refresh times prefer the unit's override when that is non-null: override null with a
            // base of 600 gives 600, and override 30 gives 30. The extended lamp switch check is
            // kept only when the unit has no bypass channels, so two bypass channels force it
            // false whatever the unit's own flag says. The distance bounds pass through Min and
            // Max so they always come out ordered: unit values 500 (min) and 100 (max) become min
            // 100 and max 500.
            return new ReferenceMeasurementSettings()
            {
                VerifyIntegrationTime = spectralMeasurementUnitBase.VerifyIntegrationTime,
                CriticalIntegrationTime = spectralMeasurementUnitBase.CriticalIntegrationTime,
                VerifyDarkLevel = spectralMeasurementUnitBase.VerifyDarkLevel,
                CriticalDarkLevelPercent = spectralMeasurementUnitBase.CriticalDarkLevelPercent,
                VerifySignalLevel = spectralMeasurementUnitBase.VerifySignalLevel,
                WarningMinSignalLevelPercent = spectralMeasurementUnitBase.WarningMinSignalLevelPercent,
                WarningMaxSignalLevelPercent = spectralMeasurementUnitBase.WarningMaxSignalLevelPercent,
                ErrorMinSignalLevelPercent = spectralMeasurementUnitBase.ErrorMinSignalLevelPercent,
                ErrorMaxSignalLevelPercent = spectralMeasurementUnitBase.ErrorMaxSignalLevelPercent,
                VerifyNettoSignalLevel = spectralMeasurementUnitBase.VerifyNettoSignalLevel,
                CriticalNettoSignalAtMaxLevelPercent = spectralMeasurementUnitBase.CriticalNettoSignalAtMaxLevelPercent,
                CriticalNettoSignalInInterpolRangeLevelPercent = spectralMeasurementUnitBase.CriticalNettoSignalInInterpolRangeLevelPercent,
                VerifyBlackLevel = spectralMeasurementUnitBase.VerifyBlackLevel,
                CriticalBlackLevelPercent = spectralMeasurementUnitBase.CriticalBlackLevelPercent,
                MaxRefreshTimeInSecondsForInternalReference = spectralMeasurementUnitBase.MaxRefreshTimeInSecondsForInternalReferenceOverride ?? spectralMeasurementUnitBase.MaxRefreshTimeInSecondsForInternalReference,
                MaxRefreshTimeInSecondsForExternalReference = spectralMeasurementUnitBase.MaxRefreshTimeInSecondsForExternalReferenceOverride ?? spectralMeasurementUnitBase.MaxRefreshTimeInSecondsForExternalReference,

                DefermentPeriodForInternalReference = spectralMeasurementUnitBase.DefermentPeriodForInternalReference,
                DefermentPeriodForExternalReference = spectralMeasurementUnitBase.DefermentPeriodForExternalReference,
                VerifyDeltaTemperature = spectralMeasurementUnitBase.VerifyDeltaTemperature,
                DeltaTemperatureInGrad = spectralMeasurementUnitBase.DeltaTemperatureInGrad,
                VerifyExtendedLampSwitchTime = (spectralMeasurementUnitBase.BypassChannels.Count == 0) && (spectralMeasurementUnitBase.VerifyExtendedLampSwitchTime),
                SwitchExternalMinAndMaxRefForTransmission = spectralMeasurementUnitBase.SwitchExternalMinAndMaxRefForTransmission,

                VerifyDistanceRange = spectralMeasurementUnitBase.VerifyDistanceRange,
                AllowedMinDistanceMm = System.Math.Min(spectralMeasurementUnitBase.AllowedMinDistanceMm, spectralMeasurementUnitBase.AllowedMaxDistanceMm),
                AllowedMaxDistanceMm = System.Math.Max(spectralMeasurementUnitBase.AllowedMinDistanceMm, spectralMeasurementUnitBase.AllowedMaxDistanceMm),
            };
        }
    }
}
