namespace EvraFen.UART
{
    /// <summary>
    /// The TestCenter names EvraFen.UART in a using directive (TcTest_QV05_PhotometricNoise) but calls nothing in it;
    /// this empty type lets that namespace exist.
    /// </summary>
    internal static class UARTNamespace
    {
    }
}
