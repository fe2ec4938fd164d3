/*
 * Axis states: values below zero come before Ready (0), and Moving is 1.
 */
namespace CALREFEN.Driver
{
    public enum AxisState
    {
        Faulted = -3,
        NotInitialized = -2,
        Initialized = -1,
        Ready = 0,
        Moving = 1
    }
}
