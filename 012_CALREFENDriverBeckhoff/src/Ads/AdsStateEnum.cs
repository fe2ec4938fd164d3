namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// Enumeration for the different ADS-States
    /// </summary>
    public enum AdsStateEnum : ushort
    {
        /// <summary>
        /// Invalid ADS-State
        /// </summary>
        Invalid = 0,

        /// <summary>
        /// Idle ADS-State
        /// </summary>
        Idle = 1,

        /// <summary>
        /// Reset ADS-State
        /// </summary>
        Reset = 2,

        /// <summary>
        /// Init ADS-State
        /// </summary>
        Init = 3,

        /// <summary>
        /// Start ADS-State
        /// </summary>
        Start = 4,

        /// <summary>
        /// Run ADS-State
        /// </summary>
        Run = 5,

        /// <summary>
        /// Stop ADS-State
        /// </summary>
        Stop = 6,

        /// <summary>
        /// SaveCfg ADS-State
        /// </summary>
        SaveCfg = 7,

        /// <summary>
        /// LoadCfg ADS-State
        /// </summary>
        LoadCfg = 8,

        /// <summary>
        /// Powerfailure ADS-State
        /// </summary>
        Powerfailure = 9,

        /// <summary>
        /// Powergood ADS-State
        /// </summary>
        Powergood = 10,

        /// <summary>
        /// Error ADS-State
        /// </summary>
        Error = 11,

        /// <summary>
        /// Shutdown ADS-State
        /// </summary>
        Shutdown = 12,

        /// <summary>
        /// Suspend ADS-State
        /// </summary>
        Suspend = 13,

        /// <summary>
        /// Resume ADS-State
        /// </summary>
        Resume = 14,

        /// <summary>
        /// Config ADS-State
        /// </summary>
        Config = 15,

        /// <summary>
        /// Reconfig ADS-State
        /// </summary>
        Reconfig = 16
    }
}
