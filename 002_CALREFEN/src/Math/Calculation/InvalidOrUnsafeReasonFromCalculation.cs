/*
 * Lists the reasons a calculated result is unsafe or invalid, grouped by number: 0 means no
 * reason, 1000 to 1007 are unsafe reasons and 2000 to 2901 are invalid ones, with further base
 * values at 3000 and 1000000. Every reason from 1000 to 2901 carries three strings: an EnumMember
 * value for data contracts, an XmlEnum name for XML serialization and a Description. Each of these
 * strings embeds the four-digit code and the member's name. The trailing aliases give other names
 * to existing reasons by sharing their numbers.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Reasons why a measured sample is not safe or invalid.
    /// </summary>
    [DataContract]
    public enum InvalidOrUnsafeReasonFromCalculation
    {
        // BaseValues 0 - 999 are reserved and should NOT be used for actual meanings in the following lines below.
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_0000_Unknown")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_0000_Unknown")]
        Unknown = 0,

        // BaseValue for all Unsafe Reasons
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_1000_Unsafe_Color_ReducedWavelength")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_1000_Unsafe_Color_ReducedWavelength")]
        [Description("InvalidOrUnsafeReasonFromCalculation_1000_Unsafe_Color_ReducedWavelength")]
        Unsafe_Color_ReducedWavelength = 1000,

        /// <summary>
        /// Codes 1001 to 1005 are the ISO 9050 and EN 410 results computed over a reduced
        /// wavelength range. Serialized data holds the EnumMember and XmlEnum strings, so changing
        /// either string stops older data from reading back as this member.
        /// </summary>
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_1001_Unsafe_ISO9050EN410_Light_ReducedWavelength")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_1001_Unsafe_ISO9050EN410_Light_ReducedWavelength")]
        [Description("InvalidOrUnsafeReasonFromCalculation_1001_Unsafe_ISO9050EN410_Light_ReducedWavelength")]
        Unsafe_ISO9050EN410_Light_ReducedWavelength = 1001,

        /// <summary>
        /// 1002 and 1003 name the same solar direct result under ISO 9050 and under EN 410; only
        /// the suffix tells them apart.
        /// </summary>
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_1002_Unsafe_ISO9050EN410_SolarDirectISO9050_ReducedWavelength")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_1002_Unsafe_ISO9050EN410_SolarDirectISO9050_ReducedWavelength")]
        [Description("InvalidOrUnsafeReasonFromCalculation_1002_Unsafe_ISO9050EN410_SolarDirectISO9050_ReducedWavelength")]
        Unsafe_ISO9050EN410_SolarDirectISO9050_ReducedWavelength = 1002,

        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_1003_Unsafe_ISO9050EN410_SolarDirectEn410_ReducedWavelength")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_1003_Unsafe_ISO9050EN410_SolarDirectEn410_ReducedWavelength")]
        [Description("InvalidOrUnsafeReasonFromCalculation_1003_Unsafe_ISO9050EN410_SolarDirectEn410_ReducedWavelength")]
        Unsafe_ISO9050EN410_SolarDirectEn410_ReducedWavelength = 1003,

        /// <summary>
        /// 1004 and 1005 are the matching pair for UV transmittance, with ISO 9050 first as in the
        /// solar direct pair.
        /// </summary>
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_1004_Unsafe_ISO9050EN410_UVTransmittanceISO9050_ReducedWavelength")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_1004_Unsafe_ISO9050EN410_UVTransmittanceISO9050_ReducedWavelength")]
        [Description("InvalidOrUnsafeReasonFromCalculation_1004_Unsafe_ISO9050EN410_UVTransmittanceISO9050_ReducedWavelength")]
        Unsafe_ISO9050EN410_UVTransmittanceISO9050_ReducedWavelength = 1004,

        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_1005_Unsafe_ISO9050EN410_UVTransmittanceEN410_ReducedWavelength")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_1005_Unsafe_ISO9050EN410_UVTransmittanceEN410_ReducedWavelength")]
        [Description("InvalidOrUnsafeReasonFromCalculation_1005_Unsafe_ISO9050EN410_UVTransmittanceEN410_ReducedWavelength")]
        Unsafe_ISO9050EN410_UVTransmittanceEN410_ReducedWavelength = 1005,

        /// <summary>
        /// 1006 lies in the unsafe block, so a failed fit counts as an unsafe reason rather than an
        /// invalid one; the invalid min/max reason is 2000, below.
        /// </summary>
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_1006_Unsafe_MinMax_FitFailed")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_1006_Unsafe_MinMax_FitFailed")]
        [Description("InvalidOrUnsafeReasonFromCalculation_1006_Unsafe_MinMax_FitFailed")]
        Unsafe_MinMax_FitFailed = 1006,

        /// <summary>
        /// The contract and XML strings say ReducedSearchRange while the member is named
        /// ReducedMinimumSearchRange; stored data matches on the string, so renaming the member
        /// leaves the serialized name as it is.
        /// </summary>
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_1007_Unsafe_MinMax_ReducedSearchRange")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_1007_Unsafe_MinMax_ReducedSearchRange")]
        [Description("InvalidOrUnsafeReasonFromCalculation_1007_Unsafe_MinMax_ReducedSearchRange")]
        Unsafe_MinMax_ReducedMinimumSearchRange = 1007,

        // BaseValue for all Invalid Reasons
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_2000_Invalid_MinMax_SearchRangeOutsideMeasurementRange")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_2000_Invalid_MinMax_SearchRangeOutsideMeasurementRange")]
        [Description("InvalidOrUnsafeReasonFromCalculation_2000_Invalid_MinMax_SearchRangeOutsideMeasurementRange")]
        Invalid_MinMax_SearchRangeOutsideMeasurementRange = 2000,

        /// <summary>
        /// 2001 to 2003 are the film layer thickness reasons; 2001 is also reached through the
        /// FftPeakNotFound and FftPeakSignalNoiseRatioIsNaN aliases below.
        /// </summary>
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_2001_Invalid_FilmLayerThickness_NoPeakFound")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_2001_Invalid_FilmLayerThickness_NoPeakFound")]
        [Description("InvalidOrUnsafeReasonFromCalculation_2001_Invalid_FilmLayerThickness_NoPeakFound")]
        Invalid_FilmLayerThickness_NoPeakFound = 2001,

        /// <summary>
        /// 2002 is also reached as FftPeakSignalNoiseRatioBelowThreshold, the name for a peak whose
        /// signal-to-noise ratio is too low.
        /// </summary>
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_2002_Invalid_FilmLayerThickness_NoPeakAboveSnrRange")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_2002_Invalid_FilmLayerThickness_NoPeakAboveSnrRange")]
        [Description("InvalidOrUnsafeReasonFromCalculation_2002_Invalid_FilmLayerThickness_NoPeakAboveSnrRange")]
        Invalid_FilmLayerThickness_NoPeakAboveSnrRange = 2002,

        /// <summary>
        /// 2003 is the last film layer reason; codes 2004 to 2899 are unused before the evaluation
        /// range reasons at 2900.
        /// </summary>
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_2003_Invalid_FilmLayerThickness_NoThicknessForPreviousLayer")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_2003_Invalid_FilmLayerThickness_NoThicknessForPreviousLayer")]
        [Description("InvalidOrUnsafeReasonFromCalculation_2003_Invalid_FilmLayerThickness_NoThicknessForPreviousLayer")]
        Invalid_FilmLayerThickness_NoThicknessForPreviousLayer = 2003,

        /// <summary>
        /// 2900 and 2901 are shared with the aliases ValueExceedsEvaluationMaxLimit and
        /// ValueUnderrunsEvaluationMinLimit, which give the same numbers different names.
        /// </summary>
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_2900_Invalid_Above_EvaluationRange")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_2900_Invalid_Above_EvaluationRange")]
        [Description("InvalidOrUnsafeReasonFromCalculation_2900_Invalid_Above_EvaluationRange")]
        Invalid_Above_EvaluationRange = 2900,

        /// <summary>
        /// 2901 is the highest invalid reason and stays below FirstNetworkError at 3000.
        /// </summary>
        [EnumMember(Value = "InvalidOrUnsafeReasonFromCalculation_2901_Invalid_Below_EvaluationRange")]
        [XmlEnum(Name = "InvalidOrUnsafeReasonFromCalculation_2901_Invalid_Below_EvaluationRange")]
        [Description("InvalidOrUnsafeReasonFromCalculation_2901_Invalid_Below_EvaluationRange")]
        Invalid_Below_EvaluationRange = 2901,

        // BaseValue for all ScoutData Reasons
        ResistanceStatusFlags_Base = 1000000,

        // BaseValue for all network error reasons
        FirstNetworkError = 3000,

        // No reason given.
        None = Unknown,

        // Names the film thickness calculation uses for its reasons above; without a peak value
        // the signal-to-noise ratio is NaN.
        [Description("InvalidOrUnsafeReasonFromCalculation_2001_Invalid_FilmLayerThickness_NoPeakFound")]
        FftPeakNotFound = Invalid_FilmLayerThickness_NoPeakFound,
        /// <summary>
        /// This alias and FftPeakNotFound both equal 2001, so they cannot both appear as case
        /// labels in one switch, and a stored value cannot show which name was used.
        /// </summary>
        [Description("InvalidOrUnsafeReasonFromCalculation_2001_Invalid_FilmLayerThickness_NoPeakFound")]
        FftPeakSignalNoiseRatioIsNaN = Invalid_FilmLayerThickness_NoPeakFound,
        /// <summary>
        /// This alias equals 2002 and repeats its Description, so a Description lookup returns the
        /// same text for either name.
        /// </summary>
        [Description("InvalidOrUnsafeReasonFromCalculation_2002_Invalid_FilmLayerThickness_NoPeakAboveSnrRange")]
        FftPeakSignalNoiseRatioBelowThreshold = Invalid_FilmLayerThickness_NoPeakAboveSnrRange,

        // Names the evaluation service uses for the evaluation range reasons.
        [Description("InvalidOrUnsafeReasonFromCalculation_2900_Invalid_Above_EvaluationRange")]
        ValueExceedsEvaluationMaxLimit = Invalid_Above_EvaluationRange,
        /// <summary>
        /// With several names on 2901, Enum.ToString and Enum.GetName may return any of them, so
        /// code that compares names instead of values can get Invalid_Below_EvaluationRange.
        /// </summary>
        [Description("InvalidOrUnsafeReasonFromCalculation_2901_Invalid_Below_EvaluationRange")]
        ValueUnderrunsEvaluationMinLimit = Invalid_Below_EvaluationRange,
    }
}
