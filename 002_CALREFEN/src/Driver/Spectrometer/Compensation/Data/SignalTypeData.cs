/*
 * Data-contract form of SignalType: Bright and Dark, in the same order and with the same values.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Spectrometer.Compensation.Data
{
    [DataContract]
    public enum SignalTypeData
    {
        Bright,
        Dark,
    }
}
