/*
 * Numbers command-line error outcomes from 1 to 16, with no member for 0. The last seven members
 * are second names bound to the first seven values, so each pair compares equal.
 */
namespace CALREFEN.Driver.Exceptions
{
    public enum OmcCmdlineErrors
    {
        Unspecified = 1,
        BadArgument = 2,
        NoDevices = 3,
        TooManyDevices = 4,
        Init = 5,
        PrepareStorage = 6,
        Storage = 7,
        NotSupported = 8,
        NoDeviceForProfile = 9,
        FileNotFound = 10,
        NoMatchingModule = 11,
        NoFileOnDevice = 12,
        InvalidDataSet = 13,
        UpdateFirmware = 14,
        AlreadyInstalled = 15,
        NoModuleSerial = 16,
        // Names the configuration program uses for the errors above.
        Generic = Unspecified,
        /// <summary>
        /// Each alias shares its number, so turning 2 back into a name may give either BadArgument
        /// or InvalidArgs.
        /// </summary>
        InvalidArgs = BadArgument,
        NoUsableDevice = NoDevices,
        OscxFileContainsTooManyDevices = TooManyDevices,
        ErrorInExtendingDevice = Init,
        CannotCreateConfigurationStore = PrepareStorage,
        CannotSaveConfigurationToOscxFile = Storage,
    }
}
