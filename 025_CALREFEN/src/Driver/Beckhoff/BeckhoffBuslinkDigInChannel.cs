/*
 * Digital input channel that registers one byte at ByteOffset on its bus coupler during pre-init
 * and fetches that byte's read attributes after base init. Each reading takes the byte's process
 * data and turns the first byte into eight boolean inputs.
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
    [ComposableTypeAttribute(ComposableKind.DigitalInput, "BeckhoffBuslinkDigIn", "Digital Input Channel (Buslink)")]
    public class BeckhoffBuslinkDigInChannel : DigitalInputChannelBase
    {
        #region Constants / Members

        /// <summary>
        /// One byte of process data per channel.
        /// </summary>
        private const int MessageSize = 8 / 8;
        private IBuslinkObjectAttributes _buslinkObject;

        #endregion Constants / Members
        #region Properties

        /// <summary> Generic root name </summary>
        public override string GenericRootName
        {
            get
            {
                return "Buslink DI";
            }
        }

        /// <summary> Handle to the coupler </summary>
        [ComposableLink(ComposableKind.Buslink, new[] { "BeckhoffBuslinkInterface", "SimBeckhoffBuslinkInterface", "BeckhoffEtherCATInterface" }, default(int), 1, 1)]
        public IComposableCollection<IBuslink> BusCouplers { get; set; }

        /// <summary> Hardware reference </summary>
        [PropertyAttribute("BusLinkByteOffset", "Byte Offset", "Hardware Reference", "BusLinkByteOffset_Description", 0, 0, 62)]
        public virtual uint ByteOffset { get; set; }

        /// <summary>
        /// Eight bits, derived from the one-byte message size.
        /// </summary>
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
            // Only the first linked coupler is used, and nothing is registered if none is linked.
            // The attributes fetched in PostSubcomponentsInit depend on this registration.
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
                // These attributes identify this channel's byte in every later ReadProcessData
                // call.
                _buslinkObject = buslink?.GetReadWriteOperationAttributes(BusDirection.In, this);
                if (_buslinkObject == null)
                {
                    throw new ComposableException(UniqueID, "Did not find any configured profibus or EtherCAT input",
                        Name);
                }
            }
            // The flag is set before the failure check, so a failed base init leaves the channel
            // marked uninitialised.
            IsInitialized = result;
            if (!result)
            { 
                throw new NotInitializedException(UniqueID, "Error accessing digital input channel".Localize(), Name);
            }
            // Always true here, because every failure path throws.
            return true;
        }

        #endregion IComposable members
        #region Device data

        protected override DigitalChannelData OnReading()
        {
            byte[] data = BusCouplers[0].ReadProcessData(_buslinkObject);
            if (data == null || data.Length == 0) throw new System.ServiceModel.CommunicationException("Can not read data from bus coupler");
            // A null or empty read throws CommunicationException. Otherwise only data[0] is used
            // and expanded into Length (8) flags.
            return new DigitalChannelData(UniqueID, Name, DateTime.Now, new DigitalArgument(DigitalArgument.ConvertUIntToBoolArray(data[0], Length)));
        }
        #endregion Device data
    }
}
