/*
 * Digital output channel for one byte at ByteOffset on its bus coupler. It keeps a logical bit
 * state corrected for polarity in _bitState. Initialisation seeds that state from the byte
 * currently on the bus, and readings return the cached state rather than hardware data. Writes
 * merge masked bits into the cache, invert them for ActiveLow, send the single byte, and only then
 * replace the cache.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Driver.Misc;
using CALREFEN.Composables;
using CALREFEN.Common.Data;
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver.Beckhoff
{
    [ComposableTypeAttribute(ComposableKind.DigitalOutput, "BeckhoffBuslinkDigOut", "Digital Output Channel (Buslink)")]
    public class BeckhoffBuslinkDigOutChannel : DigitalOutputChannelBase
    {
        #region Constants / Members

        private const int MessageSize = 8 / 8;
        private IBuslinkObjectAttributes _buslinkObject;
        /// <summary>
        /// Logical state of the eight outputs, after any ActiveLow inversion has been undone.
        /// </summary>
        private bool[] _bitState;

        #endregion Constants / Members
        #region Properties

        /// <summary> Generic root name </summary>
        public override string GenericRootName
        {
            get
            {
                return "Buslink DO";
            }
        }

        /// <summary> Handle to the coupler </summary>
        [ComposableLink(ComposableKind.Buslink, new[] { "BeckhoffBuslinkInterface", "SimBeckhoffBuslinkInterface", "BeckhoffEtherCATInterface" }, default(int), 1, 1)]
        public IComposableCollection<IBuslink> BusCouplers { get; set; }

        /// <summary> Hardware reference </summary>
        [PropertyAttribute("BusLinkByteOffset", "Byte Offset", "Hardware Reference", "BusLinkByteOffset_Description", 0, 0, 62)]
        public virtual uint ByteOffset { get; set; }

        /// <summary>
        /// With a Polarity other than ActiveHigh, every bit is inverted between the logical state
        /// and the bus byte, both when seeding and when writing.
        /// </summary>
        [PropertyAttribute("Polarity", "DigitalInOutPolarity", "Hardware Reference", "DigitalInOutPolarity_Description", DigitalInOutPolarity.ActiveHigh)]
        public DigitalInOutPolarity Polarity { get; set; }

        public override int Length
        {
            get
            {
                return MessageSize * 8;
            }
        }

        #endregion Properties
        #region IComposable members

        /// <summary> Initialized members </summary>
        public override void PreSubcomponentsInit()
        {
            _buslinkObject = null;
            BusCouplers.FirstOrDefault()?.RegisterForDataExchange(this, ByteOffset, MessageSize, BusDirection.Out);
        }

        /// <summary> Description: Completes the creation and initializes the system </summary>
        /// <returns>True if successful</returns>
        public override bool PostSubcomponentsInit()
        {
            // Eight false flags are the fallback when the current output byte cannot be read.
            _bitState = new bool[Length];
            bool result = base.PostSubcomponentsInit();
            IsInitialized = result;
            if (!result)
            {
                throw new NotInitializedException(UniqueID, "Error accessing digital output channel".Localize(), Name);
            }
            //Bus asserted to be initialized
            IBuslink buslink = BusCouplers.FirstOrDefault();
            _buslinkObject = buslink?.GetReadWriteOperationAttributes(BusDirection.Out, this);
            if (_buslinkObject == null)
            {
                throw new ComposableException(UniqueID, "Did not find any configured profibus or EtherCAT output", Name);
            }
            // The existing output byte is read back so the cache starts from the real hardware
            // value, with each bit inverted unless the channel is ActiveHigh.
            byte[] data = BusCouplers[0].ReadProcessData(_buslinkObject);
            if (data != null && data.Length > 0)
            {
                _bitState = DigitalArgument.ConvertUIntToBoolArray(data[0], Length).Select(b => Polarity == DigitalInOutPolarity.ActiveHigh ? b : !b).ToArray();
            }
            else
            {
                // Called when the coupler returns no data, leaving _bitState all false.
                DisableThreeState();
            }
            // Applied after the cache is seeded, so the default states act on the known current
            // values.
            SetDigitalOutputChannelsDefaultStates();
            return true;
        }

        #endregion IComposable members
        #region Device data

        protected override DigitalChannelData OnReading()
        {
            return new DigitalChannelData(UniqueID, Name, DateTime.Now, new DigitalArgument(_bitState));
        }

        /// <summary>
        /// Value and mask must both have exactly eight entries, or a DataServiceException is
        /// thrown.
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
            // Bits whose mask is set take the new value, and the others keep the cached value.
            // Example: mask with only index 0 set and value[0] true changes output 0 alone.
            bool[] bitStateNew = new bool[_bitState.Length];
            for (int inx = 0; inx < _bitState.Length; inx++)
            {
                if (data.Mask[inx])
                {
                    bitStateNew[inx] = data.Value[inx];
                }
                else
                {
                    bitStateNew[inx] = _bitState[inx];
                }
            }
            bool[] bitData = new bool[_bitState.Length];
            for (int inx = 0; inx < _bitState.Length; inx++)
            {
                bitData[inx] = (Polarity == DigitalInOutPolarity.ActiveHigh ? bitStateNew[inx] : !bitStateNew[inx]);
            }
            // The eight flags become one byte, the channel's whole message.
            byte[] dataNew = new byte[1] { (byte)DigitalArgument.ConvertBoolArrayToUInt(bitData) };
            BusCouplers[0].WriteProcessData(_buslinkObject, dataNew);
            // The cache is updated only after WriteProcessData returns, so a throwing write leaves
            // the previous state in place.
            _bitState = bitStateNew;
        }
        #endregion Device data
    }
}
