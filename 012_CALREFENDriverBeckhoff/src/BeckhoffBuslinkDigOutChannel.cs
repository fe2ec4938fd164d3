/*
 * Digital output channel that drives eight bits held in one byte of the first linked bus coupler.
 * The logical bit state is kept in _bitState. PostSubcomponentsInit seeds it by reading the
 * current output byte back, and OnReading returns it without accessing the bus. OnWriting merges
 * the masked bits into it, applies polarity and writes the packed byte, so the inversion happens
 * only at the bus boundary and _bitState holds logical values.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using System;
using System.Linq;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    ///     Digital Output channel use an EtherCAT bus coupler
    /// </summary>
    [ComposableType(ComposableKind.DigitalOutChannel, "BeckhoffBuslinkDigOut", "Digital Output Channel (Buslink)")]
    public class BeckhoffBuslinkDigOutChannel : DigitalOutputChannelBase
    {
        private const int MessageSize = 1;
        private IBuslinkObjectAttributes _buslinkObject;
        /// <summary>
        /// Logical, polarity-corrected state of the 8 bits, used as the base for masked writes.
        /// </summary>
        private bool[] _bitState;

        public override string GenericRootName => "Buslink DO";

        /// <summary>
        ///     EtherCAT bus couplers list
        /// </summary>
        [ComposableLink(ComposableKind.DigitalOutputSource, new[] { "BeckhoffBuslinkInterface", "SimBeckhoffBuslinkInterface", "BeckhoffEtherCATInterface" }, 0, 1, 1)]
        public IComposableCollection<IBuslink> BusCouplers { get; set; }

        [Property("BusLinkByteOffset", "Byte Offset", "Hardware Reference", "BusLinkByteOffset_Description", 0, 0, 62)]
        public virtual uint ByteOffset { get; set; }

        [Property("Polarity", "DigitalInOutPolarity", "Hardware Reference", "DigitalInOutPolarity_Description", DigitalInOutPolarity.ActiveHigh)]
        public DigitalInOutPolarity Polarity { get; set; }

        public override int Length => 8;

        public override void PreSubcomponentsInit()
        {
            _buslinkObject = null;
            BusCouplers.FirstOrDefault()?.RegisterForDataExchange(this, ByteOffset, MessageSize, BusDirection.Output);
        }

        public override bool PostSubcomponentsInit()
        {
            // Allocated before base initialization, so the array is full-length and all false even
            // if the read-back below yields nothing.
            _bitState = new bool[Length];
            var isInitialized = base.PostSubcomponentsInit();
            IsInitialized = isInitialized;
            if (isInitialized == false)
            {
                throw new NotInitializedException(UniqueID, "Error accessing digital output channel".Localize(), Name);
            }

            _buslinkObject = BusCouplers.FirstOrDefault()?.GetReadWriteOperationAttributes(BusDirection.Output, this);
            if (_buslinkObject == null)
            {
                throw new ComposableException(UniqueID, "Did not find any configured profibus or EtherCAT output", Name);
            }

            // Reads the current output image so the cached state matches the hardware before the
            // default states are applied.
            var data = BusCouplers[0].ReadProcessData(_buslinkObject);
            if (data == null || data.Length == 0)
            {
                // When nothing is read back, DisableThreeState is called and _bitState stays all
                // false.
                DisableThreeState();
            }
            else
            {
                _bitState = DigitalArgument.ConvertUIntToBoolArray(data[0], Length);
                if (Polarity != DigitalInOutPolarity.ActiveHigh)
                {
                    // With any polarity other than ActiveHigh, the raw bits are inverted into
                    // logical values.
                    _bitState = _bitState.Select(b => !b).ToArray();
                }
            }
            SetDigitalOutputChannelsDefaultStates();
            return true;
        }

        protected override DigitalChannelData OnReading()
        {
            return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(_bitState));
        }

        /// <summary>
        /// Only bits whose mask is true take the new value; the others keep their cached value.
        /// Example: with a mask true only at index 2 and value true there, index 2 becomes true and
        /// indexes 0, 1 and 3–7 are copied from _bitState. With ActiveLow, all eight bits are then
        /// inverted before packing.
        /// </summary>
        protected override void OnWriting(DigitalArgument data)
        {
            if (data.Value.Length != data.Mask.Length)
            {
                throw new DataServiceException(UniqueID, "Wrong mask length for writing digital output", Name);
            }

            if (data.Value.Length != _bitState.Length)
            {
                throw new DataServiceException(UniqueID, "Wrong data length for writing digital output", Name);
            }

            var bitState = new bool[_bitState.Length];
            for (var i = 0; i < _bitState.Length; i++)
            {
                if (data.Mask[i])
                {
                    bitState[i] = data.Value[i];
                }
                else
                {
                    bitState[i] = _bitState[i];
                }
            }

            var finalState = new bool[_bitState.Length];
            for (var i = 0; i < _bitState.Length; i++)
            {
                finalState[i] = Polarity == DigitalInOutPolarity.ActiveHigh ? bitState[i] : !bitState[i];
            }
            // The eight booleans are packed into a single byte, matching MessageSize 1.
            var buffer = new[] { (byte)DigitalArgument.ConvertBoolArrayToUInt(finalState) };
            BusCouplers[0].WriteProcessData(_buslinkObject, buffer);
            // The cache is updated only after WriteProcessData returns, so a write that throws
            // leaves the previous state in place.
            _bitState = bitState;
        }

    }
}
