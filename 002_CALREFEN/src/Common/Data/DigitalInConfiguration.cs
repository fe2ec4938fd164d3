using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;
using CALREFEN.Driver;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Reads digital input lines and compares them to the configured Values bit pattern; Mask is
    /// not used here.
    /// </summary>
    [ReflectionKnownType]
    [XmlRoot(ElementName = "DigitalInConfiguration")]
    [Serializable]
    public class DigitalInConfiguration : DigitalIOConfigurationBase
    {
        public DigitalInConfiguration()
        {
            DigitalInputChannelId = Guid.Empty;
            Invert = false;
        }

        /// <summary>
        ///     Identifies the CALREFEN Composable that contains the actual digital input ports.
        /// </summary>
        public Guid DigitalInputChannelId { get; set; }

        /// <summary>
        ///     A concrete reference to an IDigitalInputChannel.
        ///     This might be null if the actual channel is not loaded / not available.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public IDigitalInputChannel Channel { get; private set; }

        /// <summary>
        ///     Reads the digital input from an IDigitalInputChannel object.
        /// </summary>
        /// <param name="digitalInputChannel"></param>
        /// <returns>True when digital input is high, false otherwise.</returns>
        public virtual bool GetDigitalInput(IDigitalInputChannel digitalInputChannel)
        {
            // A null channel throws, unlike the output side which only logs and returns.
            if (digitalInputChannel == null)
            {
                throw new ArgumentException(
                    "Cannot read digital input because channel reference is null!");
            }


            // Up to three read attempts; a null result after them is reported as "not high" rather
            // than as an error.
            DigitalChannelData readValue = digitalInputChannel.ReadWithRetries(3);

            if (readValue == null)
            {
                return false;
            }

            uint readBits = DigitalArgument.ConvertBoolArrayToUInt(readValue.Data.Value);

            // Inverting flips all 32 bits, including those beyond the channel length, which is
            // harmless because only bits set in Values are compared.
            if (Invert)
            {
                readBits = ~readBits;
            }

            // True only when every bit set in Values is high, e.g. Values 0b0101 with lines 0b0111
            // gives true, lines 0b0100 gives false. With Values zero this is always true.
            return (readBits & (uint)Values) == (uint)Values;
        }

        /// <summary>
        ///     Reads the digital input from an IComposableCollection. This is a convenience overload that might be usefull when driver is know as an IComposableCollection.
        /// </summary>
        /// <param name="digitalInputChannels">Collection of all available input channels. It is indexed and only the channel with the predefined id is used.</param>
        /// <returns>True when HIGH, false otherwise.</returns>
        public bool GetDigitalInput(IComposableCollection<IDigitalInputChannel> digitalInputChannels)
        {
            // Looks the channel up by id on every call instead of using the cached Channel.
            return GetDigitalInput(digitalInputChannels[DigitalInputChannelId]);
        }

        /// <summary>
        ///     Internal representation of the channel. used when updating the configuration.
        /// </summary>
        /// <param name="channel"></param>
        public void SetChannel(IDigitalInputChannel channel)
        {
            // Only a channel whose id matches the configured id is stored; a null or mismatched
            // one leaves the previous Channel in place.
            if ((channel != null) && (channel.UniqueID == DigitalInputChannelId))
            {
                Channel = channel;
            }
        }

        public void SetChannel(IComposableCollection<IDigitalInputChannel> channels)
        {
            SetChannel(channels[DigitalInputChannelId]);
        }

        public void ResetChannel()
        {
            Channel = null;
        }
    }
}
