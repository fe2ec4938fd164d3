using System.ComponentModel;
namespace RalsaRo.CAN.Constants
{
    /// <summary>
    /// Sources that set the hardware time.
    /// </summary>
    public enum TimeSynchronisationSource
    {
        /// <summary>
        /// Local source.
        /// </summary>
        [Description("Local")]
        Local = 0,

        /// <summary>
        /// Real time clock source.
        /// </summary>
        [Description("RTC")]
        RTC = 1,

        /// <summary>
        /// Display source.
        /// </summary>
        [Description("Display")]
        Display = 2,

        /// <summary>
        /// Display sychronisation pending.
        /// </summary>
        [Description("Display pending")]
        DisplayPending = 3,

        /// <summary>
        /// GPS synchronisation pending.
        /// </summary>
        [Description("GPS pending")]
        GPSPending = 4,

        /// <summary>
        /// GPS source.
        /// </summary>
        [Description("GPS")]
        GPS = 5,


        /// <summary>
        /// Displays & GPS is synchronising the time.
        /// </summary>
        [Description("Display & GPS")]
        DisplayGPS = 6,

    }
}
