namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants
{
    /// <summary>
    /// Results of the descriptor and device property reads and writes of
    /// CenDescriptorAndDevicePropertyHandling: 0 means success, any other value is the low byte of
    /// the device status.
    /// </summary>
    public static class DataRwHandshake
    {
        public const ushort DataRwReadWriteSuccess = 0;
    }
}
