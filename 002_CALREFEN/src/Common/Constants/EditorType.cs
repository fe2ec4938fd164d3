using CALREFEN.Babel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Common.Constants
{
    /// <summary>
    /// Types of different editors
    /// </summary>
    public enum EditorType
    {
        /// <summary>
        /// EditorType_Default
        /// </summary>
        Unspecified = 0,
        /// <summary>
        /// Editor for commended List of Spectral Files
        /// </summary>
        SpectralFile = 1, 
        /// <summary>
        /// Editor for IP address
        /// </summary>
        IPAddress,
        /// <summary>
        /// EditorType_OperationBehaviour
        /// </summary>
        OperationBehaviourMapping,
        /// <summary>
        /// Editor for a path or value of a Data File
        /// </summary>
        DataFile,
        /// <summary>
        /// Editor for Bit Configuration
        /// </summary>
        BitConfiguration,
        /// <summary>
        /// Editor for Flagged Enum Values with each item displayed as a Check box
        /// </summary>
        FlaggedEnumAsStdEnum,
        /// <summary>
        /// Editor for Ethernet Device IPAddress
        /// </summary>
        EthernetDeviceIPAddress,
        /// <summary>
        /// Editor for Number Values with The Indicated Increament/Decrement Value
        /// </summary>
        AdjustedNumber,
        /// <summary>
        /// Editor For A String Value With Selection List Of Values Available
        /// </summary>
        FilteredAvailableValueList,
        /// <summary>
        /// Editor for Folder Selector
        /// </summary>
        FolderSelector,
        /// <summary>
        /// Editor for Enum/Single Selection Values with Radio Buttons
        /// </summary>
        EnumAsRadioButtons,
        /// <summary>
        /// Editor for Font Sizes
        /// </summary>
        FontSizes,
        /// <summary>
        /// Editor for Source Code File Extensions
        /// </summary>
        SourceCode,
        /// <summary>
        /// Editor for File Selector
        /// </summary>
        FileSelector,
        /// <summary>
        /// Editor for XAML File
        /// </summary>
        Xaml
    }

    /// <summary>
    /// Measuring beam state
    /// </summary>
    public enum MeasuringBeamState
    {
        /// <summary>
        ///  Unchanged/undefined
        /// </summary>
        [LocalizedDescription("Undefined")]
        Unchanged = 0,
        /// <summary>
        /// Open
        /// </summary>
        [LocalizedDescription("Opened")]
        Open,
        /// <summary>
        /// Close
        /// </summary>
        [LocalizedDescription("Closed")]
        Closed
    }

    /// <summary>
    /// Module compensation flags
    /// </summary>
    [Flags]
    public enum ModuleCompensationFlags : uint
    {
        /// <summary>
        /// None
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
        None = 0,
        /// <summary>
        /// reverse dispersion correctin
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RevisionPixelCompensated")]
        RevisionPixelCompensated = 1 << 1,
        /// <summary>
        /// Thermal drift correction (3S).
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.3SCompensated")]
        Correction3S = 1 << 3,
        /// <summary>
        /// reduce off-band stray light by scaling the spectrum with dark correction buffer
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
        NettoSignal = 1 << 5,        
        /// <summary>
        /// Photometric correction 
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
        Nonlinearity = 1 << 7,
        /// <summary>
        /// indirect stray light correction 
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DiffuseStraylight")]
        StraylightDiffuse = 1 << 9,
        /// <summary>
        /// direct stray light correction 
        /// </summary>        
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
        Matrix = 1 << 10,
        /// <summary>
        /// Correction for external influences
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.ExternalInfluence")]
        ExternalInfluence = 1 << 11,
        /// <summary>
        /// Drift correction relative to the detector temperature changes 
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
        InternalDetectorTemperature = 1 << 13,
        /// <summary>
        /// Sensitivity correction 
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.SpectralSensitivity")]
        SpectralSensitivity = 1 << 14,
        /// <summary>
        /// Netto signal per time unit
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalRate")]
        NettoSignalRate = 1 << 15,
        /// <summary>
        /// Correction of sensitivity differences between modules
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Interlink")]
        Interlink = 1 << 20,
        /// <summary>
        /// Reduce relative energy driver - aggregation of several normalizations
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RelativePower")]
        RelativePower = 1 << 22,
        /// <summary>
        /// Correction to development phase of the device because of mux LEDs etc. 
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Normalized")]
        Normalized = 1 << 24,
        /// <summary>
        /// Correction to development phase of the device because of mux LEDs
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Black")]
        Black = 1 << 26,
        /// <summary>
        /// Correction to development phase of the device because of mux LEDs 
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.White")]
        White = 1 << 27,
        /// <summary>
        /// Correction of geometric measuring effects 
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Rfb")]
        RfbCorrected = 1 << 28,
        /// <summary>
        /// Distance measure
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Distance")]
        Distance = 1 << 29,
        /// <summary>
        /// For transmissive measurements
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.AdditionalCorrection")]
        AdditionalCorrection = 1 << 30,
        /// <summary>
        /// AllAvailable
        /// </summary>        
        [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.AllAvailable")]
        AllAvailable = RevisionPixelCompensated |
            Correction3S |
            NettoSignal |
            Nonlinearity |
            StraylightDiffuse |
            Matrix |
            ExternalInfluence |
            InternalDetectorTemperature |
            SpectralSensitivity |
            NettoSignalRate |
            Interlink |
            RelativePower |
            Normalized |
            Black |
            White |
            RfbCorrected |
            Distance |
            AdditionalCorrection
    }

    /// <summary>
    /// Return flags of a module
    /// </summary>
    public enum ModuleResultFlags : uint
    {
        /// <summary>
        /// ModuleResultMode_Default
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleResultMode_Default")]
        Default = 0, 
        /// <summary>
        /// ModuleResultMode_AllAvailable
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleResultMode_AllAvailable")]
        AllAvailable = 1,
        /// <summary>
        /// ModuleResultMode_DefaultInclLastModuleCompensation
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleResultMode_DefaultInclLastModuleCompensation")]
        DefaultPlusLastOfModule = 2,
        /// <summary>
        /// ModuleResultMode_DefaultInclRelativePower
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.ModuleResultMode_DefaultInclRelativePower")]
        DefaultPlusRelativePower = 4,
    }

    /// <summary>
    /// NormalizationType
    /// </summary>
    [ComVisible(true)]
    [DataContract]
    public enum NormalizationType
    {
        /// <summary>
        /// Transmission
        /// </summary>
        [EnumMember]
        Transmission = 0,
        /// <summary>
        /// Absorbance
        /// </summary>
        [EnumMember]
        Absorbance = 1,
        /// <summary>
        /// Emission
        /// </summary>
        [EnumMember]
        Emission = 2,
        /// <summary>
        /// Reflection
        /// </summary>
        [EnumMember]
        Reflection = 3,
        /// <summary>
        /// Raw
        /// </summary>
        [EnumMember]
        Raw = 4,
        /// <summary>
        /// LogOneDivR
        /// </summary>
        [EnumMember]
        LogOneDivR = 5,
        /// <summary>
        /// Unknown
        /// </summary>
        [EnumMember]
        Unknown = 6
    }

    /// <summary>
    /// parameter access type filter
    /// </summary>
    [Serializable]
    [Flags]
    public enum ParameterAccessTypeFilter : uint
    {
        ///<summary>
        ///readonly parameters only
        ///</summary>
        ReadOnly = 1,
        ///<summary>
        ///writable parameters only
        ///</summary>
        Writable = 2,
        ///<summary>
        /// all parameters
        ///</summary>
        All = ReadOnly | Writable,
    }

    /// <summary>
    /// OperationBehavior for device performing resistance measurements
    /// </summary>
    public enum ResistanceOperationBehavior
    {
        /// <summary>
        /// Sample measurement behaviour
        /// </summary>
        [LocalizedDescription("Sample")]
        SampleMeasurementBehaviour = 0,
        /// <summary>
        /// Minimum reference measurement behaviour
        /// </summary>
        [LocalizedDescription("External minimum reference")]
        MinimumReferenceMeasurementBehaviour = 1        
    }

    /// <summary>
    /// Device measurement result unit
    /// </summary>
    public enum ResistanceResultUnit
    {
        /// <summary>
        /// Ω
        /// </summary>
        [LocalizedDescription("Ω")]
        Ohm = 0,
        /// <summary>
        /// mΩ
        /// </summary>
        [LocalizedDescription("mΩ")]
        MilliOhm = 1,
        /// <summary>
        /// S
        /// </summary>
        [LocalizedDescription("S")]
        Siemens = 2,       
        /// <summary>
        /// mS
        /// </summary>
        [LocalizedDescription("mS")]
        MilliSiemens = 3
    }

    /// <summary>
    /// the available type of a channel regarding its usage
    /// </summary>
    public enum SpectralMeasurementChannelType
    {
        /// <summary>
        /// transmission
        /// </summary>
        [LocalizedDescription("Transmission")]
        Transmission = 0,
        /// <summary>
        /// reflection
        /// </summary>
        [LocalizedDescription("Reflection")]
        Reflection = 1,
        /// <summary>
        /// bypass for light source temperature compensation
        /// </summary>
        [LocalizedDescription("Bypass")]
        Bypass = 2,
        /// <summary>
        /// unknown
        /// </summary>
        [LocalizedDescription("Unspecified")]
        Unspecified = 3
    }

    /// <summary>
    /// operation behaviour for spectral device
    /// </summary>
    public enum SpectralOperationBehavior
    {
        /// <summary>
        /// Sample
        /// </summary>
        [LocalizedDescription("Sample")]
        [XmlEnum("SampleMeasurementBehaviour")]
        SampleMeasurementBehaviour = 0,
        /// <summary>
        /// Dark 
        /// </summary>
        [LocalizedDescription("Dark or internal minimum reference")]
        [XmlEnum("DarkMeasurementBehaviour")]
        DarkMeasurementBehaviour = 1,
        /// <summary>
        /// Minimum reference 
        /// </summary>
        [LocalizedDescription("External minimum reference")]
        [XmlEnum("MinimumReferenceMeasurementBehaviour")]
        MinimumReferenceMeasurementBehaviour = 2,
        /// <summary>
        /// Maximum reference
        /// </summary>
        [LocalizedDescription("External maximum reference")]
        [XmlEnum("MaximumReferenceMeasurementBehaviour")]
        MaximumReferenceMeasurementBehaviour = 3,
        /// <summary>
        /// Maximum reference for internal barrier
        /// </summary>
        [LocalizedDescription("Internal maximum reference")]
        [XmlEnum("MaximumReferenceMeasurementBehaviourIntern")]
        MaximumReferenceMeasurementBehaviourIntern = 4
    }

    /// <summary>
    /// Overall spectral range
    /// </summary>
    [ComVisible(true)]
    public enum SpectralRange
    {
        /// <summary>
        /// Unknown, e.g. after compensations applied
        /// </summary>
        [Description("Unknown")]
        UNKNOWN = 0,
        /// <summary>
        /// Ultraviolet
        /// </summary>
        [Description("UV")]
        UV,
        /// <summary>
        /// Visible
        /// </summary>
        [Description("VIS")]
        VIS,
        /// <summary>
        /// Near infrared
        /// </summary>
        [Description("NIR")]
        NIR,
        /// <summary>
        /// Ultraviolet - Visible
        /// </summary>
        [Description("UV-VIS")]
        UV_VIS = 10,
        /// <summary>
        /// Ultraviolet - NIR
        /// </summary>
        [Description("UV-NIR")]
        UV_NIR,
        /// <summary>
        /// Visible - Near infrared
        /// </summary>
        [Description("VIS-NIR")]
        VIS_NIR
    }

    /// <summary>
    /// Spectral check flags 
    /// A status flag classifies the spectrum
    /// </summary>
    [Flags]
    public enum SpectralStatusFlags : uint
    {
        /// <summary>
        /// None, reserved to denote status is unknown
        /// </summary>
        [Description("None")]
        None = 0, // must be kept 0 to serve as 'not yet set' marker

        /// <summary>
        /// Each flag is a single bit, so several flags can be combined in one value. The
        /// Description prefix, Invalid_ or Unsafe_, is the only thing that marks the severity of a
        /// flag.
        /// </summary>
        [Description("Invalid_signal overflow")]
        EnergyOverflow = 0x0001,

        /// <summary>
        /// "Invalid_" descriptions mark the spectrum as unusable, while "Unsafe_" descriptions only
        /// mark it as doubtful. Keep the prefix when rewording a description.
        /// </summary>
        [Description("Invalid_signal underflow")]
        InsufficientEnergy = 0x0002,

        /// <summary>
        /// EdgeDetected and GapDetected carry no format placeholders in their descriptions, unlike
        /// most of the flags after them.
        /// </summary>
        [Description("Edge detected")]
        EdgeDetected = 0x0004,

        [Description("Gap detected")]
        GapDetected = 0x0008,

        /// <summary>
        /// Lamp switching time too short for stabilization
        /// </summary>
        [Description("Unsafe_within stabilization time{0}")]
        Unsafe_ExtendedSwitchTime = 0x0010,    

        /// <summary>
        /// This description has two placeholders, {0} and {1}. Any text that formats it must supply
        /// both, or string.Format throws a FormatException.
        /// </summary>
        [Description("Unsafe_bypass too old{0}{1}")]
        Unsafe_BypassTooOld = 0x0020,

        /// <summary>
        /// Dark or minimum reference too high
        /// </summary>
        [Description("Unsafe_black level too high{0}")]
        Unsafe_BlackLevel = 0x0040,

        /// <summary>
        /// Net level too low
        /// </summary>
        [Description("Unsafe_net signal too low at maximum{0}")]
        Unsafe_NettoTooLowAtMaximum = 0x0080,

        /// <summary>
        /// It takes too long to achieve energy, so the lamp may start to heat
        /// </summary>
        [Description("Unsafe_integration time too high{0}")]
        Unsafe_IntegrationTimeTooHigh = 0x0100,

        /// <summary>
        /// Dark level too high, influences negatively on measurement
        /// </summary>
        [Description("Unsafe_dark signal too high{0}")]
        Unsafe_DarkTooHigh = 0x0200,

        /// <summary>
        /// Signal level before compensation within buffer area, so correction valid is not totally guaranteed
        /// </summary>
        [Description("Unsafe_raw signal in warning range{0}{1}")]
        Unsafe_SignalLevel = 0x0400,

        /// <summary>
        /// Signal level before compensation is over full range
        /// </summary>
        [Description("Invalid_raw signal in error range{0}{1}")]
        Invalid_SignalLevel = 0x0800,

        /// <summary>
        /// Stray light corrections made out of temperature range
        /// </summary>
        [Description("Unsafe_temperature changed{0}")]
        Unsafe_TemperatureDrift = 0x1000,

        /// <summary>
        /// Like the bypass flag, this description takes two placeholders. Changing how many it has
        /// changes what its formatting callers must pass.
        /// </summary>
        [Description("Unsafe_external reference too old{0}{1}")]
        Unsafe_ExternalReferenceTooOld = 0x2000,
        /// <summary>
        /// Dark/Internal-minimum-reference measurement executed too long ago
        /// </summary>
        [Description("Unsafe_dark measurement mistimed{0}{1}")]
        Unsafe_DarkMeasurementTooOld = 0x4000,

        /// <summary>
        /// Distance measure is out of device range
        /// </summary>
        [Description("Invalid_out of distance range{0}{1}")]
        Invalid_DistanceOutOfRange = 0x8000,
        
        /// <summary>
        /// Marks simulated spectra, so business logic can evaluate
        /// </summary>
        [Description("IsSimulated")]
        IsSimulated = 0x10000,

        /// <summary>
        /// Net level too low in region for interpolation
        /// </summary>
        [Description("Unsafe_net signal too low in interpolation range{0}")]
        Unsafe_NettoTooLowInInterpolationRange = 0x20000,
        /// <summary>
        /// This description has no placeholder, so the formatting arguments other flags need are
        /// not required here.
        /// </summary>
        [Description("Unsafe_missing white certificate for Rfb")]
        Unsafe_MissingWhiteCertificateForRfb = 0x40000,
        /// <summary>
        /// 0x80000 is bit 19, the highest bit in use. The uint base type leaves room for new flags
        /// up to bit 31, and each new flag must take a bit not already used.
        /// </summary>
        [Description("Unsafe_missing white certificate")]
        Unsafe_MissingWhiteCertificate = 0x80000,
    }

    /// <summary>
    /// These are internal test-category names. Each one is built from a shared prefix so that
    /// categories can be grouped by prefix.
    /// </summary>
    internal static class TestCategory
    {
        /// <summary>
        /// The category strings are joined together at compile time. Changing a prefix renames
        /// every category built from it.
        /// </summary>
        internal const string ContinuousPrefix = "Continuous_";
        internal const string ContinuousGeneral = ContinuousPrefix + "General";
        internal const string ContinuousRalsaRo3000 = ContinuousPrefix + "RalsaRo3000";
        /// <summary>
        /// The Device_ categories name specific hardware, while the Continuous_ categories above
        /// name long-running groups. Keep new names under one of these two prefixes.
        /// </summary>
        internal const string DevicePrefix = "Device_";
        internal const string DeviceCoronaExtreme = DevicePrefix + "CoronaExtreme";
        internal const string DeviceRalsaRo3000 = DevicePrefix + "RalsaRo3000";
        internal const string DeviceMcs7xx = DevicePrefix + "Mcs7xx";
        internal const string DeviceMcs7xxWithLamp = DevicePrefix + "Mcs7xxWithLamp";
    }
    
    /// <summary>
    /// ToleranceLevel for Device API and Check
    /// When applied to Device API, The Value is current value is within the tolerance (0 = OK if within/ -1 if not within tolerance)
    /// when applied to check tool, defines the level of check result
    /// </summary>
    [DataContract]
    public enum ToleranceLevel
    {
        /// <summary>
        /// ToleranceLevel not available
        /// </summary>
        [EnumMember]
        [Description("Undetermined")]
        Undetermined = -2,
        /// <summary>
        /// Current value is out of tolerance
        /// </summary>
        [EnumMember]
        [Description("Invalid")]

        Invalid = -1,
        /// <summary>
        /// Current value within strictly determined tolerance
        /// </summary>
        [EnumMember]
        [Description("OK")]
        OK,
        /// <summary>
        /// Current value within loosely determined tolerance. 
        /// Not fully consistent with current state. 
        /// Countermeasure should be initiated depending on current outputs. 
        /// e.g. OQ may be executed
        /// </summary>
        [EnumMember]
        [Description("Warning")]
        Warning,
        /// <summary>
        /// Error
        /// </summary>
        [EnumMember]
        [Description("Error")]
        Error,
    }
}
