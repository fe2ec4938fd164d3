/*
 * Adapts an FNL Ethernet gateway object to the IProfibusDevice interface, using the IPAddress
 * property as the gateway address. The connection is opened once from PostSubcomponentsInit and
 * closed from PreSubcomponentsDeInit or Dispose. The _isInitialized flag makes repeated opens and
 * closes do nothing. Send and SendReceive pass straight through to the gateway under one shared
 * lock.
 */
using CALREFEN.Composables;
using CalraLin.Driver.Profibus.FNL;
using System;
using CALREFEN.Common.Logging;

namespace CALREFEN.Driver.Hilscher
{
    [ComposableType(ComposableKind.BusInterface, "FNL Ethernet Profibus Gateway")]
    public class FnlProfibusInterface : ParameterizableBase, IProfibusDevice
    {
        private readonly FNLDeviceInterface _fnl;
        /// <summary>
        /// Serializes Send and SendReceive so that each instance runs only one transfer on the
        /// gateway at a time.
        /// </summary>
        private readonly object _syncSendReceive = new object();
        private bool _isInitialized;

        [Property("IPAddress",
            displayName: "IP Address",
            category: "Profibus Interface Configuration",
            description: "The IP Address of the FNL Adapter",
            defaultValue: "192.168.0.200")]
        public string IPAddress { get; set; }

        public FnlProfibusInterface()
        {
            _fnl = new FNLDeviceInterface();
        }

        public override void Dispose()
        {
            base.Dispose();

            DeInitInternal();
        }

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            return InitInternal();
        }

        public override void PreSubcomponentsDeInit()
        {
            DeInitInternal();
        }

        public void SendReceive(byte[] sendData, ref byte[] recvData, int offsetAddress, int slaveId)
        {
            lock (_syncSendReceive)
            {
                _fnl.SendReceive(sendData, ref recvData, offsetAddress, slaveId);
            }
        }

        public void Send(byte[] sendData, int offsetAddress, int slaveId)
        {
            lock (_syncSendReceive)
            {
                _fnl.Send(sendData, offsetAddress, slaveId);
            }
        }
        
        public int GetSlavesOffsetAddress(int slaveId)
        {
            return _fnl.GetSlavesOffsetAddress(slaveId);
        }

        private void DeInitInternal()
        {
            if (!_isInitialized)
                return;

            // A failing Close is only logged, and the finally block clears the flag either way.
            // Disposal therefore continues, and a later init opens the connection again.
            try
            {
                _fnl.Close();
            }
            catch (Exception e)
            {
                Logger.Error(Name, "Error while closing connection to FNL: " + e.Message);
            }
            finally
            {
                _isInitialized = false;
            }

        }

        private bool InitInternal()
        {
            if (!_isInitialized)
            {
                Logger.Information(Name, "Initializing " + Name);
                // If Init throws, the flag stays false and the exception reaches the caller, so
                // the next init call tries again.
                _fnl.Init(IPAddress);
                _isInitialized = true;
            }
            return _isInitialized;
        }
    }
}
