/*
 * Simulates a digital input channel attached to a simulated spectrometer frame. After base
 * initialization succeeds, it allocates one state entry per bit and sends each channel's bit
 * function to the frame, which the frame later uses for its impulse counters. Each reading either
 * copies the bits last written by a digital output on the same frame or draws random bits. Counter
 * resets are passed on to the frame. The duplicate check only compares inputs that share the first
 * linked frame.
 */
using System;
using System.Linq;

using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus;

using CALREFEN.Composables;

using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Logging;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    [ComposableType(ComposableKind.DigitalInputChannel, "Simulation")]
    public class SimSpectrometerDigitalInput : DigitalInputChannelBase, IMultifunctionalDigitalInputChannel
    {
        /// <summary>
        /// Holds the current state of each bit. Its length is fixed from BitArrayLength at
        /// PostSubcomponentsInit, and every reading overwrites it.
        /// </summary>
        private bool[] _bitState;

        /// <summary>
        /// Only the first linked frame is used; FirstOrDefault yields null when no frame is linked.
        /// </summary>
        private SimSpectrometerFrame Frame => Frames.FirstOrDefault();

        /// <summary>
        /// Defaults to 5 bits with an allowed range of 1 to 16. It sets both Length and the size of
        /// the state array.
        /// </summary>
        [Property("bitarraylength", "No. Of Bits", "Simulation", "Number of bits exposed", 5u, 1u, 16u)]
        public uint BitArrayLength { get; set; }

        [ComposableLink(ComposableKind.SpectrometerFrame, "Simulation")]
        public IComposableCollection<SimSpectrometerFrame> Frames { get; set; }

        /// <summary>
        /// When true, readings copy the frame's LastSetBits instead of producing random values.
        /// </summary>
        [Property("UseValuesOfDigitalOut", "Use values of digital output", "Simulation", "Reuse values set by corresponding digital output", false, IsVisible = true)]
        public bool UseValuesOfDigitalOut { get; set; }


        public override int Length => (int)BitArrayLength;

        #region Properties

        /// <summary>
        /// Only four bit functions can be configured; GetBitFunctionConfiguration reports
        /// BitFunction.Normal for channels 4 and above.
        /// </summary>
        [Property("ModeDI0", "DigitalInMode.DI0", PropertyCategories.HardwareReference, "DigitalInMode.Description", BitFunction.Normal, SortOrder = DigitalInPropertySortOrder + 0)]
        public BitFunction BitFunction0 { get; set; }

        [Property("ModeDI1", "DigitalInMode.DI1", PropertyCategories.HardwareReference, "DigitalInMode.Description", BitFunction.Normal, SortOrder = DigitalInPropertySortOrder + 1)]
        public BitFunction BitFunction1 { get; set; }
        
        [Property("ModeDI2", "DigitalInMode.DI2", PropertyCategories.HardwareReference, "DigitalInMode.Description", BitFunction.Normal, SortOrder = DigitalInPropertySortOrder + 2)]
        public BitFunction BitFunction2 { get; set; }
        
        [Property("ModeDI3", "DigitalInMode.DI3", PropertyCategories.HardwareReference, "DigitalInMode.Description", BitFunction.Normal, SortOrder = DigitalInPropertySortOrder + 3)]
        public BitFunction BitFunction3 { get; set; }

        #endregion

        #region Initialization

        public override bool PostSubcomponentsInit()
        {
            if (!base.PostSubcomponentsInit())
            {
                return false;
            }

            // The array must exist before SetConfig, which loops over its length.
            _bitState = new bool[BitArrayLength];
            SetConfig();

            return true;
        }

        /// <summary>
        /// Registers the bit function of every channel from 0 to Length-1 with the frame and stops
        /// at the first channel that reports failure. With BitArrayLength 5, channels 0 to 3 send
        /// their configured function and channel 4 sends Normal.
        /// </summary>
        private bool SetConfig()
        {
            var eval = true;

            for (uint ii = 0; eval && ii < _bitState.Length; ++ii)
            {
                eval = SetBitFunctionConfigurationInternal(ii);
            }

            return eval;
        }

        #endregion

        protected override DigitalChannelData OnReading()
        {
            // The generator is reseeded from the current millisecond on each call, so two reads at
            // the same millisecond value produce the same bit pattern.
            var random = new Random(CalrefenDateTime.Now.Millisecond);
            var lasBits = Frame.LastSetBits;
            for (var ii = 0; ii < _bitState.Length; ++ii)
            {
                if (UseValuesOfDigitalOut)
                {
                    // Bits beyond the frame's array read as false, and so do all bits when no
                    // output has written yet. For example, 5 input bits against 8 output bits take
                    // output bits 0 to 4.
                    _bitState[ii] = lasBits != null && ii < lasBits.Length && lasBits[ii];
                }
                else
                {
                    // Next(10) returns 0 to 9, so values 6 to 9 give false and 0 to 5 give true.
                    // Each bit is therefore true with probability 0.6.
                    if (random.Next(10) > 5)
                    {
                        _bitState[ii] = false;
                    }
                    else
                    {
                        _bitState[ii] = true;
                    }
                }
            }

            return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(_bitState));
        }

        #region Advertise & Check

        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            // Only other simulated inputs on the same frame reach the shared digital I/O check;
            // other composable types and inputs on different frames are ignored.
            var dio = composable as SimSpectrometerDigitalInput;
            if (dio != null)
            {
                if (Frame != dio.Frame)
                {
                    return;
                }

                AdvertiseAndCheckInternalDio(composable);
            }
        }
        #endregion

        #region IMultifunctionalDigitalInputChannel

        /// <summary>
        /// Get bit function configuration
        /// </summary>
        /// <param name="channel">Device channel index</param>
        /// <returns>Bit function configuration</returns>
        public BitFunctionConfiguration GetBitFunctionConfiguration(uint channel)
        {
            // Channels outside 0 to 3 keep this default and report Normal.
            var bf = BitFunction.Normal;
            switch (channel)
            {
                case 0:
                    bf = BitFunction0;
                    break;

                case 1:
                    bf = BitFunction1;
                    break;

                case 2:
                    bf = BitFunction2;
                    break;

                case 3:
                    bf = BitFunction3;
                    break;
            }

            return new BitFunctionConfiguration { ChannelIndex = channel, Function = bf };
        }

        /// <summary>
        /// Set bit function configuration
        /// </summary>
        /// <param name="channel">Device channel index</param>
        private bool SetBitFunctionConfigurationInternal(uint channel)
        {
            var cfg = GetBitFunctionConfiguration(channel);
            // The frame stores or replaces this channel's entry in its bit configuration list.
            Frame.SetBitConfiguration(channel, cfg.Function);

            return true;
        }

        /// <summary>
        /// Reset diginc function counter
        /// </summary>
        /// <param name="channel">Device channel index</param>
        /// <param name="value">Counter value</param>
        /// <returns>True when successfull</returns>
        public bool Reset(uint channel, uint value)
        {
            if (channel > BitArrayLength)
                throw new ArgumentOutOfRangeException(nameof(channel));

            // The frame keeps value as the counter base and restarts elapsed-time counting from
            // now, so GetDiginCounters reports value plus the time since this call.
            Frame.ResetDiginCounter(channel, value);
            return true;
        }

        #endregion
    }
}
