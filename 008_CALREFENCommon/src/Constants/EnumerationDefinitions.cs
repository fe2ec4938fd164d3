using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml.Serialization;
using CALREFEN.Babel;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common.Constants
{
  /// <summary>
  /// Default behaviour for spectral channels. The XmlEnum names are what gets serialized, so
  /// members can be renamed but XmlEnum strings cannot.
  /// </summary>
  public enum SpectralDefaultBehaviour
  {
    [LocalizedDescription("ParkPosition")]
    [XmlEnum("ParkPositionBehaviour")]
    ParkPositionBehaviour,

    [LocalizedDescription("Unknown")]
    [XmlEnum("UnknownBehaviour")]
    UnknownBehaviour,
    // Names callers use for the members above.
    [LocalizedDescription("ParkPosition")]
    Park = ParkPositionBehaviour,
    [LocalizedDescription("Unknown")]
    None = UnknownBehaviour,
    [LocalizedDescription("Unknown")]
    Undefined = UnknownBehaviour,
  }

  /// <summary>
  /// Member order sets the implicit numeric values (None = 0).
  /// </summary>
  public enum ExtendedChannelType
  {
    None,
    Result,
    Det1,
    Undefined,
    TextFormat
  }

  /// <summary>
  /// Implicit numbering: inserting a member anywhere but the end shifts every later value.
  /// </summary>
  public enum EditorType
  {
    Unspecified,
    SpectralFile,
    IPAddress,
    OperationBehaviourMapping,
    DataFile,
    BitConfiguration,
    FlaggedEnumAsStdEnum,
    EthernetDeviceIPAddress,
    AdjustedNumber,
    FilteredAvailableValueList,
    FolderSelector,
    EnumAsRadioButtons,
    FontSizes,
    SourceCode,
    FileSelector,
    Xaml,
    LicenseKeyFileWithIdGen,
    DefaultBehaviourMapping,
    // Names under which the property editor asks for the editors above.
    AsRadioButtons = EnumAsRadioButtons,
    ListBoxSingleSelection = FlaggedEnumAsStdEnum,
    SelectFile = FileSelector,
    LicenseKeyFileWithIdGeneratorButton = LicenseKeyFileWithIdGen,
    // Editors that have no view of their own: the property editor picks one by the property's type.
    AmsNetId, BehaviorWithDecoration, Binary, ButtonInRowUsingDefaultCommand, CbList, Combo, ComboBox,
    ComboBoxInteractive, ComboBoxWithCustomEntry, ComboList, Combobox, Composite, DigitalOut,
    DigitalOutConfiguration, DropDown, Dropdown, DynamicRowType, Enum, Enumeration,
    EthernetDeviceConfiguration, IntegerRange, IntegerRangeSelector, InvalidIndex, IpConfigurationEditor,
    ListBox, ListSelect, OpenMacroEditor, Options, Range, ReadOnlyDropDown, SelectSingleFromList, Selection,
    SharedDirectoryCALREFEN, SlotIndexEnum, SpinBox, Spinner, StartTriggerConfiguration, StatusChannel,
    String, TextBox, TextWideElli, UISelectComboBox, UInt32Combobox, WhitelistEnumeration, XmlEditor,
    // Other names callers use for the editors above.
    BitSelect = BitConfiguration, DigitalMask = BitConfiguration,
    DefaultBehaviorMapping = DefaultBehaviourMapping, DefaultBehaviourMap = DefaultBehaviourMapping,
    DirectoryPath = FolderSelector, Folder = FolderSelector, FolderBrowse = FolderSelector,
    Path = FolderSelector,
    EthernetDeviceIpAddress = EthernetDeviceIPAddress,
    File = FileSelector, FileName = FileSelector, FileNameEditor = FileSelector, FileOpen = FileSelector,
    FileOpenDialog = FileSelector, FilePath = FileSelector, FileSelection = FileSelector,
    FileNamedByteData = DataFile, LoadableByteData = DataFile,
    IP = IPAddress, IPAdress = IPAddress, IpAddress = IPAddress,
    None = Unspecified,
    OperationBehaviorMapping = OperationBehaviourMapping,
    SimpleSpectrumWithFile = SpectralFile, SpectralData = SpectralFile,
  }

  /// <summary>
  /// Declared without [Flags], but the values are distinct bits apart from Default = 0, so they can
  /// still be OR-combined by casting.
  /// </summary>
  public enum ModuleResultFlags : uint
  {
    //Default behaviour (only performed compensations)
    [LocalizedDescription("CALREFEN.Common.ModuleResultMode_Default")]
    Default = 0x00000000,

    //All performed possible additional compensations (like extended result: Additional Correction; relative power; etc.)
    [LocalizedDescription("CALREFEN.Common.ModuleResultMode_AllAvailable")]
    AllAvailable = 0x00000001,

    //Default behaviour incl. last module compensation
    [LocalizedDescription("CALREFEN.Common.ModuleResultMode_DefaultInclLastModuleCompensation")]
    DefaultPlusLastOfModule = 0x00000002,

    //Default behaviour incl. relative power compensation 
    [LocalizedDescription("CALREFEN.Common.ModuleResultMode_DefaultInclRelativePower")]
    DefaultPlusRelativePower = 0x00000004,

    // Result modes the measurement units ask for; each takes a bit of its own.
    Raw = 0x00000008,
    // The three output forms of the compensation are the modes above: only the raw data, every
    // available step, or the result of the performed compensations.
    Plain = Raw,
    CompensationSteps = AllAvailable,
    CompensationStepResults = Default,
    IntermediateResults = 0x00000080,
    AllInOneChannel = 0x00000100,
    // The default result: the highest performed step stands for the chain.
    SingleChannels = Default,
    SameChannelsForRefMeas = 0x00000400,
    SameChannelsForERVerification = 0x00000800,
    Irradiance = 0x00001000,
    Processed = 0x00002000,
    Module = 0x00004000,
    AbsoluteSensitivity = 0x00008000,
    NetSignal = 0x00010000,
    NoResult = 0x00020000,
    Counts = Raw,
    ShowNettoValues = NetSignal,
    // Names callers use for the members above.
    [LocalizedDescription("CALREFEN.Common.ModuleResultMode_Default")]
    None = Default,
    [LocalizedDescription("CALREFEN.Common.ModuleResultMode_Default")]
    Spectrum = Default,
    [LocalizedDescription("CALREFEN.Common.ModuleResultMode_Default")]
    Pb = Default,
    [LocalizedDescription("CALREFEN.Common.ModuleResultMode_DefaultInclRelativePower")]
    RelativePower = DefaultPlusRelativePower,
    // A reference measurement takes every compensation step: with the flat-area interpolation that
    // it asks for, only this form hands the merged (interlinked) spectra on.
    ReferenceMeasurement = CompensationSteps,
  }

  /// <summary>
  /// UnknownBehaviour serializes as "UnknownBehaviour", the same XML name as in
  /// SpectralDefaultBehaviour.
  /// </summary>
  public enum SpectralOperationBehavior
  {
    [LocalizedDescription("Sample")]
    [XmlEnum("SampleMeasurementBehaviour")]
    SampleMeasurementBehaviour,

    [LocalizedDescription("Dark or internal minimum reference")]
    [XmlEnum("DarkMeasurementBehaviour")]
    DarkMeasurementBehaviour,

    [LocalizedDescription("External minimum reference")]
    [XmlEnum("MinimumReferenceMeasurementBehaviour")]
    MinimumReferenceMeasurementBehaviour,

    /* <summary> maximum reference from EXTERNAL (?.chc file) source; SOURCE option  </summary> */
    [LocalizedDescription("External maximum reference")]
    [XmlEnum("MaximumReferenceMeasurementBehaviour")]
    MaximumReferenceMeasurementBehaviour,

    /* <summary> maximum reference from device source "transmission with no sample" measurement type</summary> */
    [LocalizedDescription("Internal maximum reference")]
    [XmlEnum("MaximumReferenceMeasurementBehaviourIntern")]
    MaximumReferenceMeasurementBehaviourIntern,

    /// <summary>
    /// Keep this last; adding members before it changes its implicit numeric value.
    /// </summary>
    [LocalizedDescription("Unknown")]
    [XmlEnum("UnknownBehaviour")]
    UnknownBehaviour,
    // Behaviours of their own: explicit numbers from 10 on, so that none meets a member above.
    SingleBeam = 15,
    SequentialDoubleBeam = 16,
    DoubleBeamTransmission = 17,
    DoubleBeamReflection = 18,
    BackgroundReference = 20,
    BypassReference = 22,
    InternalReferenceDynamic = 23,
    NativeSample = 25,
    Transmission = 26,
    Reflection = 27,
    Absorbance = 28,
    Fluorescence = 29,
    Transflective = 30,
    Relative = 31,
    Absolute = 32,
    AutoMux = 33,
    Light = 34,
    Carrier = 35,
    Data = 36,
    Manual = 37,
    MinMaxContinuous = 38,
    MinMaxSequential = 39,
    InterpolatedResult = 40,
    MergeSpectrumSources = 41,
    ReferenceVerification = 46,
    ReferenceRfb = 49,
    Rfb = 50,
    RevisionPixel = 51,
    UseLocalReference = 57,
    DarkReferenceOnly = 58,
    ReferenceOnly = 59,
    MeasurementAndReference = 60,
    MeasurementAndDarkReference = 61,
    ResidualLight = 62,
    CalibrationSpectrum = 63,
    CalibrationOnGlass = 64,
    CalibrationOnBlackReference = 65,
    WhiteReferenceCalibration = 66,
    WhiteMeasurement = 67,
    RefAdjustMeasurement = 68,
    MeasureReflectionReference = 69,
    NonDestructive = 71,
    ReflectionMeasurementUnit = 72,
    OpticalDensityMeasurementUnit = 73,
    Absorption = 74,
    TransmissionDark = 75,
    TransmissionWhite = 76,
    AlwaysMovesToMeasurementBeam = 77,
    AlwaysMovesToReferenceBeam = 78,
    Update = 79,
    WavelengthCalibration = 80,
    COMPENSATED = 81,
    USE_SAMPLE_MAX_AS_REF = 82,
    Calibrate = 83,
    FastDark = 84,
    NoReferenceCheck = 85,
    VirtualMeasurement = 86,
    HighSpeed = 87,
    IndependentScan = 88,
    MainStream = 89,
    source_bypass_alternating = 90,
    source_sample_simultaneous = 91,
    All = 92,
    Continuous = 93,
  }

  /// <summary>
  /// <see cref="SpectralStatusFlags"/> are used as base for all status flags. This enum is for setting new
  /// flags. The other flags are derived. They are static members of the following classes:
  /// <see cref="OphResultItemStatusFlags"/>, <see cref="OphCompensationStatusFlags"/>,
  /// <see cref="OphCorrectionChainStatusFlags"/>, <see cref="OphMeasurementDataStatusFlags"/>
  /// </summary>
  [Flags]
  public enum SpectralStatusFlags : ulong
  {
    /// <summary>
    /// indicates that none of the flags was raised
    /// </summary>
    [Description("None")]
    None = 0x0,

    /// <summary>
    /// indicates that the energy got higher than MaximumEnergyLevel
    /// </summary>
    [Description(@"Invalid_signal overflow")]
    EnergyOverflow = 0x00000001,

    /// <summary>
    /// indicates that the energy got lower than MinimumEnergyLevel
    /// </summary>
    [Description(@"Invalid_signal underflow")]
    InsufficientEnergy = 0x00000002,

    /// <summary>
    /// indicates that the edge wavelength could get no exact value calculated
    /// </summary>
    [Description(@"Edge detected")]
    EdgeDetected = 0x00000004,

    /// <summary>
    /// indicates a wavelength gap in the measurement range (e.g. in the KTF mode)
    /// </summary>
    [Description(@"Gap detected")]
    GapDetected = 0x00000008,

    /// <summary>
    /// indicates an extended switch time
    /// </summary>
    [Description(@"Unsafe_within stabilization time{0}")]
    Unsafe_ExtendedSwitchTime = 0x00000010,

    /// <summary>
    /// indicates that the bypass is too old
    /// </summary>
    [Description(@"Unsafe_bypass too old{0}{1}")]
    Unsafe_BypassTooOld = 0x00000020,

    /// <summary>
    /// indicates an dark level over a threshold
    /// </summary>
    [Description(@"Unsafe_black level too high{0}")]
    Unsafe_BlackLevel = 0x00000040,

    /// <summary>
    /// indicates a netto level lower than one
    /// </summary>
    [Description(@"Unsafe_net signal too low at maximum{0}")]
    Unsafe_NettoTooLowAtMaximum = 0x00000080,

    /// <summary>
    /// indicates an IntegrationTime over a threshold
    /// </summary>
    [Description(@"Unsafe_integration time too high{0}")]
    Unsafe_IntegrationTimeTooHigh = 0x00000100,

    /// <summary>
    /// indicates an dark signal level over a threshold
    /// </summary>
    [Description(@"Unsafe_dark signal too high{0}")]
    Unsafe_DarkTooHigh = 0x00000200,

    /// <summary>
    /// indicates a Warning Range
    /// </summary>
    [Description(@"Unsafe_raw signal in warning range{0}{1}")]
    Unsafe_SignalLevel = 0x00000400,

    /// <summary>
    /// indicates a Error Range
    /// </summary>
    [Description(@"Invalid_raw signal in error range{0}{1}")]
    Invalid_SignalLevel = 0x00000800,

    /// <summary>
    /// indicates a temperature drift
    /// </summary>
    [Description(@"Unsafe_temperature changed{0}")]
    Unsafe_TemperatureDrift = 0x00001000,

    /// <summary>
    /// indicates that the external reference is too old
    /// </summary>
    [Description(@"Unsafe_external reference too old{0}{1}")]
    Unsafe_ExternalReferenceTooOld = 0x00002000,

    /// <summary>
    /// indicates bad timegrid in darkmeasurements(unsafe measurement)
    /// </summary>
    [Description(@"Unsafe_dark measurement mistimed{0}{1}")]
    Unsafe_DarkMeasurementTooOld = 0x00004000,

    /// <summary>
    /// indicates, that the distance is out of the validation range
    /// </summary>
    [Description("Invalid_out of distance range{0}{1}")]
    Invalid_DistanceOutOfRange = 0x00008000,

    /// <summary>
    /// indicates that the measurement results are generated by a software module and not by optimal hardware
    /// </summary>
    [Description("IsSimulated")]
    IsSimulated = 0x00010000,

    /// <summary>
    /// indicates that net raw signal levels are too low for interpolation mode => unsafe
    /// </summary>
    [Description(@"Unsafe_net signal too low in interpolation range{0}")]
    Unsafe_NettoTooLowInInterpolationRange = 0x00020000, // OP-260

    /// <summary>
    /// indicates missing certificate for backwards compatibility calculation
    /// old devices to CALB=1.1; new devices needed CALB > 1.1
    /// </summary>
    [Description(@"Unsafe_missing white certificate for Rfb")]
    Unsafe_MissingWhiteCertificateForRfb = 0x00040000,

    /// <summary>
    /// indicates a missing White Certificate
    /// </summary>
    [Description(@"Unsafe_missing white certificate")]
    Unsafe_MissingWhiteCertificate = 0x00080000,

    /// <summary>
    /// indicates limit violation of certificate upper warning limit
    /// </summary>
    [Description(@"Unsafe_upper warning limit violated{0}")]
    Unsafe_UpperWarnLimitViolation = 0x00100000,

    /// <summary>
    /// indicates limit violation of certificate lower warning limit
    /// </summary>
    [Description(@"Unsafe_lower warning limit violated{0}")]
    Unsafe_LowerWarnLimitViolation = 0x00200000,

    /// <summary>
    /// indicates limit violation of certificate upper error limit
    /// </summary>
    [Description(@"Invalid_upper error limit violated{0}")]
    Invalid_UpperErrLimitViolation = 0x00400000,

    /// <summary>
    /// indicates limit violation of certificate lower error limit
    /// </summary>
    [Description(@"Invalid_lower error limit violated{0}")]
    Invalid_LowerErrLimitViolation = 0x00800000,

    /// <summary>
    /// indicates machine time is changed to the future or beyond a certain timestamp
    /// </summary>
    [Description("Invalid_system time")]
    Invalid_SystemTime = 0x01000000,

    /// <summary>
    /// indicates that the wave trace - if ncessary- is compensated
    /// </summary>
    [Description("Unsafe_wave trace")]
    Unsafe_WaveTrace = 0x02000000,

    #region Mux Flags

    /// <summary>
    /// indicates that the mux wave trace exceeds the tolerance
    /// </summary>
    [Description("Invalid_wave trace")]
    Invalid_WaveTrace = 0x04000000,

    #endregion

    #region Wildcard Flags

    /// <summary>
    /// indicates a generic warning
    /// </summary>
    [Description(@"Unsafe_general")]
    Unsafe_General = 0x08000000,

    /// <summary>
    /// indicates a generic error
    /// </summary>
    [Description(@"Invalid_general")]
    Invalid_General = 0x10000000,

    #endregion

    /// <summary>
    /// indicates a raw signal above the warning level (the upper half of Unsafe_SignalLevel)
    /// </summary>
    [Description(@"Unsafe_raw signal above warning level{0}")]
    ClippingMax = 0x20000000,

    /// <summary>
    /// indicates a raw signal below the warning level (the lower half of Unsafe_SignalLevel)
    /// </summary>
    [Description(@"Unsafe_raw signal below warning level{0}")]
    ClippingMin = 0x40000000,

    /// <summary>
    /// indicates a reflection feedback calculated without (or with an empty) maximum reference
    /// </summary>
    [Description(@"Unsafe_reflection feedback without maximum reference")]
    RfbWoMaxRef = 0x80000000,

    /// <summary>
    /// indicates that the spectrum was changed after its measurement
    /// </summary>
    [Description(@"Manipulated")]
    Manipulated = 0x100000000,

    // Every flag, e.g. to clear all flags of each behaviour.
    ForEachBehaviour = 0xFFFFFFFF,
  }

  /// <summary>
  /// All = 3 covers both access kinds.
  /// </summary>
  [Serializable, Flags]
  public enum ParameterAccessTypeFilter : uint
  {
    ReadOnly = 1,
    Writable = 2,
    All = ReadOnly | Writable,
    // Names callers use for the members above.
    Read = ReadOnly,
    Readable = ReadOnly,
    Write = Writable,
    Writeable = Writable,
    ReadWrite = All,
  }

  /// <summary>
  /// Bits are spread with gaps (0x2, 0x8, 0x20 ...); a new flag must use an unused bit, or it will
  /// alias an existing one in stored or combined masks.
  /// </summary>
  [Flags]
  public enum ModuleCompensationFlags : uint
  {
    /// <summary>
    /// None = 0 is the empty combination; HasFlag(None) is always true.
    /// </summary>
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    None = 0x00000000,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RevisionPixelCompensated")]
    RevisionPixelCompensated = 0x00000002,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.3SCompensated")]
    Correction3S = 0x00000008,
    /// <summary>
    /// The attribute comes before the comment here; the comment still refers to NettoSignal.
    /// </summary>
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    //corresponds with NettoSignal: Netto signal calculation was processed
    NettoSignal = 0x00000020,
    /// <summary>
    /// Each LocalizedDescription key follows "CALREFEN.Common.ModuleCompensationFlags.&lt;name&gt;",
    /// though not always the member name (Correction3S uses "3SCompensated").
    /// </summary>
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    Nonlinearity = 0x00000080,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DiffuseStraylight")]
    StraylightDiffuse = 0x00000200,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    Matrix = 0x00000400,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.ExternalInfluence")]
    ExternalInfluence = 0x00000800,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
    InternalDetectorTemperature = 0x00002000,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.SpectralSensitivity")]
    SpectralSensitivity = 0x00004000,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalRate")]
    //corresponds with UseNettoSignalRate: corresponding parameter is true
    NettoSignalRate = 0x00008000,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Interlink")]
    Interlink = 0x00100000,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.WavelengthShift")]
    WavelengthShift = 0x00200000,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RelativePower")]
    RelativePower = 0x00400000,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Normalized")]
    Normalized = 0x01000000, // 1670 old=0x10000
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Black")]
    Black = 0x04000000,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.White")]
    White = 0x08000000,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Rfb")]
    RfbCorrected = 0x10000000,
    // With overlay compensation 2.1, distance calculation is not inside calculation of wavelength shift anymore
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Distance")]
    Distance = 0x20000000, // 1670 old=0x2

    /// <summary>
    /// The highest bit used is 0x40000000, so 0x80000000 is still free in this uint enum.
    /// </summary>
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.AdditionalCorrection")]
    AdditionalCorrection = 0x40000000,

    /// <summary>
    /// Listed explicitly rather than as ~0, so it contains only the defined bits; a new flag must
    /// also be added here to be included.
    /// </summary>
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.AllAvailable")]
    //all flags from above are added
    //AND some explicitly not shown due to hard to examine conditions e.g. "ExpectedNettoSignalCompensation"
    //The reason in, that we a certain Module class is able to write something, but the Parametrization do not 
    //causes it to write. Therefore this more cumbersome way
    AllAvailable = Black
                   | White
                   | Normalized
                   | RevisionPixelCompensated
                   | NettoSignal
                   | NettoSignalRate
                   | Nonlinearity
                   | SpectralSensitivity

                   | Correction3S
                   | StraylightDiffuse
                   | Matrix
                   | ExternalInfluence
                   | InternalDetectorTemperature
                   | Distance
                   | RfbCorrected
                   | WavelengthShift
                   | Interlink
                   | RelativePower
                   | AdditionalCorrection,

    // Step key of the final module buffer: the module steps apply no wavelength correction.
    mFB0_UnsafeMask = 0x00000FB0,
    // Step groups CalculationSource asks for together; each takes a bit no compensation flag uses.
    Final = 0x00000001,
    CompensatingGeneral = 0x00000004,
    CompensatingResponsiveness = 0x00000040,
    CompensatingStraylightDiffuse = 0x00001000,

    // Steps a spectral measurement unit offers in this order (GetResultSteps compares them by
    // value): the module steps, the extrapolation of the sample's light setting and the flat-area
    // interpolation up to Interlink, then the wave trace, light normalization, Normalized and the
    // normalizations based on it.
    TimeStampSynchronization = 0x00000010,
    ExtendedInformation = 0x00000100,
    ExtrapolateLightSettingOfSampleMeasurement = 0x00020000,
    InterpolateFlatAreas = 0x00040000,
    MeasuringBeamStateEnvelope = 0x00080000,
    ReservedForFutore0 = 0x00800000,
    MeasurementVerification = 0x80000000,
    BasicCompensations = RevisionPixelCompensated | Correction3S | NettoSignal | Nonlinearity,
    NormalizeAll = Normalized | Black | White,
    All_Without_Nonlinearity = AllAvailable & ~Nonlinearity,
    // A reference measurement takes the module compensations as rates (which the flat-area
    // interpolation carries), so that the sources can be merged (interlinked) as the referencing asks.
    ReferenceMeasurement = BasicCompensations | NettoSignalRate | InterpolateFlatAreas,
  }

  /// <summary>
  /// Defines different chanel types used on <see cref="ICalrefenModule"/>
  /// s. <see cref="ICalrefenModuleInformation.MeasurementCapabilities"/> or <see cref="CALREFEN.Common.Data.MeasurementCapability"/>
  /// </summary>
  [ReflectionKnownType(ReflectionScope.Setting)]
  public enum SpectralMeasurementChannelType
  {
    /// <summary>
    /// Defines, that the channel supports transmission measurements
    /// </summary>
    [LocalizedDescription("Transmission")]
    Transmission,

    /// <summary>
    /// Defines, that the channel supports reflection measurements
    /// </summary>
    [LocalizedDescription("Reflection")]
    Reflection,

    /// <summary>
    /// Defines, that the channel supports bypass measurements
    /// </summary>
    [LocalizedDescription("Bypass")]
    Bypass,

    /// <summary>
    /// Defines an undefined but still valid measurement channel
    /// </summary>
    [LocalizedDescription("Unspecified")]
    Unspecified,

    /// <summary>
    /// Defines that the channel supports emission measurements
    /// </summary>
    [LocalizedDescription("Emission")]
    Emission,
    // All matches every channel type in a filter.
    All,
    TransmissionReflectance,
    Sample,
    // Channel types of their own: explicit numbers from 10 on, so that none meets a member above.
    Result = 11,
    Absorption = 12,
    Excitation = 13,
    Decay = 14,
    Dark = 15,
    Background = 16,
    Weather = 17,
    Irradiance = 18,
    Monochromator = 19,
    Dio = 20,
    Recipient = 21,
    Raw = 22,
    Relative = 23,
    ChannelMain = 24,
    BidirectionalDbImprovement = 30,
    BlackChannel = 31,
    Backscatter = 32,
    Barrier = 33,
    Luminance = 34,
    Molecular = 35,
    Db = 36,
    TestSpectrum = 37,
    Uint32 = 38,
    CCD_LINEAR = 25,
    NIR = 26,
    Flat = 27,
    TransmissionCabelChecking = 28,
    BypassOrReflectionOrTransmission = 29,
  }

  /// <summary>
  /// The specific flags embed their category bit: InvalidDistanceTooLow = 0x12, so a
  /// HasFlag(IsInvalid) check also catches every specific invalid flag. Testing the combined value
  /// requires both bits.
  /// </summary>
  [Flags]
  public enum ResistanceStatusFlags
  {
    /// <summary>
    /// Underlying type is int, unlike the uint spectral flag enums.
    /// </summary>
    [Description("ResistanceStatusFlags_None")] None = 0,
    [Description("ResistanceStatusFlags_IsSimulated")] IsSimulated = 0x1,
    [Description("ResistanceStatusFlags_IsInvalid")] IsInvalid = 0x2,
    [Description("ResistanceStatusFlags_IsUncertain")] IsUncertain = 0x4,
    /// <summary>
    /// InvalidDistanceTooHigh = 0x22; the two share IsInvalid, so HasFlag(InvalidDistanceTooLow) is
    /// false for the high case.
    /// </summary>
    [Description("ResistanceStatusFlags_InvalidDistanceTooLow")] InvalidDistanceTooLow = IsInvalid | 0x10,
    [Description("ResistanceStatusFlags_InvalidDistanceTooHigh")] InvalidDistanceTooHigh = IsInvalid | 0x20,
    /// <summary>
    /// Uncertain variants carry IsUncertain (0x4): 0x44, 0x84, 0x104.
    /// </summary>
    [Description("ResistanceStatusFlags_UncertainReferenceTooOld")] UncertainReferenceTooOld = IsUncertain | 0x40,

    [Description("ResistanceStatusFlags_UncertainMissingReference")] UncertainMissingReference = IsUncertain | 0x80,

    [Description("ResistanceStatusFlags_UncertainMissingAlignmentCalibration")]
    UncertainMissingAlignmentCalibration = IsUncertain | 0x100,

    [Description("ResistanceStatusFlags_DistanceWarningLowerLimit")]
    DistanceWarningLowerLimit = IsUncertain | 0x200,
    [Description("ResistanceStatusFlags_DistanceCriticalUpperLimit")]
    DistanceCriticalUpperLimit = IsUncertain | 0x400,
    // A saturated reading is invalid, but not every invalid reading is saturated.
    [Description("ResistanceStatusFlags_Saturated")]
    Saturated = IsInvalid | 0x800,
    // Names callers use for the flags above.
    [Description("ResistanceStatusFlags_IsSimulated")]
    SimulatedReference = IsSimulated,
    [Description("ResistanceStatusFlags_IsUncertain")]
    DistanceWarning = IsUncertain,
    [Description("ResistanceStatusFlags_IsUncertain")]
    MinimumExternalWarning = IsUncertain,
    [Description("ResistanceStatusFlags_UncertainMissingReference")]
    ResistanceWarning = UncertainMissingReference,
    [Description("ResistanceStatusFlags_UncertainReferenceTooOld")]
    WarningFlag = UncertainReferenceTooOld,
    [Description("ResistanceStatusFlags_IsInvalid")]
    Invalid = IsInvalid,
    [Description("ResistanceStatusFlags_IsUncertain")]
    Unsafe = IsUncertain,
  }

  /// <summary>
  /// The display text "Undefined" belongs to the member named Unchanged; Unchanged = 0 is the
  /// default value of the enum.
  /// </summary>
  [ReflectionKnownType(ReflectionScope.Setting)]
  public enum MeasuringBeamState
  {
    [LocalizedDescription("Undefined")]
    Unchanged,

    [LocalizedDescription("Opened")]
    Open,

    [LocalizedDescription("Closed")]
    Closed,
    // The beam of a lamp that is off is closed.
    [LocalizedDescription("Closed")]
    Off = Closed,
    // Names callers use for the members above.
    [LocalizedDescription("Undefined")]
    Undefined = Unchanged,
    [LocalizedDescription("Undefined")]
    Unknown = Unchanged,
    [LocalizedDescription("Undefined")]
    Inactive = Unchanged,
    [LocalizedDescription("Opened")]
    On = Open,
    [LocalizedDescription("Opened")]
    OpenWithSwitching = Open,
    [LocalizedDescription("Opened")]
    InHighVisionMode = Open,
    [LocalizedDescription("Opened")]
    Opened = Open,
    [LocalizedDescription("Opened")]
    KeepOpen = Open,
    [LocalizedDescription("Closed")]
    ReferenceBeam = Closed,
    [LocalizedDescription("Opened")]
    LampOn = Open,
    [LocalizedDescription("Closed")]
    LampOff = Closed,
    [LocalizedDescription("Opened")]
    LightIsMeasuring = Open,
    [LocalizedDescription("Opened")]
    Sample = Open,
    [LocalizedDescription("Opened")]
    Db = OpenWithSwitching,
    [LocalizedDescription("Closed")]
    DarkOnStandby = Closed,
    [LocalizedDescription("Closed")]
    DARK = Closed,
  }

  /// <summary>
  /// Implicit values: Sample = 0, MinimumReference = 1; this numbering is not the same as in
  /// SpectralOperationBehavior.
  /// </summary>
  public enum ResistanceOperationBehavior
  {
    [LocalizedDescription("Sample")]
    SampleMeasurementBehaviour,

    [LocalizedDescription("External minimum reference")]
    MinimumReferenceMeasurementBehaviour,
    // Names callers use for the members above.
    [LocalizedDescription("Sample")]
    ResistanceMeasurement = SampleMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    Accumulated = SampleMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    Relative = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    Finite = SampleMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    SampleMeasurementBehavior = SampleMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    MinimumReferencing = MinimumReferenceMeasurementBehaviour,
  }

  /// <summary>
  /// Conductance units (S, mS) sit beside resistance units; consumers must check which family they
  /// are handling.
  /// </summary>
  [ReflectionKnownType(ReflectionScope.Setting)]
  public enum ResistanceResultUnit
  {
    /// <summary>
    /// Description strings hold unit symbols, including the non-ASCII Ω.
    /// </summary>
    [LocalizedDescription("Ω")]
    Ohm,
    [LocalizedDescription("mΩ")]
    MilliOhm,

    [LocalizedDescription("S")]
    Siemens,
    [LocalizedDescription("mS")]
    MilliSiemens,

    [LocalizedDescription("Ω/□")]
    OhmPerSquare,
    [LocalizedDescription("GΩ")]
    GigaOhm,
    [LocalizedDescription("GΩ/□")]
    GigaOhmPerSquare,
    // Names callers use for the units above.
    [LocalizedDescription("mΩ")]
    MilliOhms = MilliOhm,
    [LocalizedDescription("Ω/□")]
    OhmsPerSquare = OhmPerSquare,
  }

  /// <summary>
  /// ComVisible exposes the numeric values to COM callers, so they must stay fixed.
  /// </summary>
  [ComVisible(true)]
  [ReflectionKnownType(ReflectionScope.Setting)]
  public enum SpectralRange
  {
    [Description("Unknown")] UNKNOWN = 0,

    [Description("UV")] UV = 1,

    [Description("VIS")] VIS = 2,

    [Description("NIR")] NIR = 3,

    /// <summary>
    /// Combined ranges start at 10, not as flag sums; do not test them with bitwise operations.
    /// </summary>
    [Description("UV-VIS")] UV_VIS = 10,

    [Description("UV-NIR")] UV_NIR = 11,

    [Description("VIS-NIR")] VIS_NIR = 12,
    // Ranges of their own: explicit numbers from 20 on, clear of the ranges above.
    All = 20,
    VIS_NIR_600 = 21,
    Nirs1 = 22,
    Nirs2 = 23,
    Nirs3 = 24,
    Nirs12 = 25,
    Nirs32 = 26,
    NirPo = 27,
    Range1 = 28,
    Range2 = 29,
  }

  /// <summary>
  /// DataContract serializes the member names; the numbers order severity, with negatives for
  /// states that have no usable level.
  /// </summary>
  [DataContract]
  public enum ToleranceLevel
  {
    /// <summary>
    /// Undetermined (-2) and Invalid (-1) sort below OK, so a "greater than OK" check picks out
    /// only Warning and Error.
    /// </summary>
    [Description("Undetermined")]
    [EnumMember]
    Undetermined = -2,
    [Description("Invalid")]
    [EnumMember]
    Invalid = -1,
    [Description("OK")]
    [EnumMember]
    OK = 0,
    [Description("Warning")]
    [EnumMember]
    Warning = 1,
    [Description("Error")]
    [EnumMember]
    Error = 2,
    // Names callers use for the members above.
    [Description("OK")]
    Ok = OK,
    [Description("OK")]
    InTolerance = OK,
    [Description("Undetermined")]
    NotSet = Undetermined,
    [Description("OK")]
    Pass = OK,
    [Description("OK")]
    MeasuringAreaToleranceOk = OK,
    [Description("OK")]
    None = OK,
    [Description("Undetermined")]
    Undefined = Undetermined,
    [Description("Undetermined")]
    NotChecked = Undetermined,
    [Description("Undetermined")]
    Unchecked = Undetermined,
    [Description("Undetermined")]
    NotEvaluated = Undetermined,
    [Description("Undetermined")]
    NotEvaluatedDisabled = Undetermined,
    [Description("Undetermined")]
    ToGetError = Undetermined,
    [Description("Undetermined")]
    ErrorUndetermined = Undetermined,
    [Description("Warning")]
    Inaccurate = Warning,
    [Description("Warning")]
    AbsorbanceWarning = Warning,
    [Description("Error")]
    AbsorbanceError = Error,
    [Description("OK")]
    Valid = OK,
    [Description("Undetermined")]
    Unknown = Undetermined,
    [Description("Undetermined")]
    NotEnoughData = Undetermined,
    [Description("Warning")]
    Unsafe = Warning,
    [Description("Warning")]
    NotSafe = Warning,
    [Description("Error")]
    Incorrect = Error,
    [Description("Error")]
    Critical = Error,
    [Description("Error")]
    OutOfTolerance = Error,
    [Description("OK")]
    FullTolerance = OK,
    // Names the views use for the levels above.
    [Description("OK")]
    Normal = OK,
    [Description("OK")]
    Success = OK,
    [Description("OK")]
    Okay = OK,
    [Description("OK")]
    NominalValues = OK,
    [Description("OK")]
    NoLimits = OK,
    [Description("Warning")]
    Low = Warning,
    [Description("Error")]
    High = Error,
    [Description("Error")]
    NotOk = Error,
    [Description("Error")]
    MaxValue = Error,
    [Description("Invalid")]
    OutsideDataDomainError = Invalid,
  }
}
