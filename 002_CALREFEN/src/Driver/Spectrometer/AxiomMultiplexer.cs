/*
 * Drives a serial (RS-232) channel multiplexer whose device acknowledges each command by echoing
 * it back. PostSubcomponentsInit builds the port from the configured COM number and baud rate,
 * opens it unless simulated, sends a reset and records when the reset delay will be over. Switch
 * waits out that delay, then sends a move command and compares the echo. PreSubcomponentsDeInit
 * releases the port and sets it to null, after which Switch returns without doing anything. In
 * simulation the port object is created but never opened, so the delays still apply while no bytes
 * are sent.
 */
using System;
using System.IO.Ports;
using System.Threading;

using CALREFEN.Composables;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using static CALREFEN.Babel.StringExtensions;

namespace CALREFEN.Driver.Spectrometer
{
    [ComposableType(ComposableKind.SpectrometerMultiplexer, "Axiom", "Axiom Multiplexer")]
    public class AxiomMultiplexer : SpectralMultiplexerBase
    {
        /// <summary>
        /// Used as both the read and the write timeout, so a device that never answers makes
        /// ReadLine throw a TimeoutException after 2 s instead of blocking forever.
        /// </summary>
        private const int LinkTimeoutMs = 2000;

        private readonly object _moveLockObject = new object();

        /// <summary>
        /// Time in UTC ticks before which Switch must not send a move. It is set to now at pre-init
        /// and pushed ResetDelayMs into the future after the reset. A tick is 100 ns, so the
        /// default 5000 ms delay adds 50,000,000 ticks.
        /// </summary>
        protected long _resetEndTimeInTicks;

        private SerialPort _comPort;

        #region Properties

        [Property("channelcount", "Channel count", "Hardware Reference", "Number of channels", 4U, 2U, 10U, IsVisible = true)]
        public override uint MuxChannelCount { get; set; }

        [Property("MuxComPort", "COM Port", "Hardware Reference", "COM port of serial communication (RS-232)", 1U, 1U, 50U, IsVisible = true)]
        public uint MuxComPort { get; set; }

        [Property("MuxBaudRate", "Baud rate", "Hardware Reference", "Baud rate of serial communication", 9600, IsVisible = true, AvailableValues = new object[] { 2400, 4800, 9600, 19200, 28800, 57600, 115200 }, EditorType = EditorType.CbList)]
        public int MuxBaudRate { get; set; }

        [Property("ResetDelay", "Reset delay [ms]", "Hardware Reference", "Multiplexer reset delay in ms", 5000U, 0U, 60000U)]
        public virtual uint ResetDelayMs { get; set; }

        [Property("switchdelay", "Switch delay", "Hardware Reference", "Channel switching delay in ms", 3000U, 0U, 60000U)]
        public override uint SwitchDelayMs { get; set; }

        [Property("IsSimulated", "Mux_Simulated", "General", "Axiom_Simulation", false, IsVisible = false)]
        public override bool IsSimulated { get; set; }

        #endregion Properties


        #region Driver Methods

        /// <summary>
        /// PreSubcomponentsInit.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();

            _resetEndTimeInTicks = CalrefenDateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Initializes multiplexer.
        /// </summary>
        /// <exception cref="Exception">Error initializing multiplexer.</exception>
        public override bool PostSubcomponentsInit()
        {
            if (!base.PostSubcomponentsInit())
                return false;

            // NewLine "\r" makes WriteLine end each command with a carriage return and makes
            // ReadLine return the reply up to the next one.
            _comPort = new SerialPort($"COM{MuxComPort}", MuxBaudRate, Parity.None, 8, StopBits.One)
            {
                RtsEnable = false,
                DtrEnable = false,
                ReadTimeout = LinkTimeoutMs,
                WriteTimeout = LinkTimeoutMs,
                NewLine = "\r",
            };

            // port init
            _comPort.RtsEnable = false;

            if (!IsSimulated)
            {
                _comPort.Open();
                // Emptying both buffers before the first command keeps stale bytes from being read
                // as the reset echo.
                _comPort.DiscardOutBuffer();
                _comPort.DiscardInBuffer();

                // set to init state and inactive
                string command = "ARST";
                _comPort.WriteLine(command);
                string receiveString = _comPort.ReadLine();
                // The reply must equal the sent command, ignoring case; any other reply aborts
                // initialization.
                if (0 != string.Compare(command, receiveString, true))
                    throw new NotInitializedException(UniqueID, "Error handling ARST command.", Name);
            }

            // delay after reset
            _resetEndTimeInTicks = CalrefenDateTime.UtcNow.Ticks + (ResetDelayMs * 10000);
            return true;
        }

        /// <summary>
        /// Prepares the deinitialization of the multiplexer.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            // The null check makes a repeated deinit, or a deinit without a prior init, do
            // nothing.
            if (_comPort != null)
            {
                if (!IsSimulated)
                    _comPort.Close();
                _comPort.Dispose();

                Thread.Sleep(500);

                _comPort = null;
            }
        }

        /// <summary>
        /// Refresh configuration properties.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();

            ShowConfigurationProperty(((IComposable)this).ComposableProperties, "IsSimulated", ServiceMode);

            return true;
        }

        #endregion Driver Methods

        #region Mux
        /// <summary>
        /// Switch to new channel.
        /// </summary>
        protected override void Switch(uint channel)
        {
            // With no port, that is before init or after deinit, no move is attempted.
            if (_comPort == null)
                return;

            long utcNowTicks = CalrefenDateTime.UtcNow.Ticks;
            if (utcNowTicks < _resetEndTimeInTicks)
            {
                // Converts the remaining ticks to milliseconds. For example, 20,000,000 ticks left
                // gives 2000 ms; waits of 10 ms or less are skipped.
                int sleepMs = (int)(_resetEndTimeInTicks - utcNowTicks) / 10000;
                if (sleepMs > 10)
                    Thread.Sleep(sleepMs);
            }

            // The lock spans each write–read pair, so concurrent switches cannot read each other's
            // echoes. The reset wait above stays outside the lock.
            lock (_moveLockObject)
            {
                if (!IsSimulated)
                {
                    // move to specified channel
                    string command = $"AMOV{channel:D2}";
                    _comPort.WriteLine(command);
                    string receiveString = _comPort.ReadLine();
                    if (0 != string.Compare(command, receiveString, true))
                        throw new DataServiceException(this.UniqueID, String.Format("Error handling AMOV command (sent: '{0}', received: '{1}')".Localize(), command, receiveString), this.Name);
                }
            }
        }
        #endregion Mux
    }
}
