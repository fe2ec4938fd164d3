/*
 * Numerical input channel that registers four bytes at ByteOffset on its bus coupler during
 * pre-init and fetches their read attributes after base init. Each reading fetches those bytes and
 * interprets them as a single-precision float.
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
    [ComposableTypeAttribute(ComposableKind.NumericalInput, "BeckhoffBuslinkAnalogInPort", "Numerical Input Channel (Buslink)")]
    public class BeckhoffBuslinkNumericalInputChannel : NumericalInputChannelBase
    {
        #region Constants / Members

        /// <summary>
        /// Four bytes, the size of one float.
        /// </summary>
        private const int MessageSize = 32 / 8;
        private IBuslinkObjectAttributes _buslinkObject;

        #endregion Constants / Members
        #region Properties

        /// <summary> Generic root name </summary>
        public override string GenericRootName
        {
            get
            {
                return "Buslink NI";
            }
        }

        /// <summary> Handle to the coupler </summary>
        [ComposableLink(ComposableKind.Buslink, new[] { "BeckhoffBuslinkInterface", "SimBeckhoffBuslinkInterface", "BeckhoffEtherCATInterface" }, default(int), 1, 1)]
        public IComposableCollection<IBuslink> BusCouplers { get; set; }

        /// <summary> Hardware reference </summary>
        [PropertyAttribute("BusLinkByteOffset", "Byte Offset", "Hardware Reference", "BusLinkByteOffset_Description", 0, 0, 59)]
        public virtual uint ByteOffset { get; set; }

        /// <summary>
        /// Reset to Unknown in every pre-init and passed unchanged into each reading.
        /// </summary>
        public override NumericalMeasurementType MeasurementType { get; set; }
        #endregion Properties
        #region IComposable members

        /// <summary> Initialized members </summary>
        public override void PreSubcomponentsInit()
        {
            _buslinkObject = null;
            MeasurementType = NumericalMeasurementType.Unknown;
            // Only the first linked coupler is used, and nothing is registered if none is linked.
            // PostSubcomponentsInit then fetches the attributes for this registration.
            BusCouplers.FirstOrDefault()?.RegisterForDataExchange(this, ByteOffset, MessageSize, BusDirection.In);
        }

        /// <summary> Description: Completes the creation and initializes the system </summary>
        /// <returns>True if successful</returns>
        public override bool PostSubcomponentsInit()
        {
            bool result = base.PostSubcomponentsInit();
            if (result)
            {
                //Bus asserted to be initialized
                IBuslink buslink = BusCouplers.FirstOrDefault();
                _buslinkObject = buslink?.GetReadWriteOperationAttributes(BusDirection.In, this);
                if (_buslinkObject == null)
                {
                    throw new ComposableException(UniqueID, "Did not find any configured profibus or EtherCAT input", Name);
                }
            }
            // The flag is set before the failure check, so a failed base init leaves the channel
            // marked uninitialised.
            IsInitialized = result;
            if (!result)
            {
                throw new NotInitializedException(UniqueID, "Error accessing analog input channel".Localize(), Name);
            }
            // Always true here, because every failure path throws.
            return true;
        }

        #endregion IComposable members
        #region Device data

        protected override NumericalChannelData OnReading()
        {
            // Readings before a successful initialisation throw instead of reaching the bus.
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, "", Name);
            }
            byte[] buffer32 = BusCouplers[0].ReadProcessData(_buslinkObject);
            // BitConverter.ToSingle takes the first four bytes in the machine's byte order, with
            // no scaling.
            return new NumericalChannelData(UniqueID, Name, MeasurementType, DateTime.Now, BitConverter.ToSingle(buffer32, 0));
        }
        #endregion Device data
    }
}
