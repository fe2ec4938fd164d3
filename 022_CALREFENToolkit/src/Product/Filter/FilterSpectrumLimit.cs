/*
 * Upper is 0 and Lower is 1. EnumMember without a Value serializes the member name.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
    [DataContract]
    public enum FilterSpectrumLimit
    {
        [EnumMember]
        Upper = 0,
        [EnumMember]
        Lower = 1
    }
}
