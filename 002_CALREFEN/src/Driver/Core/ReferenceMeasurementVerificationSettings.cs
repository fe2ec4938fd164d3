/*
 * Holds the thresholds and on/off switches used to check reference measurements. These are exposed
 * through three interfaces: the general verification checks, the internal reference refresh
 * timing, and the external reference timing plus the distance range. The class performs no checks
 * itself. ReferenceMeasurementSettings derives from it and fills these values in its CreateFrom.
 */
using CALREFEN.Driver.Core;
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Core
{
    /// <summary>
    /// One set of properties satisfies all three interfaces, so a cast to any of them reads the
    /// same values.
    /// </summary>
    [Serializable]
    [DataContract(Name = nameof(ReferenceMeasurementVerificationSettings))]
    public class ReferenceMeasurementVerificationSettings : IReferenceMeasurementVerificationSettings, IInternalReferenceVerificationSettings, IExternalReferenceVerificationSettings
    {
        #region IReferenceMeasurementVerificationSettings

        [DataMember(Name = nameof(VerifyIntegrationTime))]
        public bool VerifyIntegrationTime { get; set; }
        [DataMember(Name = nameof(CriticalIntegrationTime))]
        public double CriticalIntegrationTime { get; set; }
        [DataMember(Name = nameof(VerifyDarkLevel))]
        public bool VerifyDarkLevel { get; set; }
        [DataMember(Name = nameof(CriticalDarkLevelPercent))]
        public double CriticalDarkLevelPercent { get; set; }
        [DataMember(Name = nameof(VerifySignalLevel))]
        public bool VerifySignalLevel { get; set; }
        /// <summary>
        /// Warning and error bounds are independent fields; nothing here keeps the warning range
        /// inside the error range or the minimum below the maximum.
        /// </summary>
        [DataMember(Name = nameof(WarningMinSignalLevelPercent))]
        public double WarningMinSignalLevelPercent { get; set; }
        [DataMember(Name = nameof(WarningMaxSignalLevelPercent))]
        public double WarningMaxSignalLevelPercent { get; set; }
        [DataMember(Name = nameof(ErrorMinSignalLevelPercent))]
        public double ErrorMinSignalLevelPercent { get; set; }
        [DataMember(Name = nameof(ErrorMaxSignalLevelPercent))]
        public double ErrorMaxSignalLevelPercent { get; set; }

        [DataMember(Name = nameof(VerifyNettoSignalLevel))]
        public bool VerifyNettoSignalLevel { get; set; }
        [DataMember(Name = nameof(CriticalNettoSignalAtMaxLevelPercent))]
        public double CriticalNettoSignalAtMaxLevelPercent { get; set; }
        [DataMember(Name = nameof(CriticalNettoSignalInInterpolRangeLevelPercent))]
        public double CriticalNettoSignalInInterpolRangeLevelPercent { get; set; }

        [DataMember(Name = nameof(VerifyBlackLevel))]
        public bool VerifyBlackLevel { get; set; }
        [DataMember(Name = nameof(CriticalBlackLevelPercent))]
        public double CriticalBlackLevelPercent { get; set; }


        /// <summary>
        /// CreateFrom forces this false whenever the unit has any bypass channels.
        /// </summary>
        [DataMember(Name = nameof(VerifyExtendedLampSwitchTime))]
        public bool VerifyExtendedLampSwitchTime { get; set; }
        [DataMember(Name = nameof(VerifyDeltaTemperature))]
        public bool VerifyDeltaTemperature { get; set; }
        [DataMember(Name = nameof(DeltaTemperatureInGrad))]
        public double DeltaTemperatureInGrad { get; set; }

        #endregion

        #region IInternalReferenceVerificationSettings

        /// <summary>
        /// Whole seconds; ReferenceMeasurementSettings.CreateFrom fills it from the unit's override
        /// when that is set.
        /// </summary>
        [DataMember(Name = nameof(MaxRefreshTimeInSecondsForInternalReference))]
        public int MaxRefreshTimeInSecondsForInternalReference { get; set; }
        /// <summary>
        /// Stored under a key that differs from the property name, so renaming the property leaves
        /// serialized data readable, while changing the string would no longer match data written
        /// with it.
        /// </summary>
        [DataMember(Name = "KarenzTimeInSecondsForInternalReference")]
        public int DefermentPeriodForInternalReference { get; set; }

        #endregion

        #region IExternalReferenceVerificationSettings

        [DataMember(Name = nameof(MaxRefreshTimeInSecondsForExternalReference))]
        public int MaxRefreshTimeInSecondsForExternalReference { get; set; }
        /// <summary>
        /// Same fixed-key arrangement as the internal deferment period.
        /// </summary>
        [DataMember(Name = "KarenzTimeInSecondsForExternalReference")]
        public int DefermentPeriodForExternalReference { get; set; }
        [DataMember(Name = nameof(SwitchExternalMinAndMaxRefForTransmission))]
        public bool SwitchExternalMinAndMaxRefForTransmission { get; set; }

        [DataMember(Name = nameof(VerifyDistanceRange))]
        public bool VerifyDistanceRange { get; set; }
        /// <summary>
        /// Setting these directly accepts any order; only CreateFrom sorts the two bounds.
        /// </summary>
        [DataMember(Name = nameof(AllowedMinDistanceMm))]
        public int AllowedMinDistanceMm { get; set; }
        [DataMember(Name = nameof(AllowedMaxDistanceMm))]
        public int AllowedMaxDistanceMm { get; set; }

        #endregion
    }
}
