/*
 * Names a result channel and its channel type for both the data contract and XML serializers, and
 * lets callers narrow the instance to its spectral or resistance subtype.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Constants;

namespace CALREFEN.Driver.Data
{
    [DataContract]
    [XmlRoot(nameof(ResultChannelParameter))]
    public class ResultChannelParameter
    {
        public ResultChannelParameter() : this(string.Empty, ChannelType.Spectral)
        {
        }

        public ResultChannelParameter(string name, ChannelType channelType)
        {
            Name = name;
            ChannelType = channelType;
        }

        [XmlAttribute(nameof(Name))] [DataMember] public string Name { get; set; }

        [XmlAttribute(nameof(ChannelType))] [DataMember] public ChannelType ChannelType { get; set; }

        /// <summary>
        /// Uses an as-cast, so this and the next method return null instead of throwing when the
        /// instance is another type; callers must check the result.
        /// </summary>
        public SpectralResultChannelParameter ToSpectralResultChannelParameter()
        {
            return this as SpectralResultChannelParameter;
        }

        public ResistanceResultChannelParameter ToResistanceResultChannelParameter()
        {
            return this as ResistanceResultChannelParameter;
        }

        /// <summary>
        /// Produces two indented lines, each ending in CRLF: the name with the channel type in
        /// brackets, then a dashed separator that derived ToString methods append to.
        /// </summary>
        public override string ToString()
        {
            var retVal = "";

            retVal += "  " + Name + " (" + ChannelType + ")\r\n";
            retVal += "  ---------------------------------------\r\n";

            return retVal;
        }
    }
}
