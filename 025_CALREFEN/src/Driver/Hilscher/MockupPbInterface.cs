/*
 * Simulates a Profibus device without hardware: SendReceive echoes the sent bytes into the receive
 * buffer, Send does nothing, and every slave offset is 0. Initialization only logs and starts a
 * stopwatch, which later makes SendReceive overwrite two outgoing bytes.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CALREFEN.Composables;
using CALREFEN.Driver.Hilscher;
using CALREFEN.Common.Logging;

namespace CALREFEN.Driver.Hilscher
{
    [ComposableType(ComposableKind.BusInterface, "Mockup PB Interface")]
    public class MockupPBInterface : InitializableComposableBase, IProfibusDevice
    {
        private bool _isInitialized;

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            return InitInternal();
        }

        private bool InitInternal()
        {
            if (!_isInitialized)
            {
                Logger.Information(Name, "Opening...");

                sw.Start();

                _isInitialized = true;
            }
            return _isInitialized;
        }

        private void DeInitInternal()
        {
            if (_isInitialized)
            {
                Logger.Information(Name, "Closing...");

                _isInitialized = false;
            }
        }

        public override void PreSubcomponentsDeInit()
        {
            DeInitInternal();
        }

        public override void Dispose()
        {
            base.Dispose();

            DeInitInternal();
        }
        Stopwatch sw = new Stopwatch();
        public void SendReceive(byte[] sendData, ref byte[] recvData, int offsetAddress, int slaveId)
        {
            // Seconds is only the seconds component of the elapsed time, not the total. At 0:25
            // the bytes are overwritten, but at 1:05 they are not. sendData must hold at least 20
            // bytes.
            if( sw.Elapsed.Seconds > 20 )
            {
                sendData[18] = 0xFF; // The ErrorD digit should become |,
                sendData[19] = 0xFF; // as long as the sensor is switched off
            }
            // recvData must be at least as long as sendData, or Array.Copy throws. The overwrite
            // above also changes the caller's sendData array.
            Array.Copy(sendData, recvData, sendData.Length);
        }

        public void Send(byte[] sendData, int offsetAddress, int slaveId)
        {
        }

        public int GetSlavesOffsetAddress(int slaveId)
        {
            return 0;
        }
    }
}
