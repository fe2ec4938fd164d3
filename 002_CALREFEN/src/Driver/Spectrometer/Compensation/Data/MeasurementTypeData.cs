/*
 * Data-contract form of MeasurementType, with the same three members in the same order.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Spectrometer.Compensation.Data
{
    [DataContract]
    public enum MeasurementTypeData
    {
        Sample,
        Maximum,
        Minimum,
    }
}
