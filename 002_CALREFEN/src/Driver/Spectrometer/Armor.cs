/*
 * Drives a spectrometer multiplexer by writing a fixed bit pattern per channel number to the first
 * digital output channel, and optionally waits for an input bit that reports the position as
 * reached. Property updates restrict each channel's bit choice to UsedOutputBits.
 * PreSubcomponentsInit turns the settings into ready patterns and registers the used bits, and
 * PostSubcomponentsInit drops the input check when no input channel exists. At runtime Switch
 * writes a pattern and sets a timeout deadline. CheckSwitchingState, called again and again, uses
 * _positionReached, _ignoreSwitchingTime and the tick deadlines to decide when to mark the
 * position stable or to fail.
 */
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Spectrometer multiplexer controlled by digital output channel
    /// </summary>
    [ComposableType(ComposableKind.SpectrometerMultiplexer, "Armor", "Digital Channel Controlled Multiplexer")]
    public class Armor : SpectralMultiplexerBase
    {
        #region Linked Properties

        /// <summary>
        ///     Digital input channels of device
        /// </summary>
        [ComposableLink(ComposableKind.DigitalInputChannel, 30, 0, 1)]
        public virtual IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        /// <summary>
        ///     Digital output channels of device
        /// </summary>
        [ComposableLink(ComposableKind.DigitalOutputChannel, 40, 1, 1)]
        public virtual IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        #endregion Linked Properties

        /// <summary>
        ///     Number of multiplexing channels
        /// </summary>
        [Property("channelcount", "Channel count", "Hardware Reference", "Number of channels", 4u, 2u, 16u, IsVisible = false)]
        public override uint MuxChannelCount { get; set; }

        /// <summary>
        ///     Bit-Settings (Digital Channels) for multiplexing channel 1
        /// </summary>
        [Property("MuxCh1", "Channel 1", "Hardware Reference", "Output bits to set for channel 1, counting begins with 0", ByteBitMask.Bit2,
            SortOrder = 120, EditorType = EditorType.BitSelect)]
        public ByteBitMask BitCh1 { get; set; }

        /// <summary>
        ///     Bit-Settings (Digital Channels) for multiplexing channel 2
        /// </summary>
        [Property("MuxCh2", "Channel 2", "Hardware Reference", "Output bits to set for channel 2, counting begins with 0", ByteBitMask.Bit3,
            SortOrder = 121, EditorType = EditorType.BitSelect)]
        public ByteBitMask BitCh2 { get; set; }

        /// <summary>
        ///     Bit-Settings (Digital Channels) for multiplexing channel 3
        /// </summary>
        [Property("MuxCh3", "Channel 3", "Hardware Reference", "Output bits to set for channel 3, counting begins with 0", ByteBitMask.Bit4,
            SortOrder = 122, EditorType = EditorType.BitSelect)]
        public ByteBitMask BitCh3 { get; set; }

        /// <summary>
        ///     Bit-Settings (Digital Channels) for multiplexing channel 4
        /// </summary>
        [Property("MuxCh4", "Channel 4", "Hardware Reference", "Output bits to set for channel 4, counting begins with 0",
            default(ByteBitMask), SortOrder = 123, EditorType = EditorType.BitSelect)]
        public ByteBitMask BitCh4 { get; set; }
        /// <summary>
        ///     Bits (Digital Channels) to set
        /// </summary>
        [Property("UsedOutputBits", "Used output bits", "Hardware Reference", "All other bits will not be changed, counting begins with 0", ByteBitMask.Bit2 | ByteBitMask.Bit3 | ByteBitMask.Bit4, 
            SortOrder = 124, MayAffectOtherProperties = true, EditorType = EditorType.BitSelect)]
        public ByteBitMask UsedOutputBits { get; set; }

        /// <summary>
        ///     Bits (Digital Channels) to set during initialization
        /// </summary>
        [Property("MuxDefault", "Default (Channel 0)", "Hardware Reference", "Output bits to set during initialization, counting begins with 0", ByteBitMask.Bit2 | ByteBitMask.Bit3 | ByteBitMask.Bit4,
            IsVisible = false, SortOrder = 124)]
        public ByteBitMask BitChDefault { get; set; }

        /// <summary>
        ///     Invert output bits (bitwise not operation before writing output)
        /// </summary>
        [Property("MuxInvertOutput", "Invert output bits", "Hardware Reference", "Adapt switching behaviour",
            false,
            SortOrder = 125)]
        public bool InvertOutputBits { get; set; }

        /// <summary>
        ///     Check input bit for position reached, otherwise only the switch delay is considered
        /// </summary>
        [Property("MuxCheckInput", "Check input bit", "Hardware Reference",
            "Check input bit for position reached, otherwise only the switch delay will be considered",
            true, SortOrder = 130)]
        public bool CheckInputForPositionReached { get; set; }

        /// <summary>
        ///     Input bit which is set when the position was reached
        /// </summary>
        [Property("MuxPosReached", "Position reached (input bit)", "Hardware Reference", "Input bit which must be set if position was reached, counting begins with 0",
            0, 0, 7, SortOrder = 131)]
        public int BitPosReached { get; set; }

        /// <summary>
        ///     Invert input bits (bitwise not operation after reading input)
        /// </summary>
        [Property("MuxInvertInput", "Invert input bits", "Hardware Reference", "Adapt switching behaviour",
            true,
            SortOrder = 132)]
        public bool InvertInputBits { get; set; }

        /// <summary>
        ///     Switch timeout in ms
        /// </summary>
        [Property("MuxSwitchTimeoutMs", "Switch timeout", "Hardware Reference", "Switch timeout in ms", 15000u,
            0u, 60000u)]
        public virtual uint SwitchTimeoutMs { get; set; }

        /// <summary>
        /// Set when the input bit (or the absence of an input check) confirms the position, or when
        /// Switch finds the channel already stable. The settle delay starts only on its change from
        /// false to true.
        /// </summary>
        private bool _positionReached;

        /// <summary>
        /// True only when Switch skipped writing because the requested channel was already stable,
        /// so that no settle delay is waited for.
        /// </summary>
        private bool _ignoreSwitchingTime;

        /// <summary>
        /// Deadline in UTC ticks after which a position that is still not reached raises an error.
        /// </summary>
        protected long _switchingTimeoutInTicks;

        /// <summary>
        /// Base properties are updated first, then the four channel selections are narrowed to the
        /// bits in UsedOutputBits.
        /// </summary>
        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            properties = base.UpdateComposableProperties(properties);
            UpdateBitChProperty(properties, "MuxCh1");
            UpdateBitChProperty(properties, "MuxCh2");
            UpdateBitChProperty(properties, "MuxCh3");
            UpdateBitChProperty(properties, "MuxCh4");
            return properties;
        }

        private void UpdateBitChProperty(IEnumerable<PropertyAttribute> properties, string channelName)
        {
            // First throws if no property has this name, so these names must match the Property
            // attributes above.
            var propertyAttribute = properties.First(x => x.Name == channelName);
            // Offers each single flag of UsedOutputBits as a choice.
            propertyAttribute.AvailableValues = UsedOutputBits.GetFlags().ToArray();
            var value = (ByteBitMask)propertyAttribute.GetValue();
            // A value with any bit outside UsedOutputBits is replaced by the first offered flag,
            // or by the default when none is offered. Example: with UsedOutputBits Bit2|Bit3|Bit4,
            // a value of Bit5 is replaced. The empty default of channel 4 is kept, because 0 &
            // mask equals 0.
            if ((value & UsedOutputBits) != value)
            {
                propertyAttribute.SetValue(propertyAttribute.AvailableValues.FirstOrDefault());
            }
        }

        /// <summary>
        /// Patterns for channels 1 to 4 and for every other channel number, built once in
        /// PreSubcomponentsInit.
        /// </summary>
        protected DigitalArgument _channel1;
        protected DigitalArgument _channel2;
        protected DigitalArgument _channel3;
        protected DigitalArgument _channel4;
        protected DigitalArgument _channelDefault;

        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            // Sets the timeout deadline to now, so it counts as passed until Switch sets a real
            // one.
            _switchingTimeoutInTicks = CalrefenDateTime.UtcNow.Ticks;
            _positionReached = false;
            // All patterns take the bit length of DigitalOutputChannels[0]. That channel is the
            // only one written to and registered with.
            var length = DigitalOutputChannels[0].Length;
            _channel1 = ByteBitMask2DigitalArgument(BitCh1, length, InvertOutputBits, UsedOutputBits);
            _channel2 = ByteBitMask2DigitalArgument(BitCh2, length, InvertOutputBits, UsedOutputBits);
            _channel3 = ByteBitMask2DigitalArgument(BitCh3, length, InvertOutputBits, UsedOutputBits);
            _channel4 = ByteBitMask2DigitalArgument(BitCh4, length, InvertOutputBits, UsedOutputBits);
            _channelDefault = ByteBitMask2DigitalArgument(BitChDefault, length, InvertOutputBits, UsedOutputBits);
            // Registers the used bits under UniqueID, the same id that Switch passes with every
            // Write.
            DigitalOutputChannels[0].RegisterOutputBits(UniqueID, UsedOutputBits);
        }

        public override bool PostSubcomponentsInit()
        {
            if (!base.PostSubcomponentsInit())
            {
                return false;
            }
            // IsInitializing is raised only around the property change below.
            IsInitializing = true;
            if (CheckInputForPositionReached)
            {
                // With no digital input channel linked, the check is turned off. PositionReached
                // then never indexes an empty collection, and switching relies on the delay alone.
                CheckInputForPositionReached = DigitalInputChannels.FirstOrDefault() != null;
            }
            IsInitializing = false;
            return true;
        }

        protected override void Switch(uint channel)
        {
            // If the multiplexer already sits stable on the requested channel, nothing is written
            // and the next CheckSwitchingState does not wait for the delay.
            _positionReached = MultiplexerState == channel && _runtimeState == SpectralMultiplexerRuntimeState.Stable;
            _ignoreSwitchingTime = _positionReached;
            if (_positionReached)
            {
                return;
            }
            DigitalArgument ch;
            // Channels 1 to 4 map to their own patterns, and any other number, including 0, gets
            // the default pattern.
            switch (channel)
            {
                case 1:
                    ch = _channel1;
                    break;
                case 2:
                    ch = _channel2;
                    break;
                case 3:
                    ch = _channel3;
                    break;
                case 4:
                    ch = _channel4;
                    break;
                default:
                    ch = _channelDefault;
                    break;
            }
            DigitalOutputChannels[0].Write(ch, UniqueID);
            // With the default 15000 ms, the deadline is now plus 15000 * 10000 = 150,000,000
            // ticks.
            _switchingTimeoutInTicks = CalrefenDateTime.UtcNow.Ticks + SwitchTimeoutMs * TimeSpan.TicksPerMillisecond;
        }

        protected override void CheckSwitchingState()
        {
            // The settle delay counts from the first poll that sees the position, not from the
            // write. With SwitchDelayMs 200, the position becomes stable 2,000,000 ticks after
            // that poll.
            if (!_positionReached && PositionReached())
            {
                _switchingEndTimeInTicks = CalrefenDateTime.UtcNow.Ticks + SwitchDelayMs * TimeSpan.TicksPerMillisecond;
                _positionReached = true;
            }
            if (_positionReached)
            {
                if (!_ignoreSwitchingTime && CalrefenDateTime.UtcNow.Ticks < _switchingEndTimeInTicks)
                {
                    return;
                }
                // Marking is skipped when the runtime state is uninitialized or already stable, so
                // repeated polls do not mark again.
                if (_runtimeState != SpectralMultiplexerRuntimeState.Uninitialized && _runtimeState != SpectralMultiplexerRuntimeState.Stable)
                {
                    MarkPositionAsStable(_switchingMultiplexerState);
                }
            }
            else
            {
                // The timeout only matters while the runtime state is Switching.
                if (_runtimeState != SpectralMultiplexerRuntimeState.Switching)
                {
                    return;
                }
                if (CalrefenDateTime.UtcNow.Ticks < _switchingTimeoutInTicks)
                {
                    return;
                }
                // Thrown once the deadline set by Switch has passed and the position has still not
                // been seen.
                throw new DataServiceException(UniqueID, "Position not reached", Name);
            }
        }

        protected bool PositionReached()
        {
            // With the check off, the position counts as reached at once, so only the switch delay
            // applies.
            if (!CheckInputForPositionReached)
            {
                return true;
            }
            var data = DigitalInputChannels[0].Read();
            if (data == null)
            {
                // A failed read counts as not reached, and polling goes on until the timeout.
                return false;
            }
            // BitPosReached is limited to 0 to 7 by its property. With InvertInputBits, which is
            // on by default, a cleared bit means the position is reached.
            var bits = data.Data.Value;
            if (!InvertInputBits)
            {
                return bits[BitPosReached];
            }
            return !bits[BitPosReached];
        }

        /// <summary>
        /// Builds one value per output position, least significant bit first, and pairs it with a
        /// mask built from the used output bits.
        /// </summary>
        protected static DigitalArgument ByteBitMask2DigitalArgument(ByteBitMask input, int length, bool invertMask,
            ByteBitMask usedOutputBits)
        {
            var outputValue = new bool[length];
            var bitMask = 1;
            for (var i = 0; i < length; i++)
            {
                // Example: input 0b0100 with length 8 gives true only at index 2, and inverted
                // gives false only at index 2. Inversion flips every position, and the mask is
                // built from usedOutputBits separately.
                var outputSet = ((int)input & bitMask) != 0;
                if (invertMask)
                {
                    outputSet = !outputSet;
                }
                outputValue[i] = outputSet;
                bitMask <<= 1;
            }
            var outputMask = DigitalArgument.ConvertUIntToBoolArray((uint)usedOutputBits, length);
            return new DigitalArgument(outputValue, outputMask);
        }

        public override uint GetDefaultChannel(SpectralOperationBehavior behavior)
        {
            // Defaults are filled in only when none are set, so an existing DefaultChannels
            // dictionary is kept. The lookup itself is left to the base class.
            if (DefaultChannels == null)
            {
                DefaultChannels = new Dictionary<SpectralOperationBehavior, uint>
                {
                    { SpectralOperationBehavior.Reflection, 1 },
                    { SpectralOperationBehavior.Transmission, 3 },
                    { SpectralOperationBehavior.Transflective, 2 }
                };
            }
            return base.GetDefaultChannel(behavior);
        }
    }
}
