namespace EvraFen.HardwareDevice
{
    /// <summary>
    /// The TestCenter names EvraFen.HardwareDevice in a using directive (TcTest_QV05_PhotometricNoise) but calls nothing in it;
    /// this empty type lets that namespace exist.
    /// </summary>
    internal static class HardwareDeviceNamespace
    {
    }
}
