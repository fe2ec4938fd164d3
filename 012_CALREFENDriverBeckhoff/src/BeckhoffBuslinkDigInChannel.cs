/*
 * Digital input channel that reads one byte from the first linked bus coupler and exposes it as
 * eight boolean bits. PreSubcomponentsInit registers a 1-byte input at ByteOffset with the
 * coupler. PostSubcomponentsInit fetches the attributes the coupler assigned to this channel, and
 * OnReading passes them to ReadProcessData on every read.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using System;
using System.Linq;
using System.ServiceModel;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    ///     Digital Input Channel use an EtherCAT bus coupler
    /// </summary>
    [ComposableType(ComposableKind.DigitalInChannel, "BeckhoffBuslinkDigIn", "Digital Input Channel (Buslink)")]
    public class BeckhoffBuslinkDigInChannel : DigitalInputChannelBase
    {
        private const int MessageSize = 1;
        private IBuslinkObjectAttributes _buslinkObject;

        public override string GenericRootName => "Buslink DI";

        /// <summary>
        ///     EtherCAT bus coupler list
        /// </summary>
        [ComposableLink(ComposableKind.DigitalInputSource, new[] { "BeckhoffBuslinkInterface", "SimBeckhoffBuslinkInterface", "BeckhoffEtherCATInterface" }, 0, 1, 1)]
        public IComposableCollection<IBuslink> BusCouplers { get; set; }

        [Property("BusLinkByteOffset", "Byte Offset", "Hardware Reference", "BusLinkByteOffset_Description", 0, 0, 62)]
        public virtual uint ByteOffset { get; set; }


        public override int Length => 8;

        public override void PreSubcomponentsInit()
        {
            _buslinkObject = null;
            // With no linked coupler nothing is registered, and PostSubcomponentsInit later throws
            // because it finds no attributes.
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

            // The method returns true or throws; a failed base initialization is reported as
            // NotInitializedException.
            IsInitialized = isInitialized;
            if (isInitialized == false)
            {
                throw new NotInitializedException(UniqueID, "Error accessing digital input channel".Localize(), Name);
            }

            return true;
        }

        protected override DigitalChannelData OnReading()
        {
            // Indexes the collection directly, so at least one coupler must be linked. A null or
            // empty result becomes a CommunicationException, and only data[0] is used.
            var data = BusCouplers[0].ReadProcessData(_buslinkObject);

            if (data == null || data.Length == 0)
            {
                throw new CommunicationException("Can not read data from bus coupler");
            }

            // The byte is expanded to Length, that is 8, booleans, one per bit.
            var result = new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now,
                new DigitalArgument(DigitalArgument.ConvertUIntToBoolArray(data[0], Length)));
            return result;
        }
    }
}
