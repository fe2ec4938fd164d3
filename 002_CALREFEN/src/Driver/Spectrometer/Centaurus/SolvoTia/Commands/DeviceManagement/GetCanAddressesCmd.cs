/*
 * Collects the CAN addresses reported by devices, by default through a request sent to address
 * 0xff. Each reply's data bytes are appended to Addresses. The wait handle is set once at least
 * one address is present. For address 0xff, StartRequest turns on CheckForNextAnswer, and
 * WaitFinished sleeps for WaitBeforeResponseCheckMs before running the base wait.
 */
using System.Threading;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(GetCanAddressesCmd), "GetCanAddresses", "Device Management", "Gets the available can addresses from the device")]
    public class GetCanAddressesCmd : DeviceCmdBase
    {
        #region Properties

        public byte[] Addresses { get; private set; }

        [Property("AddressesHex", "Addresses", "Parameter", "The available can addresses", IsReadonly = true)]
        public string AddressesHex
        {
            get
            {
                // Formats each address as 0x plus two uppercase hex digits and a trailing space.
                // Example: {0x10, 0x2A} gives "0x10 0x2A ". Null or empty gives an empty string.
                string addresses = string.Empty;
                if (Addresses == null) return addresses;
                foreach (byte addr in Addresses)
                {
                    addresses += $"0x{addr:X2} ";
                }
                return addresses;
            }
        }

        /// <summary>
        /// Overridden so it can carry the Property attribute. It is 2000 ms by default and is used
        /// only by WaitFinished.
        /// </summary>
        [Property("WaitBeforeResponseCheckMs", "Timeout for broadcast", "Parameter", "The timeout for the broadcast request in milliseconds (ms)")]
        public override int WaitBeforeResponseCheckMs { get; set; }

        #endregion

        #region Constructors

        public GetCanAddressesCmd()
        {
            CmdNr = 0x03;       // 3
            CmdSubNr = 0x0c;    // 12
            CmdClassGet = 0x18; // 24
            IsSetCmd = false;
            // 0xff is the destination that StartRequest and WaitFinished treat as the broadcast
            // case.
            DestAddr = 0xff;
            WaitBeforeResponseCheckMs = 2000;
            TimeoutMs = 800;
            // The empty payload is set once here, and InsertOutgoingDataIntoProtocol leaves it
            // unchanged.
            _deviceComProtocol.Data = new byte[0];
        }

        #endregion

        #region Other overridden Methods

        public override void StartRequest()
        {
            // Cleared before the base call because ExtractIncomingData appends, so results from an
            // earlier run would otherwise be mixed in.
            Addresses = new byte[0];
            CheckForNextAnswer = (DestAddr == 0xff);
            base.StartRequest();
        }

        public override bool WaitFinished(int timeOutMs)
        {
            // The timeOutMs argument is ignored. The method sleeps 2000 ms by default for 0xff, or
            // 200 ms otherwise, then waits TimeoutMs (800 ms by default). A broadcast therefore
            // takes up to about 2800 ms.
            Thread.Sleep((DestAddr == 0xff) ? WaitBeforeResponseCheckMs : 200);
            return base.WaitFinished(TimeoutMs);
        }

        #endregion
        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // No data is send for the get can address command
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Appends rather than replaces. Example: 2 stored addresses plus a 3-byte reply give a
            // 5-byte array with the old addresses first.
            byte[] addr = Addresses;
            Addresses = new byte[addr.Length + dcp.Data.Length];
            int index = 0;
            for (index = 0; index < addr.Length; index++)
            {
                Addresses[index] = addr[index];
            }

            foreach (byte dataByte in dcp.Data)
            {
                Addresses[index++] = dataByte;
            }

            // An empty reply adds nothing and does not set the handle.
            if (Addresses.Length != 0)
                _dataReceivingFinished.Set();
        }
        #endregion

        #region Other overriden Methods

        /// <summary>
        /// Overrides the base pre-execution step with no action.
        /// </summary>
        public override void PreExecution()
        {
            // Nothing to do here
        }

        /// <summary>
        /// After a failed attempt that is still within MaxRetryCount, pauses 500 ms. Successful
        /// runs and exhausted retries return at once.
        /// </summary>
        public override void PostExecution(ref bool isOk, uint retryCount)
        {
            if (isOk) return;
            if (retryCount > MaxRetryCount) return;
            Thread.Sleep(500);
        }

        #endregion

    }
}
