using CALREFEN.Common.Constants;
using CALREFEN.Driver.Constants;

using System;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Holds basic information about a numerical result channel.
    /// </summary>
    [Serializable]
    [XmlRoot("NumericalResultChannelParameter")]
    public class NumericalResultChannelParameter : ResultChannelParameter
    {
        /// <summary>
        /// The channel type is always Numeric for this class; only the measurement kind varies.
        /// </summary>
        public NumericalResultChannelParameter(string name, NumericalMeasurementType numericalMeasurementType)
            : base(name, ChannelType.Numeric)
        {
            NumericalMeasurementType = numericalMeasurementType;
        }

        [XmlElement("NumericalMeasurementType")]
        public NumericalMeasurementType NumericalMeasurementType { get; protected set; }
    }
}
