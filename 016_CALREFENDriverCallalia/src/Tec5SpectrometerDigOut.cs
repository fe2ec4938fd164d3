using System;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Callalia
{

    [ComposableType(ComposableKind.DigitalOutputChannel, "CALLALIA Digital Out")]
    public class Tec5SpectrometerDigOut :
        DigitalOutputChannelBase
    {
        /// <summary>
        /// Available frames
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame,
            new string[] { "CALLALIA Frame USB", "CALLALIA Frame PCI", "CALLALIA Frame Ethernet",
			"CALLALIA Frame USB Legacy", "CALLALIA Frame PCI Legacy" })]
        public IComposableCollection<ITec5Frame> Frames { get; set; }

        private ITec5Frame Frame
        {
            get
            {
                // Only the first linked frame is written; with no frame linked this is null and a
                // masked write fails on it.
                return Frames.FirstOrDefault();
            }
        }

        /// <summary>
        /// Number of digital outputs
        /// </summary>
        [Property("bitarraylength", "No. Of Bits", "Hardware Reference",
                "Number of bits exposed", 1, AvailableValues = new object[] { 1, 2, 3 },
        EditorType = CALREFEN.Common.Constants.EditorType.SpinBox)]
        public int BitArrayLength { get; set; }

        /// <summary>
        /// Set digital bits to high or low in active state
        /// </summary>
        [Property("IsHighActive", "High active", "Hardware Reference",
                "Polarity", false)]
        public bool IsHighActive { get; set; }

        /// <summary>
        /// Number of bits exposed
        /// </summary>
        public override int Length { get { return BitArrayLength; } }

        private bool[] _bitState;

        /// <summary>
        /// Implementation of interface defined method
        /// </summary>
        /// <returns></returns>
        public override bool PostSubcomponentsInit()
        {
            if (!base.PostSubcomponentsInit())
            {
                return false;
            }

            // Sized from BitArrayLength at init time; changing that property later does not resize
            // it, so write lengths are checked against this size.
            _bitState = new bool[Length];

            // Marked initialized before the defaults are applied, so the default-state writes pass
            // the base class's initialization check.
            IsInitialized = true;

            SetDigitalOutputChannelsDefaultStates();
            return true;
        }

        /// <summary>
        /// Implementation of interface-defined method
        /// </summary>
        /// <returns></returns>
        protected override DigitalChannelData OnReading()
        {
            // Returns the cached state of the last successful writes rather than reading the
            // hardware back.
            return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(_bitState));
        }

        /// <summary>
        /// Implementation of interface-defined method
        /// </summary>
        /// <param name="data"></param>
        protected override void
        OnWriting(DigitalArgument data)
        {
            // Value and mask must line up one to one and match the configured bit count, else
            // nothing is written.
            if (data.Value.Length != data.Mask.Length)
            {
                throw new DataServiceException(UniqueID, "Wrong mask length for writing digital output", Name);
            }

            if (data.Value.Length != _bitState.Length)
            {
                throw new DataServiceException(UniqueID, "Wrong data length for writing digital output", Name);
            }

            for (int i = 0; i < _bitState.Length; ++i)
            {
                // Unmasked bits are left untouched on the hardware and in the cache.
                if (data.Mask[i])
                {
                    bool value = data.Value[i];

                    // The value is inverted unless IsHighActive is set, so in the default
                    // low-active mode true ends up as a low level.
                    if (IsHighActive == false)
                    {
                        value = !value;
                    }
                    bool error;

                    switch (i)
                    {
                    case (0):
                        error = Frame.WriteDigitalOut1(value);
                        break;
                    case (1):
                        error = Frame.WriteDigitalOut2(value);
                        break;
                    case (2):
                        error = Frame.WriteDigitalOut3(value);
                        break;
                    default:
                        // Reached only if the configured length exceeds 3, which the property's
                        // listed values do not offer.
                        throw new DataServiceException(UniqueID, String.Format("digital output {0} not supported", i), Name);
                    }
                    // The frame write returns true on success, so false here means the write
                    // failed.
                    if (!error)
                    {
                        throw new DataServiceException(UniqueID, "error writing digital output", Name);
                    }
                    // The cache is updated only after a successful write, and it stores the
                    // caller's value, not the inverted level.
                    _bitState[i] = data.Value[i];
                }
            }
        }
	}
}
