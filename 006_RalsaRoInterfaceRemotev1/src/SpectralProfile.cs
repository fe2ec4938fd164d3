using System.ComponentModel;
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    /// <summary>
    /// The numbering differs from RalsaRoUseCase, for example Manure is 2 here but 1 there, so
    /// never cast one to the other.
    /// </summary>
    [DataContract]
    public enum SpectralProfile
    {
        [Description("Forage")]
        [EnumMember(Value = "0")]
        Forage,

        [Description("Turntable")]
        [EnumMember(Value = "1")]
        Turntable,

        [Description("Manure")]
        [EnumMember(Value = "2")]
        Manure
    }
}
