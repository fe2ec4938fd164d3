namespace CALREFEN.Driver
{
    /// <summary>
    /// Time synchronization of device components with the PC clock.
    /// </summary>
    public interface ITimeStampSynchronize
    {
        /// <summary>
        /// Synchronizes the internal time maintained by the device with the local PC and returns
        /// true if that was succesful. This is only necessary for devices which have no hardware RTC.
        /// </summary>
        bool SynchronizeTime();

        /// <summary>
        /// To avoid time derivations of the different components all device types have to synchronize
        /// their time with the PC clock. With this flag the UTC or local timezone can be chosen.
        /// </summary>
        bool UseLocalTime { get; set; }
    }
}
