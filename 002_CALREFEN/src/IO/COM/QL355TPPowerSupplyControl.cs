/*
 * Drives a power supply through the serial base class with fixed 19200-baud 8N1 settings, XOn/XOff
 * handshake, ASCII text and CRLF line ends. Set commands are one-way Send calls. GetVoltage and
 * GetAmperage send queries of the form V{n}O? or I{n}O? and parse a unit-suffixed number from the
 * reply. After the base opens the port, OnInit queries the link mode and the channel number, each
 * only when its Supports flag is set, so those flags must be changed before Init. OnDeinit sends
 * LOCAL before the port closes.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.ServiceModel;

namespace CALREFEN.IO.COM
{
    using Math = System.Math;
    public class QL355TPPowerSupplyControl : COMConnection
    {
        private const int BaudRate = 19200;
        private const Parity Parity = System.IO.Ports.Parity.None;
        private const int DataBits = 8;
        private const StopBits StopBits = System.IO.Ports.StopBits.One;
        private const Handshake HandShake = Handshake.XOnXOff;

        private const string NewLine = "\r\n";

        public QL355TPPowerSupplyControl(string portName)
            : base(portName, BaudRate, Parity, DataBits, StopBits)
        {
            SerialPort.Handshake = HandShake;
            SerialPort.Encoding = System.Text.Encoding.ASCII;
            SerialPort.NewLine = NewLine;
            // DataReceived fires only after at least three bytes are buffered.
            SerialPort.ReceivedBytesThreshold = 3;

            ChannelNumber = null;
            SupportsLinkModeCmd = true;
            SupportsConfigCmd = false;

            // Raises the reply wait to at least 10 seconds.
            this.ReceiveTimeout = Math.Max(this.ReceiveTimeout, 10000);
        }

        public LinkMode LinkMode { get; private set; }

        public bool SupportsLinkModeCmd { get; set; }

        public bool SupportsConfigCmd { get; set; }

        public int? ChannelNumber { get; private set; }

        protected override bool OnInit()
        {
            // The queries below need an open port, so base.OnInit must run first. The returned
            // value still reflects only whether the port opened.
            var initialized = base.OnInit();

            DetermineLinkMode();
            DetermineChannelNumb();

            return initialized;
        }

        protected override void OnDeinit()
        {
            // Must come before base.OnDeinit, which closes the port.
            Send("LOCAL");
            base.OnDeinit();
        }

        public double GetVoltage(Output output)
        {
            var voltageString = SendAndReceive($"V{(int)output}O?");
            // The SendAndReceive override never returns null, so a timeout arrives here as an
            // empty string and ends in the Missing answer exception.
            if ((voltageString != null) && (voltageString.Length > 0))
            {
                if (voltageString[voltageString.Length - 1] != 'V')
                {
                    throw new CommunicationException("Missing trailing 'V' in voltage request answer: '" + voltageString + "'");
                }
                double voltage;
                // Parsed with the invariant culture after the trailing unit is removed, so the
                // reply 12.000V gives 12.0.
                if (!double.TryParse(voltageString.Substring(0, voltageString.Length - 1), NumberStyles.Any, CultureInfo.InvariantCulture, out voltage))
                {
                    throw new CommunicationException("Cannot convert voltage '" + voltageString + "' to double value");
                }
                return voltage;
            }
            throw new CommunicationException("Missing answer for voltage request");
        }
        public void SetVoltage(Output output, double value)
        {
            // The invariant culture keeps '.' as the decimal separator. For example, an output
            // whose integer value is 1, set to 12.5, sends V1 12.5.
            var command = $"V{(int)output} {value.ToString(CultureInfo.InvariantCulture)}";
            Send(command);
        }

        public double GetAmperage(Output output)
        {
            // Handles the reply the same way as GetVoltage, but expects a trailing 'A'.
            var voltageString = SendAndReceive($"I{(int)output}O?");
            if ((voltageString != null) && (voltageString.Length > 0))
            {
                if (voltageString[voltageString.Length - 1] != 'A')
                {
                    throw new CommunicationException("Missing trailing 'A' in amperage request answer: '" + voltageString + "'");
                }
                double voltage;
                if (!double.TryParse(voltageString.Substring(0, voltageString.Length - 1), NumberStyles.Any, CultureInfo.InvariantCulture, out voltage))
                {
                    throw new CommunicationException("Cannot convert amperage '" + voltageString + "' to double value");
                }
                return voltage;
            }
            throw new CommunicationException("Missing answer for amperage request");
        }
        public void SetAmperage(Output output, double value)
        {
            var command = $"I{(int)output} {value.ToString(CultureInfo.InvariantCulture)}";
            Send(command);
        }

        public void SetOutputState(Output output, bool state)
        {
            // Sends 1 for true and 0 for false after OP and the output number.
            var command = $"OP{(int)output} {(state ? 1 : 0)}";
            Send(command);
        }

        public void SetLinkMode(LinkMode mode)
        {
            if (!SupportsLinkModeCmd)
            {
                // do not send when unsupported
                return;
            }
            if (LinkMode == mode)
            {
                // do not send when not changing the link mode
                return;
            }
            // LinkMode is re-queried instead of being set from mode, so it holds what the device
            // reports.
            Send("MODE " + ((int)mode));
            DetermineLinkMode();
        }

        private void DetermineChannelNumb()
        {
            if (!SupportsConfigCmd)
            {
                // do not send when unsupported
                return;
            }
            var modeString = SendAndReceive("CONFIG?");
            // Any other reply, including an empty one after a timeout, leaves ChannelNumber null.
            if (modeString == "1")
            {
                ChannelNumber = 1;
            }
            else if(modeString == "2")
            {
                ChannelNumber = 2;
            }
            else
            {
                ChannelNumber = null;
            }
        }

        protected override string SendAndReceive(string message)
        {
            var receivedMessage = base.SendAndReceive(message);
            // Strips trailing CR, LF and spaces, and turns a timeout (null) into an empty string.
            return receivedMessage?.TrimEnd('\r', '\n', ' ') ?? "";
        }

        private void DetermineLinkMode()
        {
            if (!SupportsLinkModeCmd)
            {
                // do not send when unsupported
                return;
            }
            var modeString = SendAndReceive("MODE?");
            switch (modeString)
            {
                case "LINKED":
                    LinkMode = LinkMode.Linked;
                    break;
                case "CTRL 1":
                    LinkMode = LinkMode.Output1;
                    break;
                case "CTRL 2":
                    LinkMode = LinkMode.Output2;
                    break;
                // Unrecognised or empty replies fall back to Linked.
                default:
                    LinkMode = LinkMode.Linked;
                    break;
            }
        }
    }
}
