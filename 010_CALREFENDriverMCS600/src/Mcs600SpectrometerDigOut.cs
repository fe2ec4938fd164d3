/*
 * Exposes a frame's digital outputs as a channel of 1 to 7 bits. It keeps a cached bit array:
 * reads return the cache, and writes go to the frame first. Only a successful frame write updates
 * the cache, and then only for the bits its mask selects. Initialization reads general slot
 * information and sizes the cache before default states are applied. That slot information is
 * later used for the hardware ini entries.
 */
using System.Linq;

using static CALREFEN.Driver.MCS600.EthspecOem;

using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Actions;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.MCS600
{
    /// <summary>
    /// MCS600 spectrometer digital out composable.
    /// </summary>
    [ComposableType(ComposableKind.DigitalOutputChannel, "MCS600|CORONA PLUS Digital Out")]
    public class Mcs600SpectrometerDigOut : DigitalOutputChannelBase
    {
        /// <summary>
        /// Link: MCS600 frame.
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "MCS600|CORONA PLUS Frame" })]
        public IComposableCollection<Mcs600SpectrometerFrame> Frames { get; set; }

        /// <summary>
        /// Default 7, allowed range 1 to 7. It sets both Length and the size of the cached bit
        /// array, so write data must match it exactly.
        /// </summary>
        [Property("bitarraylength", "No. Of Bits", "Hardware Reference", "Number of bits exposed",
            7u, 1u, 7u, IsVisible = true)]
        public uint BitArrayLength { get; set; }

        [Property("InvertBits", "Invert output bits", "Hardware Reference",
            "Adapt switching behaviour", false, IsVisible = false)]
        public bool InvertBits { get; set; }

        public override int Length => (int)BitArrayLength;

        /// <summary>
        /// The frame's IsCoronaPlus flag gives the base value, and InvertBits flips it; with no
        /// frame the base is false. For example, an IsCoronaPlus frame with InvertBits set yields
        /// false.
        /// </summary>
        public override bool InvertForSwivel
        {
            get
            {
                var invert = Frame?.IsCoronaPlus ?? false;
                return InvertBits ? !invert : invert;
            }
        }

        /// <summary>
        /// The first linked frame is used; code below dereferences it without a null check, so a
        /// frame link is required.
        /// </summary>
        internal Mcs600SpectrometerFrame Frame => Frames.FirstOrDefault();

        /// <summary>
        /// Cached output state, one entry per exposed bit; it only reflects what was written
        /// successfully through OnWriting.
        /// </summary>
        private bool[] _bitState;
        private slot_information_t _info;

        /// <inheritdoc />
        public override bool PostSubcomponentsInit()
        {
            // Slot information is fetched before base initialization, so WriteHardwareInfoToIni
            // can use it even if the base init returns false.
            _info = new slot_information_t();
            Frame.GetSlotInfoGeneral(6, ref _info);

            if (!base.PostSubcomponentsInit())
                return false;

            // OnWriting checks lengths against this array, so it is allocated before any write,
            // including the default states applied below.
            _bitState = new bool[BitArrayLength];

            IsInitialized = true;

            SetDigitalOutputChannelsDefaultStates();

            return true;
        }

        /// <summary>
        /// Reading the values from the MCS600 spectrometer digital out composable requires this override.
        /// </summary>
        /// <returns>Returns wanted value.</returns>
        protected override DigitalChannelData OnReading()
        {
            // The value comes from the cache, not from reading the hardware back.
            return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(_bitState));
        }

        /// <summary>
        /// Writing new value to the MCS600 spectrometer digital out composable requires this override.
        /// </summary>
        /// <param name="data">New value.</param>
        protected override void OnWriting(DigitalArgument data)
        {
            // Value and mask must both have exactly BitArrayLength entries, otherwise nothing is
            // sent to the frame.
            if (data.Value.Length != data.Mask.Length)
            {
                throw new DataServiceException(UniqueID, $"Wrong mask length for writing digital output", Name);
            }
            if (data.Value.Length != _bitState.Length)
            {
                throw new DataServiceException(UniqueID, $"Wrong data length for writing digital output", Name);
            }

            // The cache changes only after the frame accepts the write; on failure it keeps the
            // previous state and an exception is thrown.
            if (Frame.WriteDigitalOut(data.Value, data.Mask))
            {
                for (var i = 0; i < _bitState.Length; ++i)
                {
                    // Only masked bits are copied. For example, mask [true, false] with value
                    // [true, true] sets bit 0 and leaves bit 1 as it was.
                    if (data.Mask[i])
                    {
                        _bitState[i] = data.Value[i];
                    }
                }
            }
            else
            {
                throw new DataServiceException(UniqueID, $"error writing digital output", Name);
            }
        }

        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            // Restrict hardware info to active slots only
            if (_info.ident_info.device_present == 0)
                return;

            // Slot type and board serial are both derived from the slot information read during
            // PostSubcomponentsInit.
            ini.WriteIniValue(section, "Type", EthspecOem.GetSlotType(ref _info));

            ini.WriteIniValue(section, "Board-serial", EthspecOem.GetSerialIBM(_info));
        }

        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            // Only another digital out on the same frame is passed on to the shared digital I/O
            // check; outputs on other frames and other composable kinds are ignored.
            if (composable is Mcs600SpectrometerDigOut mcs600SpectrometerDigOut)
            {
                if (Frame != mcs600SpectrometerDigOut.Frame)
                    return;

                AdvertiseAndCheckInternalDio(composable);
            }
        }

        public override bool RefreshConfigurationProperties()
        {
            // The base result is ignored and true is always returned; InvertBits is shown only
            // according to ServiceMode.
            base.RefreshConfigurationProperties();
            ShowConfigurationProperty(ComposableProperties, nameof(InvertBits), ServiceMode);
            return true;
        }
    }
}
