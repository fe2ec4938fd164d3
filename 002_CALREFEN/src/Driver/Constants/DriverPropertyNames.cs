/*
 * Holds the string keys that drivers use as property names, grouped by hardware area. Most entries
 * are const, so their literal values are copied into each referencing assembly at compile time,
 * and a changed value takes effect there only after a rebuild. The few static fields are read at
 * run time instead and can be reassigned.
 */
namespace CALREFEN.Driver.Constants
{
    /// <summary>
    /// All property names used by drivers.
    /// </summary>
    public class DriverPropertyNames
    {
        /// <summary>
        /// Not const because its value comes from a resource property, evaluated when the class is
        /// first used. It therefore cannot appear in attribute arguments or switch case labels,
        /// unlike the constants below.
        /// </summary>
        public static string Name = CALREFEN.Properties.CommonResources.Name;

        /// <summary>
        /// Values keep their exact casing, which is mixed across the class ("guid", "subnetMask",
        /// "Gateway"), so any case-sensitive lookup has to match each spelling as written.
        /// </summary>
        public const string UniqueID = "guid";
        public const string Help = "help";
        public const string HardwareID = "hardwareid";
        public const string SubnetMask = "subnetMask";
        public const string Gateway = "Gateway";
        public const string Dhcp = "dhcp";
        public const string Version = "version";

        /// <summary>
        /// Spelling here is irregular ("numeric-out" is singular while the others are plural, and
        /// some use hyphens), so each key must be taken from its constant rather than built from a
        /// pattern.
        /// </summary>
        public const string MeasChannels = "measchannels";
        public const string DigInChannels = "digital-ins";
        public const string DigOutChannels = "digital-outs";
        public const string NumOutChannels = "numeric-out";
        public const string NumInChannels = "numeric-ins";
        public const string TextOutChannels = "text-outs";
        public const string TextInChannels = "text-ins";

        public const string IPAddress = "ipaddress";

        /// <summary>
        /// DeviceAddress and IPAddressSB are separate keys with different values, and both differ
        /// from IPAddress ("ipaddress") by suffix or case.
        /// </summary>
        public const string DeviceAddress = "DeviceAddress"; // was formerly IPAddressSB;
        public const string IPAddressSB = "ipaddressSB"; // was formerly DeviceAddress;

        public const string DeviceInfo = "DeviceInfo";
        public const string IsAvailable = "IsAvailable";
        public const string UsbDeviceName = "usbDeviceName";
        public const string SerialPort = "SerialPort";
        /// <summary>
        /// The member name and its value differ: the key string is "hostname".
        /// </summary>
        public const string CustomServiceAdress = "hostname";

        public const string SampleChannels = "samplechannels";
        public const string BypassChannels = "bypasschannels";

        /// <summary>
        /// These are static fields rather than constants, so unlike the neighbouring keys they can
        /// be reassigned at run time, and every reader then sees the current value.
        /// </summary>
        public static string StrayLightParameters = "straylightparameters";
        public static string ReflectionFeedbackValues = "reflectionfeedbackvalues";

        /// <summary>
        /// The only key in the class that contains a space.
        /// </summary>
        public const string InstallPath = "install path";

        public const string OpcTagPath = "opctagpath";
        public const string SupportedTypes = "supportedtypes";
        public const string Type = "type";
        public const string TypeOpcDa = "OpcDa";
        public const string TypeNagy = "Nagy";
        public const string ConnectionType = "connectionType";

        public const string ClientID = "clientid";
        public const string ProductID = "productid";

        /// <summary>
        /// Two separate keys where one is the other plus "end", so a prefix match on
        /// "widerangemergelambda" would hit both.
        /// </summary>
        public const string WideRangeMergeLambdaEnd = "widerangemergelambdaend";
        public const string WideRangeMergeLambda = "widerangemergelambda";

        public const string PositioningSystems = "positioningsystems";
        public const string TraversingServices = "traversingservices";

        public const string ResultType = "resulttype";
        public const string Address = "address";

        public const string DistanceCompensation = "DistanceCompensation";

        public const string MaximumVelocity = "maximumvelocity";
        public const string MaximumRamp = "maximumramp";
        public const string Module = "module";

        public const string ModuleIndex = "moduleindex";
        public const string RevisionPixels = "revisionpixels";
        public const string LinearityData = "linearitydata";
        /// <summary>
        /// Index-style keys vary in casing, for example "CardIndex" but "cascadeindex" and
        /// "slotindex", so each has to be used exactly as written.
        /// </summary>
        public const string CardIndex = "CardIndex";
        public const string CascadeIndex = "cascadeindex";
        public const string LinkSpeed = "LinkSpeed";
        public const string SlotIndex = "slotindex";
        public const string LogicalAddress = "logicalAddress";
        public const string LogicalAddressOffset = "logicalAddressOffset";
        public const string CanAddress = "CanAddress";

        public const string DeviceId = "DeviceId";
        public const string Mode = "Mode";
        public const string Channel = "Channel";
        public const string Index = "index";
        public const string IndexOffset = "indexOffset";

        public const string UseHardwareTimestamp = "UseHardwareTimestamp";

        // Property names for test driver parameters
        public const string MaximumCertificateData = "MaximumCertificateData";
        /// <summary>
        /// Each certificate or correction key has an OnDevice twin that differs only by that
        /// suffix, giving two distinct property names per data set.
        /// </summary>
        public const string MaximumCertificateDataOnDevice = "MaximumCertificateDataOnDevice";
        public const string MinimumCertificateData = "MinimumCertificateData";
        public const string MinimumCertificateDataOnDevice = "MinimumCertificateDataOnDevice";
        public const string RfbCertificateData = "RfbCertificateData";
        public const string RfbCertificateDataOnDevice = "RfbCertificateDataOnDevice";
        public const string AdditionalCorrectionDataR = "AdditionalCorrectionDataR";
        public const string AdditionalCorrectionDataROnDevice = "AdditionalCorrectionDataROnDevice";
        public const string AdditionalCorrectionDataT = "AdditionalCorrectionDataT";
        public const string AdditionalCorrectionDataTOnDevice = "AdditionalCorrectionDataTOnDevice";

        public const string MinWavelength = "minwavelength";
        public const string MaxWavelength = "maxwavelength";
        public const string PixelCount = "pixelcount";

        public const string LogLevel = "logLevel";
        public const string SimulatedDarkOffset = "simulatedDarkOffset";
        public const string SimulatedMinLevel = "simulatedMinLevel";
        public const string SimulatedMaxLevel = "simulatedMaxLevel";
        public const string SimulatedSampleLevel = "simulatedSampleLevel";
        public const string CommandExecutionTimeout = "commandExecutionTimeout";

        public const string Frame = "frame";
        public const string IsEmbeddedDevice = "isEmbeddedDevice";

        public const string MaximumTransmissionUnit = "MaximumTransmissionUnit";

        public const string VerifyMacAddress = "VerifyMacAddress";

        public const string OfrA10Mode = "OfrA10Mode";

        // Property names for OFR-A10
        public const string DefaultLampIntensity = "DefaultLampIntensity";
        public const string AllowedSyncStartDiffInMs = "AllowedSyncStartDiffInMs";
        public const string AllowedStartDiffInMs = "AllowedStartDiffInMs";

        public const string UseFixedDistanceMm = "UseFixedDistanceMm";
        public const string FixedDistanceMm = "FixedDistanceMm";
        public const string AllowedMinDistanceMm = "AllowedMinDistanceMm";
        public const string AllowedMaxDistanceMm = "AllowedMaxDistanceMm";

        public const string BitMask = "bitmask";
        public const string BitState = "bitstate";

        public const string XOffset = "xoffset";
        public const string YOffset = "yoffset";

        // Property names Reference Control
        public const string MaxRefreshTimeInSecondsForExternalReferenceOverride = "MaxRefreshTimeInSecondsForExternalReferenceOverride";
        public const string MaxRefreshTimeInSecondsForInternalReferenceOverride = "MaxRefreshTimeInSecondsForInternalReferenceOverride";

        // Property names for glass detection on OptoMaster devices
        public const string OptoAutomaticPlateRecognition = "OptoAutomaticPlateRecognition";
        /// <summary>
        /// Most of this group carries the "Opto" prefix, but OverrideGlassDetectionDeviceSettings
        /// and GlassDetectionSettings do not, so a scan for that prefix would miss them.
        /// </summary>
        public const string OptoMonitorPixel = "OptoMonitorPixel";
        public const string OptoPixelAverage = "OptoPixelAverage";
        public const string OptoMeasBoxWidth = "OptoMeasBoxWidth";
        public const string OptoSafetyInMs = "OptoSafetyInMs";
        public const string OptoMeasBoxHeightInPercent = "OptoMeasBoxHeightInPercent";
        public const string OptoDarkEvery = "OptoDarkEvery";
        public const string OptoFloatingReference = "OptoFloatingReference";
        public const string OptoLevelDiffInPercent = "OptoLevelDiffInPercent";
        public const string OverrideGlassDetectionDeviceSettings = "OverrideGlassDetectionDeviceSettings";
        public const string GlassDetectionSettings = "GlassDetectionSettings";
        public const string OptoAverageReference = "OptoAverageReference";
        public const string OptoAverageSample = "OptoAverageSample";
        public const string OptoLevelDark = "OptoLevelDark";
        public const string OptoLevelWhite = "OptoLevelWhite";

        public const string OptoMasterModule = "OptoMasterModule";

        public const string SlaveId = "slaveid";
        /// <summary>
        /// Has the same value as Address above, so reading or writing through either constant
        /// refers to one and the same property name.
        /// </summary>
        public const string OffsetAddress = "address";

        public const string IsHighActive = "IsHighActive";

        /// <summary>
        /// The channel-count keys follow the noOf…Channels pattern, while NoOfDigitsDistance is
        /// shortened to "noOfDigitsDis".
        /// </summary>
        public const string NoOfResistanceChannels = "noOfResistanceChannels";
        /// <summary>
        /// These two values are capitalised words, unlike the lowercase key "resulttype" that
        /// ResultType holds.
        /// </summary>
        public const string ResultTypeDistance = "Distance";
        public const string ResultTypeResistance = "Resistance";
        public const string DistanceMeasurement = "distanceMeasurement";
        public const string NoOfDistanceChannels = "noOfDistanceChannels";
        public const string NoOfThicknessChannels = "noOfThicknessChannels";
        public const string NoOfDigits = "noOfDigits";
        public const string NoOfDigitsDistance = "noOfDigitsDis";
        /// <summary>
        /// Unlike its neighbours, this value is a relative page path ending in .htm, not a property
        /// key.
        /// </summary>
        public const string HelpUrl = "/Nagy.numerics.index.htm";
        public const string EmbeddedDevice = "embeddedDevice";
        /// <summary>
        /// The member names carry a prefix that the values drop, so the strings are just "MaxValue"
        /// and "MinValue".
        /// </summary>
        public const string BeckhoffMaxValue = "MaxValue";
        public const string BeckhoffMinValue = "MinValue";
        public const string Clamp = "Clamp";
        public const string Port = "Port";
        public const string DefaultOutputState = "DefaultOutputState";
        public const string Polarity = "Polarity";
    }
}
