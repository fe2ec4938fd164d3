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
    /// Drives output lines selected by the bits of Values to one common level; other lines are left
    /// untouched by the driver.
    /// </summary>
    [ReflectionKnownType]
    [XmlRoot(ElementName = "DigitalOutConfiguration")]
    [Serializable]
    [DataContract]
    public class DigitalOutConfiguration : DigitalIOConfigurationBase
    {
        [DataMember]
        public Guid DigitalOutputChannelId { get; set; }

        [XmlIgnore]
        [IgnoreDataMember]
        public IDigitalOutputChannel Channel { get; private set; }

        /// <summary>
        ///     Sets the digital out of channel wich was assigned before.
        /// </summary>
        /// <param name="value"></param>
        public virtual void SetDigitalOut(bool value)
        {
            // Uses the channel cached by SetChannel; if none was set, the overload below logs and
            // does nothing.
            SetDigitalOut(Channel, value);
        }

        /// <summary>
        ///     Sets the digital out of a channel that was set before.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        public virtual void SetDigitalOut(IDigitalOutputChannel channel, bool value)
        {
            // Null or uninitialized channels are logged and skipped, never thrown, so a missing
            // output does not abort the caller.
            if (channel == null)
            {
                Logger.Error("Cannot set digital out, channel is null!");
                return;
            }

            if (!channel.IsInitialized)
            {
                Logger.Error("Cannot set digital out, channel is not initialized!");
                return;
            }

            // We prepare an Argument with as many elements as there are IO Lines (which we get from Driver).
            // UNSET bits in the mask will be INGORED by the driver (so we leave everything at its previous state)
            bool[] outValues = new bool[channel.Length];
            // Values serves as the write mask here, not Mask: every bit set in Values is a line to
            // drive. E.g. Values 0b0110 on an 8-line channel writes lines 1 and 2 only.
            bool[] outMask = DigitalArgument.ConvertUIntToBoolArray((uint)Values, channel.Length);

            // We iterate Bits in "Value" and if a bit is set, we write the respective line (note: ASC first bit is "0", "1" etc)
            for (int i = 0; i < channel.Length; i++)
            {
                if (outMask[i])
                {
                    // All masked lines get the same level; Invert swaps it, so SetDigitalOut(true)
                    // with Invert drives them low.
                    outValues[i] = Invert ? !value : value;
                }
            }

            // Write as arguments, with retries
            channel.WriteWithRetries(new DigitalArgument(outValues, outMask), 3);
        }

        /// <summary>
        ///     In simulation, we simply apply the configuration to an argument, with a given boolean value.
        /// </summary>
        /// <param name="simArgument"></param>
        /// <param name="value"></param>
        public void SimulateSetDigitalOut(DigitalArgument simArgument, bool value)
        {
            // Length comes from the argument; its Mask array is assumed at least as long as Value.
            int length = simArgument.Value.Length;

            // We need to convert the integer to an array of bools
            bool[] outMask = DigitalArgument.ConvertUIntToBoolArray((uint)Values, length);

            // We write the values inside the given argument
            for (int i = 0; i < length; i++)
            {
                if (outMask[i])
                {
                    simArgument.Value[i] = Invert ? !value : value;
                    // Only sets mask bits, never clears them, so several configurations can be
                    // applied to one simulated argument in turn.
                    simArgument.Mask[i] = true;
                }
            }
        }

        /// <summary>
        ///     Internal representation of the channel. used when updating the configuration.
        /// </summary>
        /// <param name="channel"></param>
        public void SetChannel(IDigitalOutputChannel channel)
        {
            // Only a channel whose id matches is stored; a null or mismatched one keeps the
            // previous Channel.
            if ((channel != null) && (channel.UniqueID == DigitalOutputChannelId))
            {
                Channel = channel;
            }
        }

        public void SetChannel(IComposableCollection<IDigitalOutputChannel> channels)
        {
            SetChannel(channels[DigitalOutputChannelId]);
        }

        public void ResetChannel()
        {
            Channel = null;
        }
    }
}
