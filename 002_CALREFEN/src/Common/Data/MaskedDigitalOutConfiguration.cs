using System;
using System.Xml.Serialization;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Driver;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Unlike DigitalOutConfiguration, Values gives the level per line and Mask selects which lines
    /// are written.
    /// </summary>
    [ReflectionKnownType]
    [XmlRoot(ElementName = "MaskedDigitalOutConfiguration")]
    [Serializable]
    public class MaskedDigitalOutConfiguration : MaskedDigitalIOConfigurationBase
    {
        public Guid DigitalOutputChannelId { get; set; }

        public MaskedDigitalOutConfiguration()
        {
            DigitalOutputChannelId = Guid.Empty;
            Invert = false;
        }

        /// <summary>
        ///     Sets the digital out of a channel that was set before. the value respects the mask while invert handls true/false manual.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        public virtual void SetDigitalOut(IDigitalOutputChannel channel, bool value)
        {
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

            // Values are written as they are, independent of the bool passed in; that argument
            // does not affect the output.
            bool[] outValues = DigitalArgument.ConvertUIntToBoolArray((uint)Values, channel.Length);
            bool[] mask = DigitalArgument.ConvertUIntToBoolArray((uint)Mask, channel.Length);
            // We iterate Bits in "Value" and if a bit is set, we write the respective line (note: ASC first bit is "0", "1" etc)
            // BUT we do not need to ask each bit by itself because of the "Mask", than we have to check it by our own.
            if (Invert)
            {
                for (int i = 0; i < channel.Length; i++)
                {
                    if (mask[i])
                    {
                        outValues[i] = !outValues[i];
                    }
                }
            }

            // Write as arguments, with retries
            channel.WriteWithRetries(new DigitalArgument(outValues, mask), 3);
        }
    }
}
