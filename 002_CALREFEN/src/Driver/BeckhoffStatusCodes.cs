namespace CALREFEN.Driver
{
    /// <summary>
    /// Each value is a single bit, so several conditions can be present in one status word; 0x31
    /// would mean link error, IO reset required and watchdog triggered.
    /// </summary>
    public enum BeckhoffEtherCATAdapterStatus
    {
        Ok = 0,
        LinkError = (1 << 0),
        IoResetRequired = (1 << 4),
        WatchDogTriggered = (1 << 5)
    }

    /// <summary>
    /// Bit values: NotRunning is bit 0 and NoNewData is bit 15 (0x8000).
    /// </summary>
    public enum BeckhoffEtherCATAssemblyConnStatus
    {
        Ok = 0,
        NotRunning = (1 << 0),
        NoNewData = (1 << 15),
        // Slaves missing or failed, and the EtherCAT link not connected.
        Error = (1 << 1),
        NoConnection = (1 << 2)
    }

    /// <summary>
    /// Bits 12 to 15; 0xC000 would mean an invalid slave IP and no valid assembly.
    /// </summary>
    public enum BeckhoffEtherCATBoxStatus
    {
        Ok = 0,
        UnableToListenUdp = (1 << 12),
        UnableToListenTcp = (1 << 13),
        InvalidSlaveIp = (1 << 14),
        NoValidAssembly = (1 << 15)
    }

    /// <summary>
    /// Unlike the EtherCAT codes, these are plain numbers, not bits, so they must be compared for
    /// equality and not masked.
    /// </summary>
    public enum BeckhoffProfiBusStatus
    {
        Ok                                = 0,

        StationDeactivated                = 1,  // 0x01
        StationNotExistent                = 2,  // 0x02
        MasterLock                        = 3,  // 0x03
        InvalidSlaveResponse              = 4,  // 0x04
        ParameterFault                    = 5,  // 0x05
        NotSupported                      = 6,  // 0x06
        ConfigurationFault                = 7,  // 0x07
        StationNotReady                   = 8,  // 0x08
        StaticDiagnosis                   = 9,  // 0x09
        DiagnosisOverflow                 = 10, // 0x0A
        PhysicalFault                     = 11, // 0x0B
        DataExchangeLeft                  = 12, // 0x0C
        SevereBusFault                    = 13, // 0x0D
        TelegramFault                     = 14, // 0x0E
        StationHasNoRessources            = 15, // 0x0F
        ServiceNotActivated               = 16, // 0x10
        UnexpectedTelegram                = 17, // 0x11
        StationReady                      = 18, // 0x12
        Dpv1StartUp                       = 19, // 0x13
        WcStateOfCyclicEtherCatFrameIs1   = 31, // 0x1F

        /// <summary>
        /// Codes from 0x80 upward mean the slave is waiting for a setup step.
        /// </summary>
        SlaveWaitingForDataTransferOrDpMasterInClearMode = 128, // 0x80
        SlaveWaitingForConfiguration                     = 129, // 0x81
        SlaveWaitingForParameter                         = 130, // 0x82
        SlaveWaitingForBaudrate                          = 131, // 0x83
        SlaveWaitingForStationNoFromPlc                  = 132, // 0x84

        // 33-127 reserved
        // 133-255 reserved

        // States of the Profibus link itself, above the box codes (0x100 and up).
        BusOff                                           = 256, // 0x100
        ReviveTimeOut                                    = 257, // 0x101
        MaxTelRepExceeded                                = 258, // 0x102
        BaudrateOutOfRange                               = 259, // 0x103
        BaudrateAutomaticErr                             = 260, // 0x104
        NoImageOfThePLCCreatedYet                        = 261, // 0x105
        NoPLCPresent                                     = 262, // 0x106
        PLCInBankedMode                                  = 263, // 0x107
        InitErrorInTheTCISOFTWAREDLL                     = 264, // 0x108
        MaxNumberOfBoardsExceeded                        = 265, // 0x109
        IRQAddressInvalid                                = 266, // 0x10A
        IOAddressInvalid                                 = 267, // 0x10B
        AddressUsed                                      = 268, // 0x10C
        DPMMemoryChecksumError                           = 269, // 0x10D
        OwnBuildCradle                                   = 270, // 0x10E
        NDISLError                                       = 271, // 0x10F

        // The link runs: no box or link error.
        Running                                          = Ok,
    }
}
