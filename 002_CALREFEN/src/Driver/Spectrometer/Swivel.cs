/*
 * Moves a swivel between an "in" and an "out" position through one digital output, optionally
 * waiting on a digital input feedback bit for each direction. ControlOut turns a bit mask and bit
 * values into the two output arguments, and ControlIn chooses the input bit to watch and whether
 * to invert it. The constructor registers the output bits with the parent unit, and Init must then
 * prepare the arguments and the feedback inversion. SwivelIn writes the output, polls feedback
 * every 20 ms until it matches or times out, then waits the settle delay. The last position is
 * cached, so repeating the same request does nothing.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Mcs6xx;

namespace CALREFEN.Driver.Spectrometer
{
    public class Swivel
    {
        /// <summary>
        /// Gets or sets configuration of the null feedback
        /// </summary>
        public class ControlIn
        {
            #region Properties

            public IDigitalInputChannel Channel { get; private set; }

            public bool InvertBits { get; private set; }

            public int BitIndex { get; private set; }

            #endregion

            /// <summary>
            /// Guards Init so the channel's InvertForSwivel flip is applied only once; a second
            /// flip would undo it.
            /// </summary>
            private bool _isInit;

            public ControlIn(IDigitalInputChannel channel, ByteBitMask bitMask, bool invertBits)
            {
                _isInit = false;

                Channel = channel;
                InvertBits = invertBits;
                // Set to -1 when no mask bit lies within the channel length, which turns off
                // feedback waiting in DoSwitch.
                BitIndex = ByteBitMask2FirstBitIndex(bitMask, Channel?.Length ?? 0);
            }

            public void Init()
            {
                if (Channel == null || _isInit)
                    return;

                if (Channel.InvertForSwivel)
                    InvertBits = !InvertBits;

                _isInit = true;
            }

            #region Private Parts

            /// <summary>
            /// Returns the index of the first bit
            /// </summary>
            /// <param name="input"></param>
            /// <param name="length"></param>
            /// <returns></returns>
            private static int ByteBitMask2FirstBitIndex(ByteBitMask input, int length)
            {
                // Example: mask 0b0100 with length 8 returns 2; bits at or above length are never
                // examined.
                int bitMask = 1;
                for (var iBit = 0; iBit < length; iBit++)
                {
                    // read flag
                    if (((int)input & bitMask) != 0)
                        return iBit;

                    // shift bit mask
                    bitMask <<= 1;
                }

                return -1;
            }

            #endregion
        }

        /// <summary>
        /// Gets or sets configuration for the out control parameters
        /// </summary>
        public class ControlOut
        {
            #region Fields

            private readonly ByteBitMask _bitMask;
            private readonly ByteBitMask _bitValues;

            private readonly bool _invertBits;

            private readonly int _length;

            #endregion

            /// <summary>
            /// Argument to switch with in, active high
            /// </summary>
            public DigitalArgument ArgIn { get; private set; }

            /// <summary>
            /// Fixed argument to switch with out, active high
            /// </summary>
            public DigitalArgument ArgOut { get; private set; }

            /// <summary>
            /// Delay after switching in milliseconds
            /// </summary>
            public int DelayMs { get; private set; }

            /// <summary>
            /// Interface to the hardware if available
            /// </summary>
            public IDigitalOutputChannel Channel { get; private set; }

            public ControlOut(IDigitalOutputChannel channel, ByteBitMask bitMask, bool invertBits, int delayMs,
                ByteBitMask bitValues = (ByteBitMask)0xFF)
            {
                Channel = channel;
                _bitMask = bitMask;
                _bitValues = bitValues;
                _invertBits = invertBits;
                DelayMs = delayMs;

                // Bit count of the channel, or 0 without a channel.
                _length = ((IDigitalInputChannel)Channel)?.Length ?? 0;
            }

            public void RegisterOutputBits(IMeasurementUnit parent)
            {
                Channel?.RegisterOutputBits(parent.UniqueID, _bitMask);
            }

            public void Init()
            {
                if (Channel == null)
                    return;

                // The arguments need an initialised channel, so this Init must follow the
                // channel's own initialisation.
                if (!Channel.IsInitialized)
                    throw new Exceptions.NotInitializedException(Channel.UniqueID, String.Empty, Channel.Name);

                // ArgIn and ArgOut share the same mask and carry opposite bit values.
                ArgIn = ByteBitMask2DigitalArgument(_invertBits);
                ArgOut = ByteBitMask2DigitalArgument(!_invertBits);
            }

            #region Protected and Private Parts

            protected DigitalArgument ByteBitMask2DigitalArgument(bool invertMask)
            {
                if (Channel == null)
                    return new DigitalArgument();

                bool[] convertedValues =
                    DigitalArgument.ConvertUIntToBoolArray((uint)_bitValues, _length);
                bool[] convertedMask =
                    DigitalArgument.ConvertUIntToBoolArray((uint)_bitMask, _length);

                // XOR with the channel's InvertForSwivel: when both flags are set or both are
                // clear, the values stay as they are. With the default values 0xFF, one argument
                // drives the masked bits high and the other drives them low.
                if (invertMask ^ Channel.InvertForSwivel)
                    for (int i = 0; i < convertedValues.Length; i++)
                        convertedValues[i] = !convertedValues[i];

                return new DigitalArgument(convertedValues, convertedMask);
            }

            #endregion
        }

        private const ByteBitMask FullByte = (ByteBitMask)0xFF;

        /// <summary>
        /// Null until the first switch, so the first SwivelIn call always writes, whatever the
        /// direction.
        /// </summary>
        private bool? _isIn;

        private readonly long _timeoutInMs;

        private readonly ControlIn _feedbackIn;
        private readonly ControlIn _feedbackOut;

        private readonly ControlOut _setOut;

        private readonly IMeasurementUnit _caller;

        public Swivel(ControlOut setOut, ControlIn feedbackIn, ControlIn feedbackOut, long timeoutInMs,
            IMeasurementUnit parent)
        {
            _feedbackIn = feedbackIn;
            _feedbackOut = feedbackOut;
            _setOut = setOut;
            // Output bits are registered at construction, before Init runs.
            _setOut?.RegisterOutputBits(parent);
            _timeoutInMs = timeoutInMs;
            _caller = parent;
        }

        /// <summary>
        /// SwivelIn relies on ArgIn and ArgOut being set by this call.
        /// </summary>
        public void Init()
        {
            _setOut?.Init();
            _feedbackIn?.Init();
            _feedbackOut?.Init();
        }

        public void SwivelIn(bool doIn, bool ignoreWait = false)
        {
            // Without an output control there is nothing to switch, and the cached position stays
            // unchanged.
            if (_setOut == null)
                return;

            // switch
            if (doIn)
            {
                if (_isIn != true)
                {
                    // ignoreWait skips only the settle delay, not the wait for feedback.
                    DoSwitch(_feedbackIn, _setOut, true, (ignoreWait ? 0 : _setOut.DelayMs));
                    // The cache is updated only after DoSwitch returns, so after a timeout the
                    // next request for this direction writes again.
                    _isIn = true;
                }
            }
            else
            {
                if (_isIn != false)
                {
                    DoSwitch(_feedbackOut, _setOut, false, (ignoreWait ? 0 : _setOut.DelayMs));
                    _isIn = false;
                }
            }
        }

        private void DoSwitch(ControlIn ctrlIn, ControlOut ctrlOut, bool doIn, int delayInMs)
        {
            // do hardware action
            ctrlOut.Channel.Write(doIn ? ctrlOut.ArgIn : ctrlOut.ArgOut, _caller.UniqueID);

            // is a feedback sensor available?
            if (ctrlIn != null && ctrlIn.BitIndex >= 0)
            {
                // The timeout is checked only after a failed read, so the wait can exceed
                // _timeoutInMs by about one 20 ms poll.
                var timer = new System.Diagnostics.Stopwatch();
                timer.Start();

                bool isReached;
                do
                {
                    System.Threading.Thread.Sleep(20);
                    isReached = PositionReached(ctrlIn);
                    if (!isReached && timer.ElapsedMilliseconds > _timeoutInMs)
                        throw new TimeoutException(
                            "Timeout waiting for reference standard acknowledge. Please check correct configuration of reference feedback bit."
                                .Localize());
                }
                while (!isReached);
            }

            // The settle delay runs after the feedback matched, or directly after the write when
            // no feedback bit is configured.
            System.Threading.Thread.Sleep(delayInMs);
        }

        private static bool PositionReached(ControlIn ctrlIn)
        {
            // A null read counts as not reached, so polling continues until the timeout.
            DigitalChannelData ret = ctrlIn.Channel.Read();
            if (ret == null)
                return false;

            // read feedback data
            bool[] data = ret.Data.Value;
            // InvertBits already includes the channel's InvertForSwivel flip applied in
            // ControlIn.Init.
            if (!ctrlIn.InvertBits)
                return data[ctrlIn.BitIndex];
            return !data[ctrlIn.BitIndex];
        }
    }
}
