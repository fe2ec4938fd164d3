/*
 * Adapts a USB port to the forwarding IPortClient interface. It translates frames between the
 * device protocol used by the TCP side and the CAN frame format, swapping process and device IDs
 * in each direction. Received frames wait in a concurrent queue, so OnReceive and Receive can run
 * on different threads.
 */
using System.Collections.Concurrent;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;

namespace CALREFEN.Toolkit.Network.Forwarding
{
    public partial class UsbPortClient : IPortClient
    {
        private readonly ConcurrentQueue<byte[]> _usbReceiveData;
        private CZCANSRVLib.PortClass _port;
        private byte _externalDeviceId;
        private byte _externalProcessId;
        private byte _processId;

        public UsbPortClient()
        {
            _usbReceiveData = new ConcurrentQueue<byte[]>();
        }

        public bool Available => !_usbReceiveData.IsEmpty;

        public void Send(byte[] data)
        {
            // The caller's process and device IDs are remembered before the process ID is replaced
            // with this client's own, so Receive can restore them on the reply.
            var cmd = DeviceComProtocol.CreateFromFrame(data);
            _externalProcessId = cmd.ProcessID;
            _externalDeviceId = cmd.DeviceID;
            cmd.ProcessID = _processId;
            var frame = CZCanProtocol.CreateFrame(cmd);
            _port.Send(frame, _processId);
        }

        public byte[] Receive()
        {
            byte[] data;
            // An empty queue yields an empty array instead of blocking.
            if (!_usbReceiveData.TryDequeue(out data))
                return new byte[] { };

            var cmd = CZCanProtocol.CreateFromFrame(data);
            // Every reply gets the IDs from the most recent Send; replies are not matched to
            // individual requests.
            cmd.ProcessID = _externalProcessId;
            cmd.DeviceID = _externalDeviceId;
            return cmd.GetFrame();
        }

        private void OnReceive(object portData)
        {
            // Payloads that are null or not exactly byte[] are dropped.
            if (portData == null || portData.GetType() != typeof(byte[])) return;
            var data = (byte[])portData;
            _usbReceiveData.Enqueue(data);
        }
    }
}
