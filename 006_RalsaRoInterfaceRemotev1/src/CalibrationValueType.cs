using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    /// <summary>
    /// Describes the basis of the reported value to the user
    /// </summary>
    [DataContract(Name = "CalibrationValueType", Namespace = RalsaRoAPIConstants.Namespace)]
    public enum CalibrationValueType
    {
        /// <summary>
        /// The measured value is reported to the user as wet basis, e.g. 30 % fresh mass.
        /// </summary>
        [EnumMember(Value = "0")]
        Wet,

        /// <summary>
        /// the measure value is reported to the user as dry basis, e.g. 70 % dry weight
        /// </summary>
        [EnumMember(Value = "1")]
        Dry
    }
}
