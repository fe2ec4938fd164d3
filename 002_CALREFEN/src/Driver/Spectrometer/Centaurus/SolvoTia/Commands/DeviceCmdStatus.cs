/*
 * Status codes a device returns for a command, stored as ushort, with 0 meaning no error. The
 * numbers are neither contiguous nor ascending: MotorDriveError sits at 0xCCFA between 250 and
 * 251, and the two highest ushort values close the list. Casting a number that is not listed gives
 * an enum value with no name.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands
{
    public enum DeviceCmdStatus : ushort
    {
        /// <summary>
        /// General.
        /// </summary>
        NoError = 0,
        CmdNotImplemented = 1,
        CmdTimeout = 47,
        DescriptorDoesNotExist = 56,
        DescriptorEntryDoesNotExist = 57,
        /// <summary>
        /// Codes 124 to 126 cover motor drive retry, init and general errors; the separate
        /// MotorDriveError member further down has a different number.
        /// </summary>
        Motor_Drive_Retry_Error = 124,
        Motor_Drive_Init_Error = 125,
        Motor_Drive_Error = 126,
        CmdNotImplementedAppl = 127,
        DataCrc = 150,
        ParWriteProtected = 151,

        /// <summary>
        /// PropertyService.
        /// </summary>
        DescriptorAlreadyLocked = 173,
        DescriptorNotLocked = 174,
        InvalidDeviceId = 213,
        MeasurementNotStarted = 225,
        InitializingInProgress = 226,
        NoResultAvailable = 227,
        DescriptorNotAvailable = 228,
        UnknownSpecState = 229,
        CanNotAcquireRessource = 230,
        NotInitialized = 231,
        DevicePropertyNotAvailable = 232,
        DevicePropertyExceedsBuffer = 233,
        DevicePropertyCanNotUpdateData = 234,
        DevicePropertyWrongDataType = 235,
        DevicePropertyNotLocked = 236,
        CanNotTransmitData = 237,
        NoAccessToFpga = 238,
        DevicePropertyCanNotCreateEntry = 239,
        DevicePropertyServiceNotAvailable = 240,
        DevicePropertyServiceLockConflict = 241,
        NoAccessToModule = 242,

        /// <summary>
        /// DeviceLazyMemoryService.
        /// </summary>
        CalibrationDataServiceNotAvailable = 243,
        DACServiceNotAvailable = 244,
        TemperatureServiceNotAvailable = 245,
        UseDefaultSetting = 246,
        DigitalIOCanNotResetDigitalInputCounter = 247,
        DigitalIOPortNotAvailable = 248,
        DeviceNotSupported = 250,
        /// <summary>
        /// 0xCCFA is 52474, far above every other listed code.
        /// </summary>
        MotorDriveError = 0xCCFA,
        WrongCommandLength = 251,
        BehaviourNotImplemented = 252,
        CalibrationDataNotAvailable = 253,
        /// <summary>
        /// 0xFFFE and 0xFFFF are 65534 and 65535, the two highest ushort values.
        /// </summary>
        TooFewParametersInAnswer = 0xFFFE,
        Unknown = 0xFFFF
    }
}
