/*
 * Base class for devices that exchange text lines over a serial port. Init subscribes to
 * DataReceived and opens the port. The handler reads one line, stores it and signals an
 * AutoResetEvent, which SendAndReceive waits on after writing a command. Deinit unsubscribes and
 * closes the port.
 */
using System.IO.Ports;
using System.Threading;
using CALREFEN.Common;

namespace CALREFEN.IO.COM
{
    public abstract class COMConnection : InitializableBase
    {
        private readonly AutoResetEvent _messageReceivedEvent;

        private string _receivedMessage;

        /// <summary>
        /// Milliseconds SendAndReceive waits for a reply before returning null.
        /// </summary>
        public int ReceiveTimeout = 1000;

        protected COMConnection(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            if (SerialPort != null)
            {
                SerialPort.Dispose();
                Thread.Sleep(200);
            }
            SerialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);

            _messageReceivedEvent = new AutoResetEvent(false);
        }

        protected SerialPort SerialPort { get; private set; }

        protected virtual void Send(string message)
        {
            SerialPort.WriteLine(message);
        }

        protected virtual string SendAndReceive(string message)
        {
            Send(message);

            // The event stays signalled until a wait consumes it, so a line that arrives while no
            // caller is waiting is returned by the next SendAndReceive.
            if (!_messageReceivedEvent.WaitOne(ReceiveTimeout))
            {
                return null;
            }

            var receivedMessage = _receivedMessage;
            _receivedMessage = null;

            return receivedMessage;
        }

        protected override bool OnInit()
        {
            SerialPort.DataReceived += this.OnDataReceived;

            SerialPort.Open();

            return SerialPort.IsOpen;
        }

        protected override void OnDeinit()
        {
            SerialPort.DataReceived -= this.OnDataReceived;

            SerialPort.Close();
        }


        private void OnMessageReceived(string argument)
        {
            _receivedMessage = argument;
            _messageReceivedEvent.Set();
        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // ReadLine blocks until the port's NewLine arrives. This handler runs on the port's
            // secondary event thread.
            string receivedMessage = SerialPort.ReadLine();
            OnMessageReceived(receivedMessage);
        }
    }
}
