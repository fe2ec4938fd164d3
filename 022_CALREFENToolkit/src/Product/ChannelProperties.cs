using System.Runtime.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// The product's property values for one measurement channel of a unit.
    /// </summary>
    [DataContract]
    public class ChannelProperties
    {
        [DataMember]
        public PropertyCollection Properties { get; set; }
    }
}
