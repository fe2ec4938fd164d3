/*
 * Pairs a frame trigger bit mask with the number of slots registered for measurement.
 */
namespace CALREFEN.Driver.MCS600
{
    internal class Mcs600StartConfig
    {
        public uint TriggerMask;
        public ulong CountSlotsRegistered4Measurement;
    }
}
