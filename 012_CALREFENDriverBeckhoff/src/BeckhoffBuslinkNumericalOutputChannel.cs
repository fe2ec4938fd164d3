/*
 * Writes numeric values as 4-byte floats into the process image of the first linked bus coupler.
 * PreSubcomponentsInit reserves this channel's byte range with that coupler for analog output.
 * PostSubcomponentsInit, once base init succeeds, fetches the read/write attributes the coupler
 * assigned and throws if there are none or if base init failed. OnWriting caches the value and
 * sends it through those attributes. OnReading returns the cached value without touching hardware,
 * so it only reflects writes made through this object.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Beckhoff
{
    [ComposableType(ComposableKind.NumericalOutput, "BeckhoffBuslinkAnalogOutPort", "Numerical Output Channel (Buslink)")]
    public class BeckhoffBuslinkNumericalOutputChannel : NumericalOutputChannelBase
    {
        /// <summary>
        /// Four bytes because each value is sent as a single-precision float produced by
        /// BitConverter.GetBytes.
        /// </summary>
        private const int MessageSize = 4;
        private IBuslinkObjectAttributes _buslinkObject;
        /// <summary>
        /// Last value passed to OnWriting; it starts at 0 and is what OnReading reports.
        /// </summary>
        private double _valueCurrent;

        public override string GenericRootName
        {
            get { return "Buslink NO"; }
        }

        /// <summary> gets and sets the link to the BusCoupler </summary>
        [ComposableLink(ComposableKind.CommunicationDevice, new[] { "BeckhoffBuslinkInterface",
            "SimBeckhoffBuslinkInterface", "BeckhoffEtherCATInterface" }, 0, 1, 1)]
        public IComposableCollection<IBuslink> BusCouplers { get; set; }

        [Property("BusLinkByteOffset", "Byte Offset", "Hardware Reference", "BusLinkByteOffset_Description", 0, 0, 59)]
        public virtual uint ByteOffset { get; set; }

        public override NumericalMeasurementType MeasurementType { get; set; }

        public override void PreSubcomponentsInit()
        {
            // Cleared on every init; PostSubcomponentsInit sets it again from the coupler.
            _buslinkObject = null;
            MeasurementType = NumericalMeasurementType.None;
            // With no coupler linked, nothing is registered, and PostSubcomponentsInit then throws
            // because no attributes can be found.
            var busClamp = BusCouplers.FirstOrDefault();
            if (busClamp != null)
            {
                // ByteOffset is where this channel's four bytes start in the coupler's output
                // data.
                busClamp.RegisterForDataExchange(this, ByteOffset, MessageSize, BusDirection.AnalogOutput);
            }
        }

        public override bool PostSubcomponentsInit()
        {
            var result = base.PostSubcomponentsInit();

            if (result)
            {
                var busClamp = BusCouplers.FirstOrDefault();

                // The null-conditional call leaves the attributes null when no coupler is linked,
                // which leads to the exception below.
                _buslinkObject = busClamp?.GetReadWriteOperationAttributes(BusDirection.AnalogOutput, this);

                if (_buslinkObject == null)
                {
                    throw new ComposableException(this.UniqueID, "Did not find any configured profibus or EtherCAT output",
                        Name);
                }
            }

            // Set before the throw so that a failed init leaves the channel marked uninitialized,
            // which OnReading and OnWriting check.
            this.IsInitialized = result;
            if (!result)
            {
                throw new NotInitializedException(UniqueID, "Error accessing analog output channel".Localize(), Name);
            }

            // Always true, because every failure path throws instead.
            return true;
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns>The channel data holding the last written value.</returns>
        protected override NumericalChannelData OnReading()
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, "", Name);
            }

            // No bus read happens here: the value is the cached one, with the current time as its
            // timestamp.
            return new NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now,
                _valueCurrent);
        }

        protected override void OnWriting(double data)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, "", Name);
            }

            _valueCurrent = data;
            // The cast to float can lose precision; for example, 0.1 is stored as the nearest
            // float, about 0.100000001. The bytes are in the machine's byte order.
            byte[] bytesToWrite = BitConverter.GetBytes((float) _valueCurrent);
            // Index 0 is the same coupler that FirstOrDefault picked during init.
            BusCouplers[0].WriteProcessData(_buslinkObject, bytesToWrite);
        }
    }
}
