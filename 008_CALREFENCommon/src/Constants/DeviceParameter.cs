/*
 * Holds the text keys of device parameters as string constants, grouped by area: device and module
 * settings, compensation and straylight info files, software options, lamps, multiplexers, white
 * and black references, digital I/O, slot count and module calibration data. The class has no
 * state and no methods, so nothing here runs or needs an order of calls; callers name a member
 * instead of writing the key text. Each member's value, not its name, is the key, and in many
 * members the two differ in casing or wording.
 */
using System.Xml.Serialization;
using CALREFEN.Babel;

namespace CALREFEN.Common.Constants
{
  using CALREFEN.Common.Data;
  using CALREFEN.Common.Reflection;

  /// <summary>
  /// Every member is const, so C# copies its text into each assembly compiled against this class. A
  /// changed value reaches another assembly only once that assembly is rebuilt, and key text
  /// already written elsewhere under the old value no longer equals the new one.
  /// </summary>
  public static class DeviceParameter
  {
    /// <summary>
    /// The values mix their casing: SlotIndex is "slotindex" and HasBypass is "hasbypass", while
    /// DeviceIndex is "DeviceIndex". Because the exact text is the key, a new member copies the
    /// spelling its counterpart expects rather than the casing of its own name.
    /// </summary>
    public const string SlotIndex = "slotindex";
    public const string DeviceIndex = "DeviceIndex";
    public const string HasBypass = "hasbypass";
    public const string DeviceSerial = "DeviceSerial";
    public const string HardwareTriggerAvailable = "HardwareTriggerAvailable";
    public const string HardwareTriggerEnabled = "HardwareTriggerEnabled";
    public const string TriggerMode = "TriggerMode";
    public const string CompensationsToBeDone = "CompensationsToBeDone";
    public const string CompensationsToBeDoneForReferences = "CompensationsToBeDoneForReferences";
    public const string CompensationsToDeliver = "CompensationsToDeliver";
    public const string CompensationsToDeliverForReferences = "CompensationsToDeliverForReferences";
    public const string MergePosition = "MergePosition";
    public const string UseNettoSignalRate = "UseNettoSignalRate";
    public const string MeasChannelResultType = "MeasChannelResultType";
    public const string UseRfbCompensation = "UseRfbCompensation";
    public const string StartLambda = "StartLambda";
    public const string EndLambda = "EndLambda";
    public const string InterpolationWidth = "InterpolationWidth";
    public const string InterpolationMethod = "InterpolationMethod";
    public const string CycleCount = "CycleCount";
    public const string StreamIsAcceleratedByHw = "StreamIsAcceleratedByHw";
    public const string CycleIntervalMs = "CycleIntervallMs"; //Note: `Intervall` is a typo and must be preserved for compatibility
    public const string MeasurementDelayMs = "MeasurementDelayMs";
    public const string IgnoresMinimumReferenceForNormalization = "IgnoresMinimumReferenceForNormalization";
    public const string TransferMode = "TransferMode";
    public const string OperationBehaviour = "OperationBehaviour";
    /// <summary>
    /// OperationBehaviour and OperationBehaviourEnum are two separate keys whose values differ only
    /// by the "Enum" suffix; neither stands in for the other.
    /// </summary>
    public const string OperationBehaviourEnum = "OperationBehaviourEnum";
    public const string SpectralType = "SpectralType";
    public const string Smooth = "Smooth";
    /// <summary>
    /// Lamps and Muxs hold "lamps" and "mux": both member names are plural, but only the lamp key's
    /// text is.
    /// </summary>
    public const string Lamps = "lamps";
    public const string Muxs = "mux";
    public const string ModuleIndex = "moduleindex";
    public const string IntegrationTimeMs = "IntegrationTimeMs";
    public const string AutoIntegrationTimeLevel = "AutoIntegrationTimeLevel";
    public const string Average = "Average";
    public const string FlashNumb = "FlashNumb";
    public const string ModuleSerial = "ModuleSerial";
    public const string PixelNumb = "PixelNumb";
    public const string WavelengthArray = "WavelengthArray";
    public const string CheckWavelengthOrig = "CheckWavelengthOrig";
    public const string CheckWavelengthToleranceOrig = "CheckWavelengthToleranceOrig";
    public const string CheckWavelengthCurrent = "CheckWavelengthCurrent";
    public const string ADCMin = "ADCMin";
    public const string ADCMax = "ADCMax";
    public const string ResultRows = "ResultRows";
    public const string ReversedOrder = "ReversedOrder";
    /// <summary>
    /// These three members, with StrayLightCompensation below, say Compensation in their names but
    /// hold Correction in their values. A search for the key text "DarkCompensation" therefore
    /// finds nothing; the key is "DarkCorrection".
    /// </summary>
    public const string RevisionPixelCompensation = "RevisionPixelCorrection";
    public const string DarkCompensation = "DarkCorrection";
    public const string NonLinearityCompensation = "NonLinearityCorrection";
    public const string Temperature = "Temperature";
    /// <summary>
    /// MaxLambda and MinLambda hold the lowercase "wavelengthmax" and "wavelengthmin", unlike
    /// StartLambda and EndLambda, whose values equal their names.
    /// </summary>
    public const string MaxLambda = "wavelengthmax";
    public const string MinLambda = "wavelengthmin";
    public const string StrayLightCompensation = "StrayLightCorrection";
    public const string ProvideTemperatureAsResult = "ProvideTemperatureAsResult";
    
    /* Parameters which point to a compensation info file or are stored on device */
    public const string CompensationInfoFile = "CompensationInfoFile";
    /// <summary>
    /// The OnDevice keys match info-file keys by name: CompensationInfoOnDevice with
    /// CompensationInfoFile, SpectralSensitivityInfoOnDevice with SpectralSensitivityInfoFile, and
    /// DirectedStraylightInfoOnDevice with DirectedStraylightInfoFile.
    /// </summary>
    public const string CompensationInfoOnDevice = "CompensationInfoOnDevice";
    public const string SpectralSensitivityInfoFile = "SpectralSensitivityInfoFile";
    public const string SpectralSensitivityInfoOnDevice = "SpectralSensitivityInfoOnDevice";
    /// <summary>
    /// Per-channel variants append an underscore, the channel and the range to the base value, e.g.
    /// "CompensationInfoFile" + "_TransmissionNir". The compensation set has eleven variants:
    /// Transmission, Reflection and Bypass with Nir, Vis and Uv each, plus SampleUnknown and
    /// BypassUnknown.
    /// </summary>
    public const string CompensationInfoFileTransmissionNir = "CompensationInfoFile_TransmissionNir";
    public const string CompensationInfoFileTransmissionVis = "CompensationInfoFile_TransmissionVis";
    public const string CompensationInfoFileTransmissionUv = "CompensationInfoFile_TransmissionUv";
    public const string CompensationInfoFileReflectionNir = "CompensationInfoFile_ReflectionNir";
    public const string CompensationInfoFileReflectionVis = "CompensationInfoFile_ReflectionVis";
    public const string CompensationInfoFileReflectionUv = "CompensationInfoFile_ReflectionUv";
    public const string CompensationInfoFileSampleUnknown = "CompensationInfoFile_SampleUnknown";
    public const string CompensationInfoFileBypassNir = "CompensationInfoFile_BypassNir";
    public const string CompensationInfoFileBypassVis = "CompensationInfoFile_BypassVis";
    public const string CompensationInfoFileBypassUv = "CompensationInfoFile_BypassUv";
    public const string CompensationInfoFileBypassUnknown = "CompensationInfoFile_BypassUnknown";
    /// <summary>
    /// DirectedStraylightInfoFile holds "CompensationMatrixFile", not the
    /// "DirectedStraylightInfoFile" stem that its seven per-channel variants below start with, so
    /// the base key and its variants cannot be built from one prefix. The straylight set has no
    /// Bypass variants.
    /// </summary>
    public const string DirectedStraylightInfoFile = "CompensationMatrixFile";
    public const string DirectedStraylightInfoOnDevice = "DirectedStraylightInfoOnDevice";
    public const string DirectedStraylightInfoFileTransmissionNir = "DirectedStraylightInfoFile_TransmissionNir";
    public const string DirectedStraylightInfoFileTransmissionVis = "DirectedStraylightInfoFile_TransmissionVis";
    public const string DirectedStraylightInfoFileTransmissionUv = "DirectedStraylightInfoFile_TransmissionUv";
    public const string DirectedStraylightInfoFileReflectionNir = "DirectedStraylightInfoFile_ReflectionNir";
    public const string DirectedStraylightInfoFileReflectionVis = "DirectedStraylightInfoFile_ReflectionVis";
    public const string DirectedStraylightInfoFileReflectionUv = "DirectedStraylightInfoFile_ReflectionUv";
    public const string DirectedStraylightInfoFileSampleUnknown = "DirectedStraylightInfoFile_SampleUnknown";

    /* Software parameters */
    public const string GarmerioModuleUsage = "GarmerioModuleUsage";
    public const string UseCompensationStoredOnDevice = "UseCompensationStoredOnDevice"; 
    public const string SpectralRange = "SpectralRange";
    public const string InvertValueOrder = "InvertValueOrder";
    public const string CalculationCorrectionMode = "CalculationCorrectionMode";
    public const string HighAccuracy = "HighAccuracy";

    /* Lamp specific parameters */
    public const string LampIsMeasuringBeamOpen = "ismeasuringbeamopen";
    public const string LampSwitchExtendedDelay = "LampSwitchExtendedDelay";
    /// <summary>
    /// The lamp switching and shutter delay keys are lowercase ("lampswitchondelay",
    /// "shutteropendelay"), while LampSwitchExtendedDelay and the device switching-time keys keep
    /// PascalCase.
    /// </summary>
    public const string LampSwitchOnDelay = "lampswitchondelay";
    public const string LampSwitchOffDelay = "lampswitchoffdelay";
    /// <summary>
    /// LampIsMeasuringBeamOpen, LampHasShutter, LampIsFlash, LampIsSwitchable and LampFilter drop
    /// the Lamp prefix in their values: "ismeasuringbeamopen", "hasshutter", "isflash",
    /// "isswitchable" and "filter".
    /// </summary>
    public const string LampHasShutter = "hasshutter";
    public const string ShutterOpenDelay = "shutteropendelay";
    public const string ShutterCloseDelay = "shutterclosedelay";
    /// <summary>
    /// This value lacks the "On" of the member name ("DeviceSwitchingTimeMs"), whereas
    /// DeviceSwitchingOffTimeMs holds "DeviceSwitchingOffTimeMs".
    /// </summary>
    public const string DeviceSwitchingOnTimeMs = "DeviceSwitchingTimeMs";
    public const string DeviceSwitchingOffTimeMs = "DeviceSwitchingOffTimeMs";
    /// <summary>
    /// LampDefaultIsMeasuringBeamOpen ("initopensmeasuringbeam") and DefaultMeasuringBeamState are
    /// two distinct keys; the value of the first shares no wording with its name.
    /// </summary>
    public const string LampDefaultIsMeasuringBeamOpen = "initopensmeasuringbeam";
    public const string DefaultMeasuringBeamState = "DefaultMeasuringBeamState";
    public const string LampIsFlash = "isflash";
    public const string LampIsSwitchable = "isswitchable";
    public const string FlashInMs = "FlashInMs";
    public const string FlashPolarity = "FlashPolarity";
    public const string InvertSwitchingBehaviour = "InvertSwitchingBehaviour";
    public const string LampFilter = "filter";
    public const string LampHwType = "LampHwType";
    public const string LampHwTypeCen = "LampHwTypeCen";
    public const string LampHwType600 = "LampHwType600";
    public const string LampHwTypeGarmerio = "LampHwTypeGarmerio";
    public const string LampHwTypeFlash600 = "LampHwTypeFlash600";
    public const string LampHwTypeManual = "LampHwTypeManual";

    /* MUX specific params */
    public const string MuxIndex = "muxindex";
    /// <summary>
    /// Only some multiplexer keys carry the Mux prefix in their text. MuxChannelCount,
    /// MuxSwitchDelay and MuxCanDark are "channelcount", "switchdelay" and "candark", and
    /// MuxDarkChannel and MuxResetDelay are "DarkChannel" and "ResetDelay". MuxComPort, MuxBaudRate
    /// and the keys from MuxCh1 on keep the prefix, except UsedOutputBits.
    /// </summary>
    public const string MuxChannelCount = "channelcount";
    public const string MuxDarkChannel = "DarkChannel";
    public const string MuxComPort = "MuxComPort";
    public const string MuxBaudRate = "MuxBaudRate";
    public const string MuxSwitchDelay = "switchdelay";
    public const string MuxResetDelay = "ResetDelay";
    public const string MuxCanDark = "candark";
    /// <summary>
    /// Channel keys run from MuxCh1 to MuxCh4; a further channel needs a new member.
    /// </summary>
    public const string MuxCh1 = "MuxCh1";
    public const string MuxCh2 = "MuxCh2";
    public const string MuxCh3 = "MuxCh3";
    public const string MuxCh4 = "MuxCh4";
    public const string UsedOutputBits = "UsedOutputBits";
    public const string MuxDefault = "MuxDefault";
    public const string MuxPosReached = "MuxPosReached";
    public const string MuxInvertInput = "MuxInvertInput";
    public const string MuxInvertOutput = "MuxInvertOutput";
    public const string MuxSwitchTimeoutMs = "MuxSwitchTimeoutMs";
    public const string MuxCheckInput = "MuxCheckInput";

    /* White reference specific params */
    public const string WhiteOutputBitMask = "WhiteOutputBitMask";
    /// <summary>
    /// The white and black reference groups mirror each other with five keys each: output bit mask,
    /// input bit mask, input inversion, output inversion and a switch timeout. These match the
    /// shape of the MuxInvertInput, MuxInvertOutput and MuxSwitchTimeoutMs keys.
    /// </summary>
    public const string WhiteInputBitMask = "WhiteInputBitMask";
    public const string WhiteInvertInput = "WhiteInvertInput";
    public const string WhiteInvertOutput = "WhiteInvertOutput";
    public const string WhiteSwitchTimeoutMs = "WhiteSwitchTimeoutMs";

    /* Black reference specific params */
    public const string BlackOutputBitMask = "BlackOutputBitMask";
    public const string BlackInputBitMask = "BlackInputBitMask";
    public const string BlackInvertInput = "BlackInvertInput";
    public const string BlackInvertOutput = "BlackInvertOutput";
    public const string BlackSwitchTimeoutMs = "BlackSwitchTimeoutMs";

    /* OFR specific params */
    public const string OfrSerial = "OfrSerial";

    /* DIO specific params */
    public const string DioBitArrayLength = "bitarraylength";
    /// <summary>
    /// The value is spelled "iswriteable", unlike the member name, and "bitarraylength" above is
    /// lowercase; match the value, not the name.
    /// </summary>
    public const string DioIsWritable = "iswriteable";
    public const string UseValuesOfDigitalOut = "UseValuesOfDigitalOut";

    /* Corona/Plus specific params */
    public const string SlotCount = "slotcount";
    public const string CoronaPlusType = "coronaplustype";

    /* Module calibration data parameters */
    public const string Calib_ModuleSerial = "Calib_ModuleSerial";
    /// <summary>
    /// The calibration keys repeat their member name as text, each with the Calib_ prefix;
    /// ActiveProfile and UseNewestReferences sit among them without it.
    /// </summary>
    public const string Calib_ModuleType = "Calib_ModuleType";
    public const string Calib_CoronaPlusType = "Calib_CoronaPlusType";
    public const string Calib_C_Coefficients = "Calib_C_Coefficients";
    public const string Calib_IntegrationTimeMinMs = "Calib_IntegrationTimeMinMs";
    public const string Calib_IntegrationTimeMaxMs = "Calib_IntegrationTimeMaxMs";
    public const string Calib_AverageMin = "Calib_AverageMin";
    public const string Calib_AverageMax = "Calib_AverageMax";
    public const string Calib_PixelNumb = "Calib_PixelNumb";
    public const string Calib_PhysicalRows = "Calib_PhysicalRows";
    public const string Calib_ADCMax = "Calib_ADCMax";
    public const string Calib_SerialNo = "Calib_SerialNo";
    public const string Calib_SpectrumOffset = "Calib_SpectrumOffset";
    public const string Calib_SpectrumFactor = "Calib_SpectrumFactor";
    public const string Calib_CalibrationDate = "Calib_CalibrationDate";
    public const string Calib_ManufactureDate = "Calib_ManufactureDate";
    public const string Calib_ModuleCompensationsGeneral = "Calib_ModuleCompensationsGeneral";
    public const string Calib_ModuleSpectralSensitivity = "Calib_ModuleSpectralSensitivity";
    public const string Calib_ModuleCompensationsMatrix = "Calib_ModuleCompensationsMatrix";
    public const string Calib_DeviceProfile = "Calib_DeviceProfile";
    public const string Calib_ElectronicBoardNumber = "Calib_ElectronicBoardNumber";
    public const string ActiveProfile = "ActiveProfile";
    public const string UseNewestReferences = "UseNewestReferences";
    public const string Calib_Lcs_ManufactoringDateModule = "Calib_Lcs_ManufactoringDateModule";
    public const string Calib_Lcs_ProductNumberModule = "Calib_Lcs_ProductNumberModule";
    public const string Calib_Lcs_ProductNumberSensorboard = "Calib_Lcs_ProductNumberSensorboard";
    public const string Calib_Lcs_HwRevisionSensorboard = "Calib_Lcs_HwRevisionSensorboard";
    public const string Calib_Lcs_ManufactoringDateSensorboard = "Calib_Lcs_ManufactoringDateSensorboard";
    public const string Calib_Lcs_HwRevisionModule = "Calib_Lcs_HwRevisionModule";
  }
}
