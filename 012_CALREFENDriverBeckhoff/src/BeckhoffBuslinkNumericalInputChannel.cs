/*
 * Numerical input channel that reads four bytes from the first linked bus coupler and interprets
 * them as a 32-bit float. PreSubcomponentsInit reserves 4 bytes at ByteOffset, and
 * PostSubcomponentsInit looks up the coupler's attributes for this channel. OnReading converts
 * each read without scaling and reports measurement type Unknown.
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
    ///     Numeric input channel use an EtherCAT bus coupler
    /// </summary>
    [ComposableType(ComposableKind.NumericalInChannel, "BeckhoffBuslinkAnalogInPort", "Numerical Input Channel (Buslink)")]
    public class BeckhoffBuslinkNumericalInputChannel : NumericalInputChannelBase
    {
        /// <summary>
        /// Four bytes, the size of one single-precision float.
        /// </summary>
        private const int MessageSize = 4;
        private IBuslinkObjectAttributes _buslinkObject;

        public override string GenericRootName => "Buslink NI";

        /// <summary>
        ///     EtherCAT bus coupler list
        /// </summary>
        [ComposableLink(ComposableKind.NumericalInputSource, new[] { "BeckhoffBuslinkInterface", "SimBeckhoffBuslinkInterface", "BeckhoffEtherCATInterface" }, 0, 1, 1)]
        public IComposableCollection<IBuslink> BusCouplers { get; set; }

        [Property("BusLinkByteOffset", "Byte Offset", "Hardware Reference", "BusLinkByteOffset_Description", 0, 0, 59)]
        public virtual uint ByteOffset { get; set; }

        public override NumericalMeasurementType MeasurementType => NumericalMeasurementType.Unknown;

        public override void PreSubcomponentsInit()
        {
            _buslinkObject = null;
            BusCouplers.FirstOrDefault()?.RegisterForDataExchange(this, ByteOffset, MessageSize, BusDirection.Input);
        }

        public override bool PostSubcomponentsInit()
        {
            var isInitialized = base.PostSubcomponentsInit();
            if (isInitialized)
            {
                _buslinkObject = BusCouplers.FirstOrDefault()?.GetReadWriteOperationAttributes(BusDirection.Input, this);
                if (_buslinkObject == null)
                {
                    throw new ComposableException(UniqueID, "Did not find any configured profibus or EtherCAT input", Name);
                }
            }

            IsInitialized = isInitialized;
            if (isInitialized == false)
            {
                throw new NotInitializedException(UniqueID, "Error accessing analog input channel".Localize(), Name);
            }

            // The method returns true or throws; a failed base initialization becomes
            // NotInitializedException.
            return true;
        }

        protected override NumericalChannelData OnReading()
        {
            // Rejects reads made before initialization or after a failed initialization.
            if (IsInitialized == false)
            {
                throw new NotInitializedException(UniqueID, "", Name);
            }

            // BitConverter decodes bytes 0–3 in host byte order. A null result throws
            // ArgumentNullException, and fewer than four bytes throws ArgumentException.
            var data = BusCouplers[0].ReadProcessData(_buslinkObject);
            var result = new NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now,
                BitConverter.ToSingle(data, 0));
            return result;
        }
    }
}
