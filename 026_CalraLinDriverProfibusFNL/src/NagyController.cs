/*
 * Drives one measuring device on a PROFIBUS slave through a native FNL object that the constructor
 * creates and Dispose releases. Each command is five output bytes written at the slave's output
 * offset, followed by one exchange cycle. Commands such as zeroing or deleting calibration are
 * repeated until byte 0 of the slave's input changes, and are then cleared with an all-zero
 * command. Read decodes the raw input image into a NagyReadResult using the configured number of
 * decimal digits. Initialize must succeed before any read or command, since those check the
 * initialized flag.
 */
using System;
using System.Runtime.InteropServices;


using System.Threading;
using System.Diagnostics; // stopwatch
using System.Net;

namespace CalraLin.Driver.Profibus.FNL
{
    public partial class NagyController : IDisposable
    {

        #region Privates

        /// <summary>
        /// Every device access goes through this pointer, so the instance must not be used for
        /// device calls after Dispose.
        /// </summary>
        private unsafe FNLBase* _fnlBase;
        private bool _isInitialized;
        private bool _distanceCompensation;
        private IPAddress _ipAddress;
        private uint _slaveAddress;
        /// <summary>
        /// Decimal digits for resistance: a raw 1234 reads as 1.234 with 3 digits and as 12.34 with
        /// 2.
        /// </summary>
        private uint _noOfDigits;

        private string _lastError;
        #endregion

        public unsafe NagyController()
        {
            // setup our own error reporting
            _lastError = string.Empty;
            // The subscription keeps this instance reachable through the AppDomain event until
            // ReleaseResources removes it, and LastError then holds the last unhandled exception
            // in the process.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledExeption;
            System.Diagnostics.Debug.WriteLine("NagyController()");
            _ipAddress = IPAddress.Parse("192.168.0.200");
            // The native object exists from construction, so Initialize can query slave state
            // without creating it first.
            _fnlBase = FNLBase.Create();
            _noOfDigits = 3u;
        }

        #region Destructor

        private unsafe void ReleaseResources()
        {
            System.Diagnostics.Debug.WriteLine("~NagyController()");
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledExeption;
            FNLBase* fnlBase = _fnlBase;
            if (fnlBase != null)
            {
                FNLBase.Destroy(fnlBase);
                _fnlBase = null;
            }
        }
        #endregion

        public NagyReadResult Read()
        {
            if (!_isInitialized)
            {
                throw new ApplicationException("Nagy is not initialized yet.");
            }

            byte[] rdArray = ReadRawData();

            // Byte 2 is passed as the high byte and byte 3 as the low byte, so 0x04 and 0xD2 give
            // 1234, or 1.234 with 3 digits. Distance uses bytes 4 and 5 in that order with one
            // fixed digit: 0x01 and 0x2C give 300, which reads as 30.0. The input must be at least
            // six bytes long, or indexing throws.
            byte ch2 = rdArray[3];
            byte cl2 = rdArray[2];
            double resistance = BytesToDouble(cl2, ch2, this._noOfDigits);
            double distance = BytesToDouble(rdArray[4], rdArray[5], 1U);
            return new NagyReadResult(resistance, distance, _distanceCompensation);
        }

        public unsafe byte[] ReadRawData()
        {
            if (!_isInitialized)
            {
                throw new ApplicationException("Nagy is not initialized yet.");
            }
            // The all-zero command clears any pending command bytes and runs the exchange cycle
            // that refreshes the receive image before it is copied.
            if (NagyOutput(0, 0, 0, 0, 0, true) != 0U)
            {
                throw new ApplicationException("FNL I/O failed.");
            }
            // Copies the slave's whole receive length, reading from the slave's input offset in the
            // receive image.
            uint no_of_bytes_to_read = this._fnlBase->getNoOfBytesRecv((int)this._slaveAddress);
            int dataOffset = this._fnlBase->getDataOffset((int)this._slaveAddress);
            byte[] returlArray = new byte[no_of_bytes_to_read];
            for (uint i = 0U; i < no_of_bytes_to_read; i++)
            {
                returlArray[i] = this._fnlBase->getRecvData(dataOffset + (int)i);
            }
            return returlArray;
        }

        public unsafe byte[] GetEmptyOutputBuffer()
        {
            // Sized from the send byte count of the current slave address, which is 0 until
            // Initialize sets it; no initialization check happens here.
            return new byte[this._fnlBase->getNoOfBytesSend((int)this._slaveAddress)];
        }

        public unsafe void WriteRawData(byte[] writeBuffer)
        {
            if (!_isInitialized)
            {
                throw new ApplicationException("Nagy is not initialized yet.");
            }

            byte maxBufferSize = this._fnlBase->getNoOfBytesSend((int)this._slaveAddress);

            int exceedBytes = writeBuffer.Length;
            // Shorter buffers are accepted, and only their bytes are staged from the slave's
            // output offset.
            if (exceedBytes > maxBufferSize)
            {
                throw new ArgumentOutOfRangeException("buffer size must not exeed lenght of " + maxBufferSize + " Bytes. Use GetEmptyOutputBuffer() Method to get correct size info!");
            }
            int dataOffset = this._fnlBase->data_out_offset[(int)this._slaveAddress];
            for (int i = 0; i < writeBuffer.Length; i++)
            {
                this._fnlBase->setSendData(dataOffset + i, writeBuffer[i]);
            }
            this._fnlBase->externalIO();
        }

        public unsafe void Initialize(string ipAddress, uint slaveAddress, uint noOfDigits, [MarshalAs(UnmanagedType.U1)] bool distanceCompensationEnabled)
        {
            try
            {
                if (slaveAddress > 127u)
                {
                    throw new ArgumentException("Slave Address must be <= 127!");
                }
                this._ipAddress = IPAddress.Parse(ipAddress);
                this._slaveAddress = slaveAddress;
                // As the thrown messages state, 5 means the slave is absent from the bus
                // configuration and 129 means it does not answer; any other state is accepted.
                byte slave_stat = this._fnlBase->getSlaveState((int)slaveAddress);
                if (slave_stat == 5)
                {
                    throw new ApplicationException("PROFIBUS slave with address " + slaveAddress + " not present in bus configuration! Possible misconfiguration?");
                }
                else
                {
                    if (slave_stat == 129)
                    {
                        throw new ApplicationException("PROFIBUS slave with address " + slaveAddress + " does not respond! Possible misconfiguration? Device powered?");
                    }
                }
                // The flag is set before SetDistanceCompensationEnabled because that method ends
                // with Read, which throws when the controller is uninitialized. If that command
                // fails, the flag stays true. The digit count is assigned afterwards, so that
                // internal Read still decodes with the previous count.
                this._isInitialized = true;
                SetDistanceCompensationEnabled(distanceCompensationEnabled);
                this._noOfDigits = noOfDigits;
            }
            catch (Exception ex)
            {
                // Every failure, including a FormatException from a malformed address, is traced
                // and then rethrown with its stack intact.
                Trace.TraceError(ex.ToString());
                throw;
            }
        }

        public void Initialize(string ipAddress, uint slaveAddress)
        {
            // This overload uses 2 digits and enables compensation, while a fresh instance starts
            // with 3 digits.
            Initialize(ipAddress, slaveAddress, 2U, true);
        }

        public void DeleteCalibration()
        {
            if (!_isInitialized)
            {
                throw new ApplicationException("Nagy is not initialized yet.");
            }
            // Byte 0 of the input serves as the acknowledge toggle: command 31 is resent about
            // every 200 ms until that byte differs from the value read here.
            byte toggleBit1 = ReadRawData()[0];
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            while (true)
            {
                if (NagyOutput(31, 0, 0, 0, 0, true) != 0U)
                {
                    throw new ApplicationException("FNL I/O failed.");
                }
                System.Threading.Thread.Sleep(200);
                // The timeout is checked before the new read, so the loop gives up after roughly
                // ten rounds.
                if (stopWatch.ElapsedMilliseconds > 2000L)
                {
                    throw new TimeoutException("Error calibrating Nagy device " + this._slaveAddress + ". Timeout waiting for toggle bit.");
                }
                byte b = ReadRawData()[0];
                if (b != toggleBit1)
                {
                    break;
                }
            }
            // Two all-zero commands 100 ms apart clear the command from the output image once the
            // device has acknowledged it.
            if (NagyOutput(0, 0, 0, 0, 0, true) != 0U)
            {
                throw new ApplicationException("FNL I/O failed.");
            }
            System.Threading.Thread.Sleep(100);
            if (NagyOutput(0, 0, 0, 0, 0, true) != 0U)
            {
                throw new ApplicationException("FNL I/O failed.");
            }
        }

        public void SetZero()
        {
            if (!_isInitialized)
            {
                throw new ApplicationException("Nagy is not initialized yet.");
            }

            byte toggleBit1 = ReadRawData()[0];
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            while (true)
            {
                if (NagyOutput(12, 0, 0, 0, 0, true) != 0U)
                {
                    throw new ApplicationException("FNL I/O failed.");
                }
                Thread.Sleep(200);
                byte b = ReadRawData()[0];
                // Here the timeout check comes after the read, so a toggle first seen after 2000
                // ms still ends in a TimeoutException.
                if (stopWatch.ElapsedMilliseconds > 2000L)
                {
                    throw new TimeoutException("Error zeroing Nagy device " + this._slaveAddress + ". Timeout waiting for toggle bit.");
                }
                if (b != toggleBit1)
                {
                    break;
                }
            }
            if (NagyOutput(0, 0, 0, 0, 0, true) != 0U)
            {
                throw new ApplicationException("Error zeroing Nagy device " + this._slaveAddress + ". FNL I/O failed.");
            }
        }

        #region Properties


        public virtual string LastError
        {
            get
            {
                return _lastError;
            }
        }

        public virtual IPAddress FNLIPAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
            }
        }

        public virtual bool IsInitialized
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _isInitialized;
            }
        }

        public virtual uint SlaveAddress
        {
            get
            {
                return _slaveAddress;
            }
        }

        public virtual uint NumberOfDigits
        {
            get
            {
                return _noOfDigits;
            }
            set
            {
                _noOfDigits = value;
            }
        }

        public virtual bool DistanceCompensation
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _distanceCompensation;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                SetDistanceCompensationEnabled(value);
            }
        }

        #endregion

        #region Privates

        private unsafe uint NagyOutput(byte out0, byte out1, byte out2, byte out3, byte out4, [MarshalAs(UnmanagedType.U1)] bool send)
        {
            // The five bytes go to consecutive positions from the slave's output offset; with send
            // false they are only staged.
            int tmp = this._fnlBase->data_out_offset[(int)this._slaveAddress];
            this._fnlBase->setSendData(tmp, out0);
            this._fnlBase->setSendData(tmp + 1, out1);
            this._fnlBase->setSendData(tmp + 2, out2);
            this._fnlBase->setSendData(tmp + 3, out3);
            this._fnlBase->setSendData(tmp + 4, out4);
            if (send)
            {
                uint ret = this._fnlBase->externalIO();
                if (ret != 0U)
                {
                    throw new System.IO.IOException(string.Concat(ret, ". error occured while communicating with FNL"));
                }
            }
            // The result is always 0, since a nonzero exchange status has already been thrown as
            // an IOException.
            return 0U;
        }

        private unsafe void DoubleToBytes(double value, byte* cHigh, byte* cLow)
        {
            DoubleToBytes(value, cHigh, cLow, this._noOfDigits);
        }

        /// <summary>
        /// The inverse of BytesToDouble: 12.34 with 2 digits gives 1234, high byte in cHigh.
        /// </summary>
        private unsafe void DoubleToBytes(double value, byte* cHigh, byte* cLow, uint noOfDigits)
        {
            // Scaled values must fit a ushort, so with 2 digits the largest value that encodes is
            // 655.35.
            ushort uVal = (ushort)Math.Round(value * Math.Pow(10.0, noOfDigits));
            *cHigh = (byte)(uVal >> 8);
            *cLow = (byte)(uVal & 0xFF);
        }

        private ushort BytesToUInt16(byte cHigh, byte cLow)
        {
            byte[] array = new byte[]
            {
				cLow,
				cHigh
            };
            // The low-then-high array order makes ToUInt16 return high * 256 + low on
            // little-endian machines.
            return BitConverter.ToUInt16(array, 0);
        }

        private double BytesToDouble(byte cHigh, byte cLow, uint noOfDigits)
        {
            byte[] array = new byte[]
            {
				cLow,
				cHigh
            };
            ushort uVal = BitConverter.ToUInt16(array, 0);
            return uVal / Math.Pow(10.0, noOfDigits);
        }

        private double BytesToDouble(byte cHigh, byte cLow)
        {
            return BytesToDouble(cHigh, cLow, this._noOfDigits);
        }

        private void SetDistanceCompensationEnabled([MarshalAs(UnmanagedType.U1)] bool enabled)
        {
            int tmp;
            if (!enabled)
            {
                tmp = 0;
            }
            else
            {
                tmp = 1;
            }
            // Command 25 carries the flag in byte 1 and is held for 50 ms before the all-zero
            // command clears it.
            if (NagyOutput(25, (byte)tmp, 0, 0, 0, true) != 0U)
            {
                throw new ApplicationException("FNL I/O failed.");
            }
            Thread.Sleep(50);
            if (NagyOutput(0, 0, 0, 0, 0, true) != 0U)
            {
                throw new ApplicationException("FNL I/O failed.");
            }
            // The field changes only after both commands succeed. The closing Read throws before
            // Initialize, so setting DistanceCompensation early sends the command, records the
            // value and then fails.
            _distanceCompensation = enabled;
            Read();
        }

        private void OnUnhandledExeption(object sender, UnhandledExceptionEventArgs ea)
        {
            // Records the text of any unhandled exception in the process, not only exceptions from
            // this class.
            _lastError = ea.ExceptionObject.ToString();
        }
        #endregion

        #region Dispose and Finalize

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Nothing is released when disposing is false, so the native object and the event
            // subscription remain until Dispose runs.
            if (disposing)
            {
                ReleaseResources();
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
}
