/*
 * Data-contract form of SpectralType, with the same three members in the same order.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Spectrometer.Compensation.Data
{
    [DataContract]
    public enum SpectralTypeData
    {
        Reflection,
        Transmission,
        Bypass,
    }
}
