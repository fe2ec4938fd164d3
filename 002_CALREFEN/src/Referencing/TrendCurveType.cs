/*
 * Lists how an energy trend curve is formed; it serializes under the contract name
 * EnergyTrendCurveType.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Referencing
{
    [DataContract(Name = "EnergyTrendCurveType")]
    public enum TrendCurveType
    {
        [EnumMember] Max = 0,
        [EnumMember] Mean = 1,
        [EnumMember] Absolut = 2
    }
}
