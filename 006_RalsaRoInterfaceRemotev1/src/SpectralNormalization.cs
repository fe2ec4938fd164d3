/*
 * Names the normalizations that key the MeasurementResponse dictionaries and that
 * ICalibrationDescription.Normalization reports.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    /// <summary>
    /// nameof makes the contract name follow the enum name, so renaming the enum changes the wire
    /// name.
    /// </summary>
    [DataContract(Name = nameof(SpectralNormalization), Namespace = RalsaRoAPIConstants.Namespace)]
    public enum SpectralNormalization
    {
        [Description("NIST")]
        [EnumMember(Value = "0")]
        NIST,

        [Description("Opal")]
        [EnumMember(Value = "1")]
        Opal,

        [Description("Grey")]
        [EnumMember(Value = "2")]
        Grey
    }
}
