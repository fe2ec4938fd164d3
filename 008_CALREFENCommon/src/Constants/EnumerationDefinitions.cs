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
    // Names callers use for the members above.
    [LocalizedDescription("Sample")]
    SampleMeasurement = SampleMeasurementBehaviour,
    [LocalizedDescription("Dark or internal minimum reference")]
    DarkMeasurement = DarkMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    MinimumReferenceMeasurement = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    MaximumReferenceMeasurement = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    Sample = SampleMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    Measurement = SampleMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    MeasurementOnly = SampleMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    Default = SampleMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    MEASURE_DEFAULT = SampleMeasurementBehaviour,
    [LocalizedDescription("Dark or internal minimum reference")]
    Dark = DarkMeasurementBehaviour,
    [LocalizedDescription("Dark or internal minimum reference")]
    DarkSpectrum = DarkMeasurementBehaviour,
    [LocalizedDescription("Dark or internal minimum reference")]
    DarkTimeLast = DarkMeasurementBehaviour,
    [LocalizedDescription("Dark or internal minimum reference")]
    DarkValue = DarkMeasurementBehaviour,
    [LocalizedDescription("Dark or internal minimum reference")]
    IntegTimeDefault = DarkMeasurementBehaviour,
    [LocalizedDescription("Dark or internal minimum reference")]
    MEASURE_DARK = DarkMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    MinimumReference = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    MinRef = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    ExtMinRef = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    ExternalMinimum = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    ExternalMinimumReference = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    ExternalIncludingReference = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    USE_CURRENT_DARK_REFERENCE = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    FieldVerification = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    Min = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    LowerReference = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    BlackReference = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    Black = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    MaximumReference = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    ExtMaxRef = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    ExternalMaximum = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    ExternalMaximumReference = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    ExtRef = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    ExternalExcludingReference = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    USE_CURRENT_WHITE_REFERENCE = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    WavelengthVerification = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    Max = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    UpperReference = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    WhiteReference = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    White = MaximumReferenceMeasurementBehaviour,
    // The internal maximum reference is the one measured over the bypass.
    [LocalizedDescription("Internal maximum reference")]
    MaxRef = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Internal maximum reference")]
    InternalMaximum = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Internal maximum reference")]
    InternalReferenceMax = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Internal maximum reference")]
    InternalReference = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Internal maximum reference")]
    LastInternalReference = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Internal maximum reference")]
    USE_CURRENT_INTENSITY = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Internal maximum reference")]
    IntegTimeMaximum = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Internal maximum reference")]
    InternalExcludingReference = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Internal maximum reference")]
    Intern = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Unknown")]
    Unknown = UnknownBehaviour,
    [LocalizedDescription("Unknown")]
    None = UnknownBehaviour,
    [LocalizedDescription("Unknown")]
    NONE = UnknownBehaviour,
    [LocalizedDescription("Unknown")]
    Nothing = UnknownBehaviour,
    [LocalizedDescription("Unknown")]
    Empty = UnknownBehaviour,
    // The Centaurus multiplexers give the measuring beam (the external maximum) and the external
    // reference port channels of their own, so the external reference is the external minimum.
    [LocalizedDescription("External minimum reference")]
    ExternalReference = MinimumReferenceMeasurementBehaviour,
    // Behaviours of their own: explicit numbers from 10 on, so that none meets a member above.
    // The five behaviours a spectrum source offers (SpectralSpectrumSource) are the five above:
    // ambient light is the external minimum, the measuring beam the external maximum and the
    // reference the internal maximum reference.
    Reference = MaximumReferenceMeasurementBehaviourIntern,
    // The single shots the reference maps take: the integration time shot on the external maximum,
    // the one on the external minimum, the chopped shot over the reference beam (the internal
    // maximum reference, whose integration time the sequential double beam adapts), and the inline
    // shot: the dark, i.e. the internal minimum reference, which the internal referencing repeats
    // and which the maps mark optional unless the dark is to be measured on the external reference.
    SingleShot = MaximumReferenceMeasurementBehaviour,
    SingleShotInline = DarkMeasurementBehaviour,
    SingleShotChopper = MaximumReferenceMeasurementBehaviourIntern,
    SingleShotMinimum = MinimumReferenceMeasurementBehaviour,
    SingleBeam = 15,
    SequentialDoubleBeam = 16,
    DoubleBeamTransmission = 17,
    DoubleBeamReflection = 18,
    [LocalizedDescription("Dark or internal minimum reference")]
    BackgroundMeasurement = DarkMeasurementBehaviour,
    BackgroundReference = 20,
    AmbientLight = MinimumReferenceMeasurementBehaviour,
    BypassReference = 22,
    InternalReferenceDynamic = 23,
    MeasuringBeam = MaximumReferenceMeasurementBehaviour,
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
    // The referencing maps and ReferencingServiceHelper name the four references so.
    [LocalizedDescription("External maximum reference")]
    MeasureMaximumSignal = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    NormalizeToDark = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("Internal maximum reference")]
    NormalizeToDesiredInt = MaximumReferenceMeasurementBehaviourIntern,
    // The external maximum reference step measures under this name: the reference averages apply
    // and the merged reference file takes it as the external maximum set.
    ReferenceMeasurement = MaximumReferenceMeasurementBehaviour,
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
    [LocalizedDescription("External maximum reference")]
    Bright = MaximumReferenceMeasurementBehaviour,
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
    // Other spellings callers use for the members above.
    Reflective = Reflection,
    Trasmissive = Transmission,
    [LocalizedDescription("Internal maximum reference")]
    BYPASS = MaximumReferenceMeasurementBehaviourIntern,
    BypassMeasurement = BypassReference,
    // Names the test programs use for the members above.
    [LocalizedDescription("Sample")]
    Average = SampleMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    Regular = SampleMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    FullMeasurement = SampleMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    ExecuteMeasurement = SampleMeasurementBehaviour,
    ExecuteMeasurementBypass = BypassReference,
    ExecuteReferenceAndMeasurement = MeasurementAndReference,
    ExecuteReferenceOnly = ReferenceOnly,
    Compensate = COMPENSATED,
    [LocalizedDescription("Dark or internal minimum reference")]
    NoiseDark = DarkMeasurementBehaviour,
    [LocalizedDescription("External minimum reference")]
    MinValue = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    MaxValue = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("Internal maximum reference")]
    InternMax = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Internal maximum reference")]
    InternalReflectionReference = MaximumReferenceMeasurementBehaviourIntern,
    // Names the MCS600 and Tec5 drivers use for the members above.
    [LocalizedDescription("Sample")]
    Measure = SampleMeasurementBehaviour,
    [LocalizedDescription("Sample")]
    SpectralMeasurement = SampleMeasurementBehaviour,
    [LocalizedDescription("Internal maximum reference")]
    StandardReference = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Dark or internal minimum reference")]
    DarkReference = DarkMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    LightReference = MaximumReferenceMeasurementBehaviour,
    // Names the referencing control uses for the reference passes.
    [LocalizedDescription("External minimum reference")]
    PerformBlackReference = MinimumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    PerformBlankReference = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("External maximum reference")]
    PerformExternalReference = MaximumReferenceMeasurementBehaviour,
    [LocalizedDescription("Internal maximum reference")]
    PerformInternalReference = MaximumReferenceMeasurementBehaviourIntern,
    [LocalizedDescription("Sample")]
    Raw = SampleMeasurementBehaviour,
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

    // Names callers use for the flags above.
    [Description("None")]
    Undefined = None,
    [Description("None")]
    Valid = None,
    [Description("None")]
    NoIssue = None,
    [Description("None")]
    OperationSuccess = None,
    [Description("None")]
    EnergyMaximumOk = None,
    [Description("None")]
    AtPort = None,
    [Description("IsSimulated")]
    Simulated = IsSimulated,
    // The wave trace check reports its result under these two names.
    [Description("Unsafe_wave trace")]
    IsUnsafe = Unsafe_WaveTrace,
    [Description("Invalid_wave trace")]
    IsInvalid = Invalid_WaveTrace,
    [Description(@"Unsafe_raw signal in warning range{0}{1}")]
    Clipping = Unsafe_SignalLevel,
    [Description(@"Invalid_raw signal in error range{0}{1}")]
    Aliasing = Invalid_SignalLevel,
    [Description(@"Invalid_signal overflow")]
    AliasingMax = EnergyOverflow,
    [Description(@"Invalid_signal underflow")]
    AliasingMin = InsufficientEnergy,
    [Description(@"Invalid_signal overflow")]
    InvalidTooMuchSignalLevel = EnergyOverflow,
    [Description(@"Invalid_signal underflow")]
    InvalidTooWeakSignalLevel = InsufficientEnergy,
    [Description(@"Invalid_raw signal in error range{0}{1}")]
    BelowErrorMinSignalLevel = Invalid_SignalLevel,
    [Description(@"Invalid_signal overflow")]
    OperationModeClear = EnergyOverflow,
    [Description(@"Invalid_signal underflow")]
    OperationModeDark = InsufficientEnergy,
    [Description(@"Invalid_signal overflow")]
    ReferenceMeasurementSaturated = EnergyOverflow,
    [Description(@"Unsafe_raw signal above warning level{0}")]
    UnsafeTooMuchSignalLevel = ClippingMax,
    [Description(@"Unsafe_raw signal below warning level{0}")]
    UnsafeTooWeakSignalLevel = ClippingMin,
    [Description(@"Unsafe_raw signal in warning range{0}{1}")]
    BelowWarningMinSignalLevel = Unsafe_SignalLevel,
    [Description(@"Edge detected")]
    Detected = EdgeDetected,
    [Description(@"Gap detected")]
    NoPlate = GapDetected,
    [Description(@"Gap detected")]
    WarningPlateNotPresent = GapDetected,
    [Description(@"Unsafe_general")]
    WarningPlateMovedInBetween = Unsafe_General,
    [Description(@"Unsafe_within stabilization time{0}")]
    LampSwitch = Unsafe_ExtendedSwitchTime,
    [Description(@"Unsafe_within stabilization time{0}")]
    UnsafeLampSwitchTime = Unsafe_ExtendedSwitchTime,
    [Description(@"Unsafe_bypass too old{0}{1}")]
    Timeout = Unsafe_BypassTooOld,
    [Description(@"Unsafe_dark measurement mistimed{0}{1}")]
    UnsafeMaxRefreshTimeInternal = Unsafe_DarkMeasurementTooOld,
    [Description(@"Unsafe_bypass too old{0}{1}")]
    UnsafeMaxRefreshTimeInternalRef = Unsafe_BypassTooOld,
    [Description(@"Unsafe_black level too high{0}")]
    BigChange = Unsafe_BlackLevel,
    [Description(@"Unsafe_black level too high{0}")]
    ReferenceBlackUnsafe = Unsafe_BlackLevel,
    [Description(@"Unsafe_black level too high{0}")]
    Unsafe_BlackValue_NegativeToHigh = Unsafe_BlackLevel,
    [Description(@"Unsafe_net signal too low at maximum{0}")]
    ChangeTooBig = Unsafe_NettoTooLowAtMaximum,
    [Description(@"Unsafe_net signal too low at maximum{0}")]
    UnsafeCriticalNettoSignalLevelMax = Unsafe_NettoTooLowAtMaximum,
    [Description(@"Unsafe_integration time too high{0}")]
    IntegTimeToBig = Unsafe_IntegrationTimeTooHigh,
    [Description(@"Unsafe_integration time too high{0}")]
    UnsafeIntegrationTime = Unsafe_IntegrationTimeTooHigh,
    [Description(@"Unsafe_dark signal too high{0}")]
    Dark = Unsafe_DarkTooHigh,
    [Description(@"Unsafe_dark signal too high{0}")]
    UnsafeCriticalDarkLevel = Unsafe_DarkTooHigh,
    [Description(@"Unsafe_temperature changed{0}")]
    DeltaTemp = Unsafe_TemperatureDrift,
    [Description(@"Unsafe_temperature changed{0}")]
    InvalidExceedsTempDeviation = Unsafe_TemperatureDrift,
    [Description(@"Unsafe_temperature changed{0}")]
    ReferenceVerificationRequired_InternalMaximumReference_DeltaTemperature = Unsafe_TemperatureDrift,
    [Description(@"Unsafe_external reference too old{0}{1}")]
    TimeoutExternal = Unsafe_ExternalReferenceTooOld,
    [Description(@"Unsafe_external reference too old{0}{1}")]
    UnsafeMaxRefreshTimeExternal = Unsafe_ExternalReferenceTooOld,
    [Description(@"Unsafe_external reference too old{0}{1}")]
    Unsafe_Timestamp_TooOld = Unsafe_ExternalReferenceTooOld,
    [Description(@"Unsafe_external reference too old{0}{1}")]
    Unsafe_Apertura_TooOld = Unsafe_ExternalReferenceTooOld,
    [Description(@"Unsafe_dark measurement mistimed{0}{1}")]
    DarkTimeout = Unsafe_DarkMeasurementTooOld,
    [Description(@"Unsafe_dark measurement mistimed{0}{1}")]
    UnsafeMaxRefreshTimeInternalDark = Unsafe_DarkMeasurementTooOld,
    [Description(@"Unsafe_bypass too old{0}{1}")]
    Unsafe_BlackApertura_TooOld = Unsafe_BypassTooOld,
    [Description("Invalid_out of distance range{0}{1}")]
    CheckDistanceOutOfTolerance = Invalid_DistanceOutOfRange,
    [Description("Invalid_out of distance range{0}{1}")]
    MeasurementDistanceInvalid = Invalid_DistanceOutOfRange,
    [Description("Invalid_out of distance range{0}{1}")]
    ReflectedLightOutOfRange = Invalid_DistanceOutOfRange,
    [Description(@"Unsafe_net signal too low in interpolation range{0}")]
    CriticalNettoSignalInInterpolRange = Unsafe_NettoTooLowInInterpolationRange,
    [Description(@"Unsafe_net signal too low in interpolation range{0}")]
    Unsafe_InterpolRef_NotSafe = Unsafe_NettoTooLowInInterpolationRange,
    [Description(@"Unsafe_net signal too low in interpolation range{0}")]
    Compensation_Interpolation_Unsafe_NegativeNetto = Unsafe_NettoTooLowInInterpolationRange,
    [Description(@"Unsafe_reflection feedback without maximum reference")]
    RfbFoundEmptyMaxRef = RfbWoMaxRef,
    [Description(@"Unsafe_upper warning limit violated{0}")]
    CustomPreProcessingUpperWarningLimitExceeded = Unsafe_UpperWarnLimitViolation,
    [Description(@"Unsafe_upper warning limit violated{0}")]
    CalibrationDataMostlySaturated = Unsafe_UpperWarnLimitViolation,
    [Description(@"Unsafe_lower warning limit violated{0}")]
    CustomPreProcessingLowerBlackLimitExceeded = Unsafe_LowerWarnLimitViolation,
    [Description(@"Unsafe_lower warning limit violated{0}")]
    CalibrationDataMinimalSaturation = Unsafe_LowerWarnLimitViolation,
    [Description(@"Unsafe_lower warning limit violated{0}")]
    Unsafe_TransmiValue_NegativeToHigh = Unsafe_LowerWarnLimitViolation,
    [Description(@"Invalid_upper error limit violated{0}")]
    CalibrationDataSaturated = Invalid_UpperErrLimitViolation,
    [Description(@"Invalid_upper error limit violated{0}")]
    MaximumCalibrationDataSaturated = Invalid_UpperErrLimitViolation,
    [Description("Invalid_system time")]
    FutureTimeStamp = Invalid_SystemTime,
    [Description("Invalid_system time")]
    Invalid_Timestamp_TooNew = Invalid_SystemTime,
    [Description("Unsafe_wave trace")]
    UnsafeWavelengthNotTraceable = Unsafe_WaveTrace,
    [Description("Unsafe_wave trace")]
    WavelengthCorrectionFailed = Unsafe_WaveTrace,
    [Description("Invalid_wave trace")]
    WavelengthMissingCompensation = Invalid_WaveTrace,
    [Description("Unsafe_wave trace")]
    Compensation_Interpolation_Unsafe_WavelengthDrift = Unsafe_WaveTrace,
    [Description("Invalid_wave trace")]
    InvalidWavelengthNotTraceable = Invalid_WaveTrace,
    [Description(@"Unsafe_general")]
    SpectralCalibrationDataOutdated = Unsafe_General,
    [Description(@"Unsafe_general")]
    UnsafeFromFile = Unsafe_General,
    [Description(@"Unsafe_general")]
    UnsafeInputValuesRawSpectrumOfSpectrum = Unsafe_General,
    [Description(@"Invalid_general")]
    InvalidFromFile = Invalid_General,
    [Description(@"Invalid_general")]
    InvalidateInputValuesRawSpectrumOfSpectrum = Invalid_General,
    [Description(@"Invalid_general")]
    Compensation_Interpolation_Invalid = Invalid_General,
    [Description(@"Invalid_signal overflow")]
    AllSatured = EnergyOverflow,
    [Description(@"Invalid_signal overflow")]
    Saturated = EnergyOverflow,
    [Description(@"Unsafe_net signal too low in interpolation range{0}")]
    InterpolationNettoSignalLow = Unsafe_NettoTooLowInInterpolationRange,
    [Description("Invalid_out of distance range{0}{1}")]
    InvalidDistanceOutOfRange = Invalid_DistanceOutOfRange,
    [Description("Invalid_wave trace")]
    InvalidReferenceWavelengthExtrapolation = Invalid_WaveTrace,
    [Description("Unsafe_wave trace")]
    UnsafeReferenceWavelengthExtrapolation = Unsafe_WaveTrace,
    [Description(@"Unsafe_missing white certificate for Rfb")]
    RfbWithoutMaximumCertificate = Unsafe_MissingWhiteCertificateForRfb,
    [Description(@"Unsafe_missing white certificate")]
    InternalMaximumReferenceWithoutUpperReferenceStandard = Unsafe_MissingWhiteCertificate,
    [Description(@"Unsafe_general")]
    UnsafeNotUsedRangesNotZero = Unsafe_General,
    // Every flag, e.g. to clear all flags of each behaviour.
    ForEachBehaviour = 0xFFFFFFFF,
    All = ForEachBehaviour,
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

    // Names the compensation buffer uses for its steps (the hex value is in the name); Raw is the uncompensated step.
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    m0_NoCorrections = None,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    Raw = None,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RevisionPixelCompensated")]
    m2_RevisionPixel = RevisionPixelCompensated,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.3SCompensated")]
    m8_3SCompensation = Correction3S,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    m20_DarkSignalCompensation = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    m80_NonlinearityCorrect = Nonlinearity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DiffuseStraylight")]
    m200_StraylightDiffuseSuppress = StraylightDiffuse,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    m400_MatrixCompensation = Matrix,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.ExternalInfluence")]
    m800_ExternalInfluence = ExternalInfluence,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
    m2000_TemperatureCompensation = InternalDetectorTemperature,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.SpectralSensitivity")]
    m4000_SpectralSensitivityCompensation = SpectralSensitivity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalRate")]
    m8000_NettoSignalRate = NettoSignalRate,
    mFB0_UnsafeMask = 0x00000FB0,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Normalized")]
    m1000000_ScriptSpecific = Normalized,
    // Step groups CalculationSource asks for together; each takes a bit no compensation flag uses.
    Final = 0x00000001,
    CompensatingGeneral = 0x00000004,
    CompensatingResponsiveness = 0x00000040,
    CompensatingStraylightDiffuse = 0x00001000,

    // Steps a spectral measurement unit offers in this order (GetResultSteps compares them by
    // value): the module steps, the extrapolation of the sample's light setting and the flat-area
    // interpolation up to BestRange, then the wave trace, light normalization, Normalize and the
    // normalizations based on it.
    TimeStampSynchronization = 0x00000010,
    ExtendedInformation = 0x00000100,
    // The best range of the modules is what the interlinking of their spectra takes: the last of
    // the module steps.
    BestRange = Interlink,
    ExtrapolateLightSettingOfSampleMeasurement = 0x00020000,
    InterpolateFlatAreas = 0x00040000,
    MeasuringBeamStateEnvelope = 0x00080000,
    ReservedForFutore0 = 0x00800000,
    // The interlinking the reference measurement asks for (RequireInterlinkedMeasurement): the
    // merging of the spectrum sources marks the spectra it made with it.
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Interlink")]
    CompensationsWereApplied = Interlink,
    MeasurementVerification = 0x80000000,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.WavelengthShift")]
    ApplyWaveformLoadedFromIntensityCalibrationFile = WavelengthShift,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RelativePower")]
    NormalizationUsingLight = RelativePower,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Normalized")]
    Normalize = Normalized,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Black")]
    InfoNormalizeUsingMinimumReferenceAndDiffuse = Black,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.White")]
    InfoNormalizeUsingMaximumReference = White,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Rfb")]
    InfoNormalizeUsingDistanceMeasurement = RfbCorrected,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Distance")]
    InfoFlippedNormalizeUsingDistanceMeasurement = Distance,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.AdditionalCorrection")]
    LoadDarkReferenceFromMeasurementFile = AdditionalCorrection,
    BasicCompensations = RevisionPixelCompensated | Correction3S | NettoSignal | Nonlinearity,
    NormalizeAll = Normalized | Black | White,
    All_Without_Nonlinearity = AllAvailable & ~Nonlinearity,
    // Step key of the final module buffer: the module steps apply no wavelength correction.
    All_Without_Wavelength_Correction = mFB0_UnsafeMask,
    // Names callers use for the flags above.
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RevisionPixelCompensated")]
    RevisionPixelCompensation = RevisionPixelCompensated,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RevisionPixelCompensated")]
    DeadPixelLinearization = RevisionPixelCompensated,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.3SCompensated")]
    ThreeStepsCompensation = Correction3S,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.3SCompensated")]
    ThreeSCompensated = Correction3S,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    NettoSignalCompensated = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    AlwaysDarkCorrection = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    DarkCompensation = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    ApplyDarkCompensation = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    DarkMeasurement = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    CompDarkReference = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    SampleNettingRequired = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    NullIntegrationTime = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    LinearizationPixel = Nonlinearity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    NonlinearityCompensated = Nonlinearity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    SignalLinearization = Nonlinearity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    PhotometricGainLinearity = Nonlinearity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    ReferenceLinearization = Nonlinearity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DiffuseStraylight")]
    StraylightPixel = StraylightDiffuse,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DiffuseStraylight")]
    DiffuseStraylight = StraylightDiffuse,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DiffuseStraylight")]
    StraylightCompensation = StraylightDiffuse,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DiffuseStraylight")]
    SpectralStrayLightCompensation = StraylightDiffuse,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DiffuseStraylight")]
    StoerlichtAutomatic = StraylightDiffuse,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    MatrixCorrection = Matrix,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    DirectStraylight = Matrix,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    StraylightWithRef = Matrix,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    StraylightWithMaximum = Matrix,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    StoerlichtUseCalib = Matrix,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    ExtendedAdvancedStraylight = Matrix,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.ExternalInfluence")]
    ExternalInfluences = ExternalInfluence,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
    TemperatureCorrection = InternalDetectorTemperature,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.SpectralSensitivity")]
    InfoSpectralSensitivityCorrection = SpectralSensitivity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalRate")]
    SampleConvertToStandardRate = NettoSignalRate,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalRate")]
    CompDefaultDataWithMeasIntTime = NettoSignalRate,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Interlink")]
    SpectralProcessor = Interlink,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Interlink")]
    RequireInterlinkedMeasurement = Interlink,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.WavelengthShift")]
    WaveTrace = WavelengthShift,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.WavelengthShift")]
    WavelengthInterpolation = WavelengthShift,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.WavelengthShift")]
    InterpolatedWavelengthTraceCompensation = WavelengthShift,
    Interpolated = InterpolateFlatAreas,
    ReferenceInterpolation = InterpolateFlatAreas,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RelativePower")]
    RelativePowerValid = RelativePower,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RelativePower")]
    DividedError = RelativePower,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Normalized")]
    StandardCurveValid = Normalized,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Normalized")]
    SampleNormalizationByReferenceCertificate = Normalized,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Normalized")]
    ApplyProbeStateNormalization = Normalized,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Normalized")]
    CompRAbsorbanceAndNormalizeReflection = Normalized,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Normalized")]
    FromReference = Normalized,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Normalized")]
    Renormalisation2to4Factor = Normalized,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Black")]
    StandardCurveMinValid = Black,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Black")]
    MinimumReferenceCertificate = Black,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Black")]
    ApplyBlackSampleCopy = Black,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.White")]
    StandardCurveMaxValid = White,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.White")]
    ReferenceMaxValid = White,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.White")]
    MaximumReferenceCertificate = White,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.White")]
    ApplyWhiteCompensation = White,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Rfb")]
    Rfb = RfbCorrected,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Rfb")]
    RfbValid = RfbCorrected,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Rfb")]
    ReflectionFeedBack = RfbCorrected,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Rfb")]
    SpareLampDistanceCompensationV1 = RfbCorrected,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Distance")]
    DistanceCorrection = Distance,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Distance")]
    RfbDistanceCompensationValid = Distance,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Distance")]
    SpareLampDistanceCompensationV2 = Distance,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.AdditionalCorrection")]
    StepAdditionalCorrectionValid = AdditionalCorrection,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.AdditionalCorrection")]
    ReferenceCorrection1 = AdditionalCorrection,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    Dark = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Black")]
    CertificateMinimum = Black,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.White")]
    CertificateMaximum = White,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Distance")]
    DistanceCompensation = Distance,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Interlink")]
    Merge = Interlink,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Interlink")]
    SpectraMerged = Interlink,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Interlink")]
    AllMerge = Interlink,
    // Step key of the final module buffer, which holds no relative power, normalization or merge.
    AllMinusRelativePowerAndNormalizeAndMerge = mFB0_UnsafeMask,
    // Flags below this one are handled by the modules (see IsModuleSpecific).
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Interlink")]
    ModuleSpecificMask = Interlink,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    BeforeCompensation = None,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    Default = None,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    NothingModuleCompensation = None,
    // A reference measurement takes the module compensations as rates (which the flat-area
    // interpolation carries), so that the sources can be merged (interlinked) as the referencing asks.
    ReferenceMeasurement = BasicCompensations | NettoSignalRate | InterpolateFlatAreas,
    RequestedForReferenceInCalculation = BasicCompensations,
    // Names the test programs use for the flags above.
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.RevisionPixelCompensated")]
    RevisionPixel = RevisionPixelCompensated,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.3SCompensated")]
    ThreeSensitivity = Correction3S,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    ADCOffset = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    DarkCurrent = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NettoSignalCompensated")]
    FastSequentialDarkCompensation = NettoSignal,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    NonLinearity = Nonlinearity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    NonLinearityCorrection = Nonlinearity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    UseLinearization = Nonlinearity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.NonlinearityCompensated")]
    TemperatureTableNL = Nonlinearity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DiffuseStraylight")]
    StrayLight = StraylightDiffuse,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    DirectedStraylightCompensation = Matrix,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    SlitFunction = Matrix,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.DirectStraylight")]
    UseSpectralResolution = Matrix,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.ExternalInfluence")]
    AmbientLight = ExternalInfluence,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.ExternalInfluence")]
    EnvironmentalTemperature = ExternalInfluence,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
    ModuleTemperatureDependency = InternalDetectorTemperature,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
    TemperatureCompensation = InternalDetectorTemperature,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
    TemperatureTable = InternalDetectorTemperature,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
    Temperature_Sensor_Based = InternalDetectorTemperature,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
    HeatUpCompensation = InternalDetectorTemperature,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
    SelfHeating = InternalDetectorTemperature,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.InternalDetectorTemperature")]
    PreampTemp = InternalDetectorTemperature,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.SpectralSensitivity")]
    SpectralResponse = SpectralSensitivity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.SpectralSensitivity")]
    UseNormalizePixelSensitivity = SpectralSensitivity,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.WavelengthShift")]
    Wavetrace = WavelengthShift,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.Distance")]
    LampPosition = Distance,
    GeneralCompensation = CompensatingGeneral,
    NormalSetting = BasicCompensations,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.AllAvailable")]
    AllWithNLS = AllAvailable,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.AllAvailable")]
    ExtendedAll = AllAvailable,
    // The production data snapshot takes every available compensation.
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.AllAvailable")]
    DataSnapshotProd = AllAvailable,
    // Measurement settings the programs pass along with compensations; they request none.
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    Average = None,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    Sample = None,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    Scan = None,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    Module = None,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    Regular = None,
    [LocalizedDescription("CALREFEN.Common.ModuleCompensationFlags.None")]
    UseKinetics = None,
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
    // All matches every channel type in a filter; Unknown names Unspecified.
    All,
    TransmissionReflectance,
    Sample,
    [LocalizedDescription("Unspecified")]
    Unknown = Unspecified,
    [LocalizedDescription("Unspecified")]
    NotDefined = Unspecified,
    // The single beam is the transmission sample beam: the reference result maps take the
    // transmission sources of a single, double and triple beam unit under this name.
    [LocalizedDescription("Transmission")]
    SingleBeam = Transmission,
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
    // Names callers use for the members above. The bypass is the reference (internal) channel.
    [LocalizedDescription("Transmission")]
    TRANSMISSION = Transmission,
    [LocalizedDescription("Transmission")]
    TransmissionSample = Transmission,
    [LocalizedDescription("Transmission")]
    EmitterTransmission = Transmission,
    [LocalizedDescription("Transmission")]
    AbsorptionStandard = Transmission,
    [LocalizedDescription("Reflection")]
    REFLECTION = Reflection,
    [LocalizedDescription("Reflection")]
    Reflectance = Reflection,
    [LocalizedDescription("Reflection")]
    ReflectionSample = Reflection,
    [LocalizedDescription("Reflection")]
    EmitterReflection = Reflection,
    [LocalizedDescription("Reflection")]
    EmissionStandard = Reflection,
    [LocalizedDescription("Bypass")]
    BYPASS = Bypass,
    [LocalizedDescription("Bypass")]
    Reference = Bypass,
    [LocalizedDescription("Bypass")]
    REFERENCE = Bypass,
    [LocalizedDescription("Bypass")]
    Internal = Bypass,
    [LocalizedDescription("Bypass")]
    InternalReference = Bypass,
    [LocalizedDescription("Bypass")]
    TransmissionReference = Bypass,
    [LocalizedDescription("Bypass")]
    BypassedReference = Bypass,
    [LocalizedDescription("Bypass")]
    CloneForBypass = Bypass,
    [LocalizedDescription("Bypass")]
    MultipleReference = Bypass,
    // The sample source that the reference switch (SwitchExternalMinAndMaxRefForTransmission) applies to.
    [LocalizedDescription("Transmission")]
    SampleWithReference = Transmission,
    [LocalizedDescription("Emission")]
    EMISSION = Emission,
    SAMPLE = Sample,
    Measurement = Sample,
    [LocalizedDescription("Reflection")]
    ReflectanceSample = Reflection,
    Measuring = Sample,
    Any = All,
    Both = TransmissionReflectance,
    Transflectance = TransmissionReflectance,
    ReflectionTransmission = TransmissionReflectance,
    [LocalizedDescription("Unspecified")]
    Undef = Unspecified,
    [LocalizedDescription("Unspecified")]
    Undefined = Unspecified,
    [LocalizedDescription("Unspecified")]
    NotSpecified = Unspecified,
    [LocalizedDescription("Unspecified")]
    None = Unspecified,
    [LocalizedDescription("Unspecified")]
    Default = Unspecified,
    // Names the test programs use for the members above.
    [LocalizedDescription("Transmission")]
    _Transmittance = Transmission,
    _Sample = Sample,
    SampleMeasurement = Sample,
    HDSampleMeasurement = Sample,
    [LocalizedDescription("Bypass")]
    _Reference = Bypass,
    [LocalizedDescription("Bypass")]
    ReferenceMeasurement = Bypass,
    SingleSpectralChannel = SingleBeam,
    // Names the MCS600 devices use for the members above.
    [LocalizedDescription("Transmission")]
    T = Transmission,
    [LocalizedDescription("Reflection")]
    R = Reflection,
    SampleA = Sample,
    Measure = Sample,
    [LocalizedDescription("Bypass")]
    Reference1 = Bypass,
    [LocalizedDescription("Bypass")]
    B1 = Bypass,
    [LocalizedDescription("Bypass")]
    SampleBypass = Bypass,
    Sb = SingleBeam,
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
