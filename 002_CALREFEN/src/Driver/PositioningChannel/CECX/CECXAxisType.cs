/*
 * Axis kinds stored as ushort values 0 to 4, where 0 means disabled.
 */
namespace CALREFEN.Driver.PositioningChannel.CECX
{
    public enum CECXAxisType : ushort
    {
        DISABLED = 0,
        CMMS_AS = 1,
        PASSIVE = 2,
        ENCODER = 3,
        SIMULATED_ENCODER = 4,
    }
}
