/*
 * Serializable pair of a measurement system name and its property collection; neither member is
 * initialized, so both may be null.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class MeasurementSystemConfiguration
    {
        [DataMember]
        public string MeasurementSystemName { get; set; }

        [DataMember]
        public PropertyCollection Properties { get; set; }
    }
}
