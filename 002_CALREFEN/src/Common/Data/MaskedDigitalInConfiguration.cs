/*
 * Holds the XML-serializable settings for one masked digital input: the Guid of its input channel
 * plus the values, mask, invert and three-state flags inherited from the base class. The
 * constructor starts with an empty channel id and invert off.
 */
using System;
using System.Xml.Serialization;
using CALREFEN.Driver;

namespace CALREFEN.Common.Data
{
    [XmlRoot(ElementName = "MaskedDigitalInConfiguration")]
    [Serializable]
    public class MaskedDigitalInConfiguration : MaskedDigitalIOConfigurationBase
    {
        public Guid DigitalInputChannelId { get; set; }

        public MaskedDigitalInConfiguration()
        {
            DigitalInputChannelId = Guid.Empty;
            Invert = false;
        }

        /// <summary>
        ///     Reads the digital input from an IDigitalInputChannel object.
        /// </summary>
        /// <param name="digitalInputChannel"></param>
        public virtual bool GetDigitalInput(IDigitalInputChannel digitalInputChannel)
        {
            // A null channel is rejected with ArgumentException before any other step runs.
            if (digitalInputChannel == null)
            {
                throw new ArgumentException(
                    "Cannot read digital input because channel reference is null!");
            }

            throw new NotImplementedException("GetDigitalInput() is not implemented for MaskedDigitalInConfiguration!");
        }
    }
}
