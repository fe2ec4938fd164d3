/*
 * Holds compile-time string constants for uniform log output: short logger names grouped by area,
 * fixed messages, and composite format strings whose numbered items {0}, {1} and so on must be
 * supplied in order. Because they are internal const values, each use in this assembly embeds the
 * text at compile time, so a changed text takes effect only after a rebuild. When passed to
 * string.Format, a format string given fewer arguments than its highest item index needs throws a
 * FormatException, and extra arguments are ignored.
 */
namespace RalsaRo.CAN
{
    /// <summary>
    /// Provides constant strings for uniform log entries.
    /// </summary>
    internal static class LogMessage
    {
        //----------- Logger Names ------------------------------
        internal const string InitLoggerName = "INIT";
        /// <summary>
        /// Short channel tags for the logger; a changed value renames the channel in every entry
        /// that uses it.
        /// </summary>
        internal const string J1919LoggerName = "J1939";
        internal const string CANLoggerName = "CAN";
        internal const string RalsaRoLoggerName = "HLAB";
        internal const string HardwareAccessLoggerName = "HW";
        internal const string IntervalLoggerName = "INT";

        //----------- Initialisation ----------------------------
        internal const string InitFailedFormatString = "Initalization of type {0} failed with exception: {1}";
        /// <summary>
        /// Item {0} takes the type being deinitialised and {1} the exception, and both are
        /// required.
        /// </summary>
        internal const string DeInitFailedFormatString = "Deinitalization of type {0} failed with exception: {1}";

        internal const string InitializationStarted = "Initialization started";
        /// <summary>
        /// Although the name ends in FormatString, this text has no format items, so any arguments
        /// passed with it are ignored.
        /// </summary>
        internal const string InitializationFinishedFormatString = "Initialization succeeded";
        internal const string InitializationThreadFailedFormatString = "Initialization of Receive-Thread failed with exception: {0}";
        internal const string InitializationHardwareFailedFormatString = "Initialization of Hardware failed with exception: {0}";
        internal const string DeinitializationStarted = "Deinitialization started";
        internal const string DeinitializationFinished = "Deinitialization finished";
        internal const string DeinitializationThreadFailedFormatString = "Deinitialization of Receive-Thread failed with exception: {0}";
        internal const string DeinitializationHardwareFailedFormatString = "Deinitiailzation of Frame failed with exception: {0}";

        //------------- Receive-Thread --------------------------
        internal const string ReceiveThreadStarted = "Receive-Thread started";
        /// <summary>
        /// Fixed text with no format items.
        /// </summary>
        internal const string ReceiveThreadStopped = "Receive-Thread stopped";

        //------------- CAN Communication --------------------------
        internal const string CANDataReceivedFormatString = "CAN data received: {0}";
        /// <summary>
        /// Item {0} is rendered through the argument's own ToString, so a byte array or message
        /// object prints only what its ToString produces.
        /// </summary>
        internal const string CANDataSentFormatString = "CAN data sent: {0}";
        internal const string CommandDataSentFormatString = "Command data sent: {0}";
        internal const string CANMessageReceivedFormatString = "CAN message received: {0}";
        internal const string CANMessageSentFormatString = "CAN message sent: {0}";
        internal const string CANAddressClaimed = "CAN address claimed";

        //--------------- Errors --------------------------------
        internal const string HardwareErrorFormatString = "Hardware Eror: {0}";

        //--------------- Events --------------------------------
        internal const string SystemTimeSetFormatString = "System time set to {0:dd.MM.yyyy HH:mm:ss} (Source: {1})";
        /// <summary>
        /// The custom pattern dd.MM.yyyy HH:mm:ss applies only when {0} is a DateTime or
        /// DateTimeOffset: dd and MM pad day and month to two digits, HH uses a 24-hour clock, and
        /// the colon is the culture's time separator. Item {1} takes the source.
        /// </summary>
        internal const string RTCTimeSetFormatString = "RTC time set to {0:dd.MM.yyyy HH:mm:ss} (Source: {1})";
        internal const string WindowCleanlinessStateChangedFormatString = "Window cleanliness state changed to: {0}";
        internal const string LampStateChangedFormatString = "Lamp state changed to: {0}";
        internal const string FailureStateChangedFormatString = "Failure state changed to: {0}";
        /// <summary>
        /// Three items in a fixed order: the status, the deviation and the integration time. An
        /// enum such as WavelengthAccuracyStatus renders by its member name, for example Warning.
        /// </summary>
        internal const string WavelengthAccuracyStatusChangedFormatString = "The wavelength accuracy status changed to: {0} (Deviation: {1}, Integration time: {2})";
        internal const string InternalReferenceModeChangedFormatString = "Internal reference mode changed to: {0}";
        internal const string InternalReferenceStateChangedFormatString = "Internal reference state changed to: {0}";
        internal const string ExternalReferenceStateChangedFormatString = "Internal reference state changed to: {0}";
        /// <summary>
        /// Items are the value and then the slot; the selected-calibration text below puts the slot
        /// first.
        /// </summary>
        internal const string ValueChangedFormatString = "Value: {0} | Slot {1}";
        /// <summary>
        /// Four items in order: the value, the slot, the material ID and the calibration year.
        /// </summary>
        internal const string ConsistencyValueChangedFormatString = "Consistency value: {0} | Slot {1} | Material ID: {2} | Calibration year: {3}";
        internal const string ValidSpectraRatioChangedFormatString = "Valid spectra ratio changed to: {0}";
        internal const string SensorTemperatureChangedFormatString = "Sensor temperature changed to: {0}";
        internal const string ModuleTemperatureChangedFormatString = "Module temperature changed to: {0}";
        /// <summary>
        /// The "(h)" in the text marks hours, but nothing converts the argument, so the caller must
        /// pass a value already in hours.
        /// </summary>
        internal const string ExternalReferenceAgeChangedFormatString = "External reference age (h) changed to: {0}";
        internal const string LampUsageChangedFormatString = "Lamp usage (h) changed to: {0}";
        internal const string DeviceUsageChangedFormatString = "Device usage (h) changed to: {0}";
        /// <summary>
        /// Item {0} takes the reason. If a [Flags] ShutdownState is passed, a combined value such
        /// as 2 | 8 = 10 renders as "DeviceTemperatureTooHigh, ModuleTemperatureTooHigh".
        /// </summary>
        internal const string ShutdownTemperatureFormatString = "Temperature shutdown initiated (Reason: {0} | Sensor: {1} | Module: {2})";
        internal const string WarningTemperatureFormatString = "Temperature warning limit violated (Sensor: {0} | Module: {1})";
        internal const string ShutdownHardwareFormatString = "Hardware shutdown requested (State: {0})";
        internal const string MaterialStateChangedFormatString = "Material state changed to: {0}";
        internal const string SaveRawSpectraChangedFormatString = "Save raw spectra changed to: {0}";
        internal const string SetSpectraCounterFormatString = "Spectra counter changed to: {0}";

        /// <summary>
        /// Identification texts, each with one item, except the selected calibration, which takes
        /// the slot and then the file ID.
        /// </summary>
        internal const string SoftwareNumberFormatString = "Software number: {0}";
        internal const string SerialNumberFormatString = "Serial number: {0}";
        internal const string AvailableCalibrationFormatString = "Available calibration: FileID {0}";
        internal const string SelectedCalibrationFormatString = "Selected calibration: Slot {0} FileID {1}";

        //--------------- Interface commands --------------------------
        internal const string InvokeConnectionControllerTypeChanged = "Invoking controller type changed";
        /// <summary>
        /// Texts for interface commands; only the material-available and save-raw-spectra variants
        /// take a value in {0}.
        /// </summary>
        internal const string InvokeStartExternalReference = "Invoking external reference request";
        internal const string InvokeStartExternalBlackReference = "Invoking external black reference request";
        internal const string InvokeStartExternalWhiteReference = "Invoking external white reference request";
        internal const string InvokeStopExternalReference = "Invoking stop external reference";
        internal const string InvokeIsMaterialAvailableChangedFormatString = "Invoking material available changed: {0}";
        internal const string InvokeSaveRawSpectraChangedFormatString = "Invoking save raw spectra changed: {0}";
        internal const string InvokeResetRequested = "Invoking reset requested";
        internal const string InvokeShutdownRequested = "Invoking shutdown requested";

        //--------------- Hardware Access --------------------------
        internal const string InitializingHardwareAccessFormatString = "Initializing hardware access returned {0}";
        /// <summary>
        /// Item {0} takes what the hardware call returned, so the entry records the result exactly
        /// as that call reported it.
        /// </summary>
        internal const string DeinitializingHardwareAccessFormatString = "Deinitializing hardware access returned {0}";
        internal const string GetVersionFormatString = "Getting version: {0}";
        internal const string GetErrorCountFormatString = "Getting error count: {0}";
        internal const string ClearErrorLog = "Clearing error log";
        /// <summary>
        /// Item {0} is the error's index and {1} its content.
        /// </summary>
        internal const string GetErrorFormatString = "Getting error {0}: {1}";
        /// <summary>
        /// Two items: the message and then a second detail in parentheses.
        /// </summary>
        internal const string SendMessageFormatString = "Sending message to hardware: {0} ({1})";
        internal const string TryReceiveMessageFormatString = "Trying to receive message: {0} {1}";
        /// <summary>
        /// Temperature settings, each with one item that takes the level, delay or enable flag as
        /// passed.
        /// </summary>
        internal const string SetTemperatureShutdownLevelLowFormatString = "Setting temperature shutdown level (low): {0}";
        internal const string SetTemperatureShutdownLevelHighFormatString = "Setting temperature shutdown level (high): {0}";
        internal const string SetTemperatureWarningLevelLowFormatString = "Setting temperature warning level (low): {0}";
        internal const string SetTemperatureWarningLevelHighFormatString = "Setting temperature warning level (high): {0}";
        internal const string SetTemperatureShutdownDelayTimeFormatString = "Setting temperature shutdown delay: {0}";
        internal const string SetTemperatureShutdownLevelEnableLowFormatString = "Setting temperature shutdown enable (low): {0}";
        internal const string SetTemperatureShutdownLevelEnableHighFormatString = "Setting temperature shutdown enable (high): {0}";
        internal const string SetCANBaudRateFormatString = "Setting CAN baud rate: {0}";
        /// <summary>
        /// Register values are rendered with default formatting, so a numeric register appears in
        /// decimal unless the caller formats it first; for example, 0x1F shows as 31.
        /// </summary>
        internal const string SetCANModeRegisterFormatString = "Setting CAN mod register: {0}";
        internal const string SetCANErrorWarningLimitRegisterFormatString = "Setting CAN error/warning limit regiter: {0}";
        internal const string SetCANSleepClearRegisterFormatString = "Setting CAN sleep clear register: {0}";
        internal const string SetCANWakeUpFlagsRegisterFormatString = "Setting CAN wakeup flags register: {0}";
        internal const string SetCANIdentifierFormatString = "Setting CAN identifier: {0}";
        internal const string SetCANAcceptanceFilterModeFormatString = "Setting CAN acceptance filter mode: {0}";
        internal const string SetCANAcceptanceFilterFormatString = "Setting CAN acceptance filter: {0}";
        /// <summary>
        /// Fixed texts with no items for the CAN start and stop steps.
        /// </summary>
        internal const string InitializingCAN = "Initializing CAN";
        internal const string DeinitializingCAN = "Deinitializing CAN";
        /// <summary>
        /// Real-time-clock texts take one item each, and for a DateTime argument that item uses the
        /// current culture's default date format.
        /// </summary>
        internal const string SetRTCCenturyBaseFormatString = "Setting RTC century base: {0}";
        internal const string GetRTCValidityFormatString = "Getting RTC validity: {0}";
        internal const string GetRTCTimeFormatString = "Getting RTC time: {0}";
        internal const string SetRTCTimeFormatString = "Setting RTC time: {0}";
        internal const string GetTemperatureFormatString = "Getting temperature: {0}";
        /// <summary>
        /// Two items: the shutdown state and then the module temperature.
        /// </summary>
        internal const string SetShutdownStateFormatString = "Setting shutdown state: {0} (Module temperature: {1})";
        internal const string GetShutdownStateFormatString = "Getting shutdown state: {0}";
        /// <summary>
        /// Item {0} takes the operating hours as passed, without conversion.
        /// </summary>
        internal const string GetOperatingHoursFormatString = "Getting operating hours: {0}";
    }
}
