/*
 * Defines the fixed string names used to identify device settings, grouped by the kind of hardware
 * or setting they belong to: devices, triggers, measure and spectral channels, lamps, mux,
 * modules, digital I/O, slots, calibration data and profiles. The class holds no state and has no
 * methods, so there is no call order to follow. Each member is a C# const, which means its value
 * is copied into every assembly that references it at compile time; changing a value therefore
 * only takes effect in callers that are rebuilt. The string value is what identifies a setting, so
 * a member can be renamed freely, but a changed value becomes a different name.
 */
using System.Diagnostics.CodeAnalysis;

namespace CALREFEN.Common.Constants
{
    /// <summary>
    /// Static, so it cannot be instantiated; it serves only as a namespace for constants. Values
    /// mix lowercase and PascalCase even inside one group, so always reference the member instead
    /// of retyping the literal.
    /// </summary>
    public static class DeviceParameter
    {
        // devices
        public const string SlotIndex = "slotindex";
        /// <summary>
        /// DeviceIndex is PascalCase while its neighbours "slotindex" and "hasbypass" are
        /// lowercase; keep each value exactly as written.
        /// </summary>
        public const string DeviceIndex = "DeviceIndex";
        public const string HasBypass = "hasbypass";
        // triggers
        public const string HardwareTriggerAvailable = "HardwareTriggerAvailable";
        public const string HardwareTriggerEnabled = "HardwareTriggerEnabled";
        public const string TriggerMode = "TriggerMode";
        // measure channel        
        public const string CompensationsToBeDone = "CompensationsToBeDone";
        /// <summary>
        /// The four compensation names come in two pairs, ToBeDone and ToDeliver, and each pair has
        /// a variant ending in "ForReferences"; all four are distinct names.
        /// </summary>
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
        /// <summary>
        /// The value is spelled "CycleIntervallMs", with a double l, unlike the member name. Any
        /// stored or external name must match this value, not the member name.
        /// </summary>
        public const string CycleIntervalMs = "CycleIntervallMs";
        public const string MeasurementDelayMs = "MeasurementDelayMs";
        public const string IgnoresMinimumReferenceForNormalization = "IgnoresMinimumReferenceForNormalization";
        public const string OperationBehaviour = "OperationBehaviour";
        /// <summary>
        /// OperationBehaviour and OperationBehaviourEnum are two separate names; one does not stand
        /// in for the other.
        /// </summary>
        public const string OperationBehaviourEnum = "OperationBehaviourEnum";
        // spectral channel
        public const string SpectralType = "SpectralType";
        public const string Smooth = "Smooth";
        // lamps
        public const string Lamps = "lamps";
        // mux
        public const string Muxs = "mux";
        // module
        public const string ModuleIndex = "moduleindex";
        public const string IntegrationTimeMs = "IntegrationTimeMs";
        public const string AutoIntegrationTimeLevel = "AutoIntegrationTimeLevel";
        public const string Average = "Average";
        public const string FlashNumb = "FlashNumb";
        public const string ModuleSerial = "ModuleSerial";
        public const string PixelNumb = "PixelNumb";
        public const string WavelengthArray = "WavelengthArray";
        public const string ADCMin = "ADCMin";
        public const string ADCMax = "ADCMax";
        public const string ResultRows = "ResultRows";
        public const string ReversedOrder = "ReversedOrder";
        /// <summary>
        /// In this member and in DarkCompensation, NonLinearityCompensation and
        /// StrayLightCompensation, the member says "Compensation" but the value says "Correction";
        /// the value is what counts.
        /// </summary>
        public const string RevisionPixelCompensation = "RevisionPixelCorrection";
        public const string DarkCompensation = "DarkCorrection";
        public const string NonLinearityCompensation = "NonLinearityCorrection";
        public const string Temperature = "Temperature";
        /// <summary>
        /// MaxLambda and MinLambda map to the lowercase "wavelengthmax" and "wavelengthmin", which
        /// are separate from StartLambda, EndLambda and WavelengthArray.
        /// </summary>
        public const string MaxLambda = "wavelengthmax";
        public const string MinLambda = "wavelengthmin";
        public const string StrayLightCompensation = "StrayLightCorrection";
        public const string ProvideTemperatureAsResult = "ProvideTemperatureAsResult";
        public const string CompensationInfoFile = "CompensationInfoFile";
        public const string CompensationInfoOnDevice = "CompensationInfoOnDevice";
        public const string SpectralSensitivityInfoFile = "SpectralSensitivityInfoFile";
        public const string SpectralSensitivityInfoOnDevice = "SpectralSensitivityInfoOnDevice";
        /// <summary>
        /// The eleven CompensationInfoFile variants are each written as the base name, an
        /// underscore, then a channel kind and range such as "TransmissionNir" or "BypassUnknown".
        /// They are full literals, so a lookup has to use the whole string.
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
        /// The member is named DirectedStraylightInfoFile, but its value is
        /// "CompensationMatrixFile". Its seven underscore variants that follow do start with
        /// "DirectedStraylightInfoFile_", and unlike the compensation files there are no Bypass
        /// variants.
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
        public const string GarmerioModuleUsage = "GarmerioModuleUsage";
        /// <summary>
        /// UseCompensationStoredOnDevice is a name of its own, separate from
        /// CompensationInfoOnDevice and the other OnDevice names.
        /// </summary>
        public const string UseCompensationStoredOnDevice = "UseCompensationStoredOnDevice";
        public const string SpectralRange = "SpectralRange";
        public const string InvertValueOrder = "InvertValueOrder";
        public const string CalculationCorrectionMode = "CalculationCorrectionMode";
        public const string HighAccuracy = "HighAccuracy";
        // lamps
        public const string LampIsMeasuringBeamOpen = "ismeasuringbeamopen";
        /// <summary>
        /// LampSwitchExtendedDelay is PascalCase, while the switch-on and switch-off delay names
        /// below it are lowercase.
        /// </summary>
        public const string LampSwitchExtendedDelay = "LampSwitchExtendedDelay";
        public const string LampSwitchOnDelay = "lampswitchondelay";
        public const string LampSwitchOffDelay = "lampswitchoffdelay";
        public const string LampHasShutter = "hasshutter";
        public const string ShutterOpenDelay = "shutteropendelay";
        public const string ShutterCloseDelay = "shutterclosedelay";
        public const string DeviceSwitchingTimeMs = "DeviceSwitchingTimeMs";
        /// <summary>
        /// The value "initopensmeasuringbeam" does not follow the member name.
        /// DefaultMeasuringBeamState is a separate name next to it, so the two must not be mixed
        /// up.
        /// </summary>
        public const string LampDefaultIsMeasuringBeamOpen = "initopensmeasuringbeam";
        public const string DefaultMeasuringBeamState = "DefaultMeasuringBeamState";
        public const string LampIsFlash = "isflash";
        public const string LampIsSwitchable = "isswitchable";
        public const string FlashInMs = "FlashInMs";
        public const string FlashPolarity = "FlashPolarity";
        public const string InvertSwitchingBehaviour = "InvertSwitchingBehaviour";
        public const string LampFilter = "filter";
        /// <summary>
        /// LampHwType sits beside five names that add a suffix to it (Cen, 600, Garmerio, Flash600,
        /// Manual); each of the six is a distinct string.
        /// </summary>
        public const string LampHwType = "LampHwType";
        public const string LampHwTypeCen = "LampHwTypeCen";
        public const string LampHwType600 = "LampHwType600";
        public const string LampHwTypeGarmerio = "LampHwTypeGarmerio";
        public const string LampHwTypeFlash600 = "LampHwTypeFlash600";
        public const string LampHwTypeManual = "LampHwTypeManual";
        // mux
        public const string MuxIndex = "muxindex";
        public const string MuxChannelCount = "channelcount";
        /// <summary>
        /// Several mux values leave out the "Mux" prefix: "DarkChannel", "channelcount",
        /// "switchdelay", "ResetDelay" and "candark". Only the values are matched, not the member
        /// names.
        /// </summary>
        public const string MuxDarkChannel = "DarkChannel";        
        public const string MuxComPort = "MuxComPort";
        public const string MuxBaudRate = "MuxBaudRate";
        public const string MuxSwitchDelay = "switchdelay";
        public const string MuxResetDelay = "ResetDelay";
        public const string MuxCanDark = "candark";
        /// <summary>
        /// There are four numbered channel names, MuxCh1 through MuxCh4; their values equal their
        /// member names.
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
        /// <summary>
        /// The White and Black groups each have the same five suffixes: OutputBitMask,
        /// InputBitMask, InvertInput, InvertOutput and SwitchTimeoutMs. Mux has only the last
        /// three, as MuxInvertInput, MuxInvertOutput and MuxSwitchTimeoutMs.
        /// </summary>
        public const string WhiteOutputBitMask = "WhiteOutputBitMask";
        public const string WhiteInputBitMask = "WhiteInputBitMask";
        public const string WhiteInvertInput = "WhiteInvertInput";
        public const string WhiteInvertOutput = "WhiteInvertOutput";
        public const string WhiteSwitchTimeoutMs = "WhiteSwitchTimeoutMs";
        public const string BlackOutputBitMask = "BlackOutputBitMask";
        public const string BlackInputBitMask = "BlackInputBitMask";
        public const string BlackInvertInput = "BlackInvertInput";
        public const string BlackInvertOutput = "BlackInvertOutput";
        public const string BlackSwitchTimeoutMs = "BlackSwitchTimeoutMs";
        // Digital IOport
        public const string DioBitArrayLength = "bitarraylength";
        /// <summary>
        /// The value is spelled "iswriteable", with an e, while the member is DioIsWritable; match
        /// the value.
        /// </summary>
        public const string DioIsWritable = "iswriteable";
        public const string UseValuesOfDigitalOut = "UseValuesOfDigitalOut";
        // Slot
        public const string SlotCount = "slotcount";
        // Corona Plus
        public const string CoronaPlusType = "coronaplustype";
        // Calibration Hardware
        public const string Calib_ModuleSerial = "Calib_ModuleSerial";
        /// <summary>
        /// For every Calib_ name, the value is identical to the member name, including the "Calib_"
        /// prefix.
        /// </summary>
        public const string Calib_ModuleType = "Calib_ModuleType";
        public const string Calib_C_Coefficients = "Calib_C_Coefficients";
        public const string Calib_IntegrationTimeMinMs = "Calib_IntegrationTimeMinMs";
        public const string Calib_IntegrationTimeMaxMs = "Calib_IntegrationTimeMaxMs";
        public const string Calib_AverageMin = "Calib_AverageMin";
        public const string Calib_AverageMax = "Calib_AverageMax";
        public const string Calib_PixelNumb = "Calib_PixelNumb";
        public const string Calib_ADCMax = "Calib_ADCMax";
        public const string Calib_SerialNo = "Calib_SerialNo";
        public const string Calib_IdentChipNo = "Calib_IdentChipNo";
        public const string Calib_SpectrumOffset = "Calib_SpectrumOffset";
        public const string Calib_SpectrumFactor = "Calib_SpectrumFactor";
        public const string Calib_CalibrationDate = "Calib_CalibrationDate";
        public const string Calib_ManufactureDate = "Calib_ManufactureDate";
        public const string Calib_ModuleCompensationsGeneral = "Calib_ModuleCompensationsGeneral";
        public const string Calib_ModuleSpectralSensitivity = "Calib_ModuleSpectralSensitivity";
        public const string Calib_ModuleCompensationsMatrix = "Calib_ModuleCompensationsMatrix";
        public const string Calib_DeviceProfile = "Calib_DeviceProfile";
        public const string Calib_ElectronicBoardNumber = "Calib_ElectronicBoardNumber";
        // profiles
        public const string ActiveProfile = "ActiveProfile";
        /// <summary>
        /// UseNewestReferences shares the profiles group with ActiveProfile, but it is a separate
        /// name.
        /// </summary>
        public const string UseNewestReferences = "UseNewestReferences";
    }
}
