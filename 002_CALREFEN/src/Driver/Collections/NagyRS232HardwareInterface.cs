using System;
using System.Collections.Generic;
using System.IO.Ports;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Nagy;

namespace CALREFEN.Driver.Collections
{
    /// <summary>
    /// This class implements the hardware interface for the RS232 interface
    /// used with NAGY resistance thermometer.
    /// </summary>
    [ComposableType(ComposableKind.HardwareInterface, "NAGY RS-232 Interface")]
    public class NagyRS232HardwareInterface : ParameterizableBase, INagySerialHardwareInterface
    {
        #region Persistent properties

        /// <summary>
        /// Settable by property "ComPort".
        /// Name of the COM-port which shall be used for the rs232 link.
        /// </summary>
        [Property("ComPort", "COM Port", "General",
            "Defines the COM port used for communition with the device.", "COM1")]
        public string ComPort { get; set; }

        /// <summary>
        /// Settable by property "Baudrate".
        /// Baudrate of the rs232 link.
        /// </summary>
        [Property("Baudrate", "Baud rate", "General",
            "Defines the baud rate used for communication with the device.", NAGYBaudRates.A9600)]
        public NAGYBaudRates Baudrate { get; set; }

        #endregion

        #region implementation

        /// <summary>
        /// Stays null until PreSubcomponentsInit opens the port and is set back to null on de-init;
        /// the read and write methods dereference it without a null check.
        /// </summary>
        private SerialPort _serialPort;

        /// <summary>
        /// Initializes a new instance of the <see cref="NagyRS232HardwareInterface"/> class.
        /// </summary>
        public NagyRS232HardwareInterface()
        {
            Name = @"NAGY Hardware Interface";
        }

        /// <inheritdoc />
        public override string GenerateName(IComposable parent, string nameRoot, int sortNumber)
        {
            // Uses the parent's naming when a parent exists and falls back to the base naming only
            // when the parent is null.
            return parent?.GenerateResistenceHardwareInterfaceName() ?? base.GenerateName(parent, nameRoot, sortNumber);
        }

        #endregion

        #region IInitializable implementation

        /// <inheritdoc />
        /// <exception cref="NotInitializedException">Could not open serial port '{0}' for communication.</exception>
        public override void PreSubcomponentsInit()
        {
            // Create serial port object and open it.
            try
            {
                // The frame is fixed at 8 data bits, no parity and one stop bit; only the port
                // name and the baud rate come from the properties.
                _serialPort = new SerialPort(ComPort, (int)Baudrate, Parity.None, 8, StopBits.One);
                _serialPort.Open();
                // Five seconds is the default read timeout used by ReceiveSingle, SkipLine and
                // WaitForEcho.
                _serialPort.ReadTimeout = 5000;
                // Lines are terminated by a bare carriage return both ways, so ReadLine and
                // WriteLine split and append "\r" only.
                _serialPort.NewLine = "\r";
            }
            catch (Exception ex)
            {
                // Any failure while creating or opening the port, including a bad port name, is
                // reported as NotInitializedException with the original message included.
                throw new NotInitializedException(
                    UniqueID,
                    $"Could not open serial port '{ComPort}' for communication: '{ex.Message}'",
                    Name);
            }
        }

        /// <inheritdoc />
        public override bool PostSubcomponentsInit()
        {
            // Initialization only counts as successful while the port object exists and is open.
            return _serialPort != null && _serialPort.IsOpen;
        }
        #endregion

        #region IDisposable implementation

        public override void PreSubcomponentsDeInit()
        {
            try
            {
                // The null check lets de-init run repeatedly, or after a failed init, without
                // error.
                if (_serialPort != null)
                {
                    _serialPort.Close();
                    _serialPort = null;
                }
            }
            catch (Exception ex)
            {
                // A close failure is only logged, so de-init never throws; in that case the field
                // is left unchanged.
                Logger.Error(Name, @"Could not close serial port: " + ex.Message);
            }
        }
        #endregion

        #region IChannelDataService implementation

        /// <inheritdoc />
        /// <exception cref="DataServiceException">
        ///     Timeout while reading.
        ///     or
        ///     Error while reading.
        /// </exception>
        public string ReceiveSingle()
        {
            try
            {
                // Blocks until a carriage return arrives or the read timeout passes.
                return _serialPort.ReadLine();
            }
            catch (TimeoutException)
            {
                // A timeout gets its own message with no inner exception so callers can tell it
                // apart from other read errors.
                throw new DataServiceException(UniqueID, "Timeout while reading on interface!", Name);
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, "Error while reading on interface!", Name, e);
            }
        }

        #endregion

        #region protected methods

        /// <inheritdoc />
        /// <exception cref="DataServiceException">
        /// Timeout while reading.
        /// or
        /// Error while reading.
        /// </exception>
        [System.Diagnostics.DebuggerStepThrough]
        public IEnumerable<string> ReceiveMultipleLines(int timeoutMs)
        {
            // Lines collected before the timeout are kept and returned, so an empty list means
            // nothing arrived within the window.
            var receivedLines = new List<string>();

            // Set current read timeout (in milliseconds) and remember old value.
            var tmpIoTimeoutValue = _serialPort.ReadTimeout;

            // The read timeout is put back in finally, so a read error cannot leave the shorter
            // window in effect for later reads.
            try
            {
                _serialPort.ReadTimeout = timeoutMs;

                // The loop ends only through an exception; the timeout is the normal way out and
                // marks the end of the reply.
                while (true)
                {
                    var line = _serialPort.ReadLine();
                    Logger.Trace(Name, @"NAGY >> RECV >> " + line);

                    receivedLines.Add(line);
                }
            }
            catch (TimeoutException)
            {
                // Exception as normal end of the loop...
            }
            catch (Exception e)
            {
                // Errors other than a timeout discard any lines already read.
                throw new DataServiceException(UniqueID, "Error while reading on interface!", Name, e);
            }
            finally
            {
                _serialPort.ReadTimeout = tmpIoTimeoutValue;
            }

            return receivedLines;
        }

        /// <inheritdoc />
        public INagySerialHardwareInterface WaitForEcho(string echo)
        {
            // Wait for echo ...
            while (!_serialPort.ReadLine().Contains(echo))
            {
                // Lines that do not contain the echo are dropped; a read timeout escapes as a
                // TimeoutException rather than a DataServiceException.
                System.Threading.Thread.Sleep(100);
            }

            return this;
        }

        /// <inheritdoc />
        public void DiscardBufferedData()
        {
            // Reads and discards whatever is in the input buffer at this moment, without waiting
            // for more data.
            _serialPort.ReadExisting();
        }

        /// <inheritdoc />
        /// <exception cref="DataServiceException">
        /// Error while sending command '{command}' to interface!
        /// </exception>
        public INagySerialHardwareInterface Send(string command)
        {
            try
            {
                Logger.Trace(Name, @"NAGY << SEND << " + command);
                // WriteLine appends the carriage return set as NewLine at init.
                _serialPort.WriteLine(command);
                return this;
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, $"Error while sending command '{command}' to interface!", Name, e);
            }
        }

        /// <inheritdoc />
        /// <exception cref="DataServiceException">
        /// Error while reading on interface!
        /// </exception>
        public INagySerialHardwareInterface SkipLine()
        {
            try
            {
                // The line is read only to move past it; its content is just traced.
                var e = _serialPort.ReadLine();
                Logger.Trace(Name, @"NAGY >> SKIPLINE >> " + e);
                return this;
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, "Error while reading on interface!", Name, e);
            }
        }
        #endregion
    }

}
