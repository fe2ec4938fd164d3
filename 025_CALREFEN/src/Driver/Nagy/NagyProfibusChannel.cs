/*
 * Reads resistances from a NAGY SRM-50 PB control box over PROFIBUS and sends it calibration
 * commands. Each exchange goes through NagyDataExchange. It places a five-byte command in
 * _outArray and sends it through the first linked PROFIBUS device. When asked, it repeats until
 * the box changes the toggle byte at the start of the reply. Each command method follows its
 * command with a frame whose first byte is 0, with 120 ms pauses, while holding _channelLock.
 * PostSubcomponentsInit must run first, since it sets that lock and sizes the reply buffer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Hilscher;

namespace CALREFEN.Driver.Nagy
{
    [ComposableType(ComposableKind.MeasurementChannel, "NAGY SRM-50 PB")]
    public class NagyProfibusChannel : NumericalInputChannelBase, INagyInputChannel
    {
        /// <summary>
        /// Every exchange and the channel lock use the first entry of this collection.
        /// </summary>
        [ComposableLink(ComposableKind.HardwareInterface, new[] { "Hilscher CIF 50-PB", "FNL Ethernet Profibus Gateway" }, 0, 1, 1)]
        public IComposableCollection<IProfibusDevice> ProfibusDevices { get; set; }

        /// <summary>
        /// Sets the reply size: two bytes per channel after the DataOffset bytes.
        /// </summary>
        [Property("NoOfChannels", "Number of Channels", "SRM-50 PB Configuration", "Defines the total number of channels (resistance + distance) on the NAGY control box.", 3u)]
        public uint NoOfChannels { get; set; }

        [Property("ProfibusOffset", "Bus Address Offset", "PROFIBUS Configuration", "PROFIBUS address offset of the NAGY device", 0)]
        public int ProfibusOffset { get; set; }

        [Property("SlaveId", "Bus Slave ID", "PROFIBUS Configuration", "PROFIBUS Slave ID", 3)]
        public int SlaveId { get; set; }

        /// <summary>
        /// Command frame: byte 0 is the command code and bytes 1 to 4 are its parameters; it is
        /// filled even when nothing is sent.
        /// </summary>
        private readonly byte[] _outArray = new byte[5];

        /// <summary>
        /// Static, so exchanges of all channel instances in the process are serialized together
        /// with the shared toggle value below.
        /// </summary>
        private static readonly object NagyExchangeLock = new object(); 
        /// <summary>
        /// First byte of the last reply; 255 means no reply is known yet, and then any reply counts
        /// as acknowledged.
        /// </summary>
        private static int _lastToggleBit = 255;

        /// <summary>
        /// Reply buffer, sized and filled with 255 in PostSubcomponentsInit and overwritten by each
        /// SendReceive.
        /// </summary>
        private byte[] _inArray;
        private const int DataOffset = 2;
        /// <summary>
        /// Set to the first PROFIBUS device, so all channels sharing that device lock on the same
        /// object.
        /// </summary>
        private object _channelLock;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsDistanceCompensationEnabled { get; protected set; }

        /// <summary>
        /// Sends command 25 with 1 or 0 as its first parameter; the property and event change only
        /// after both exchanges have returned.
        /// </summary>
        public void SetDistanceCompensationEnabled(bool enabled)
        {
            lock (_channelLock)
            {
                NagyDataExchange(25, (byte)(enabled ? 1 : 0), 0, 0, 0, true);
                System.Threading.Thread.Sleep(120);
                NagyDataExchange(0, 0, 0, 0, 0, true);
                System.Threading.Thread.Sleep(120);
                IsDistanceCompensationEnabled = enabled;
                OnPropertyChanged(nameof(IsDistanceCompensationEnabled));
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void NagyDataExchange(byte i, byte i1, byte i2, byte i3, byte i4, bool send)
        {
            NagyDataExchange(i, i1, i2, i3, i4, send, true);
        }

        /// <summary>
        /// When send is false only _outArray is updated and nothing goes to the bus.
        /// </summary>
        private void NagyDataExchange(byte i, byte i1, byte i2, byte i3, byte i4, bool send, bool waitForAck)
        {
            lock (NagyExchangeLock)
            {
                _outArray[0] = i;
                _outArray[1] = i1;
                _outArray[2] = i2;
                _outArray[3] = i3;
                _outArray[4] = i4;

                if (send)
                {
                    var sw = new System.Diagnostics.Stopwatch();
                    var acknowledged = false;
                    //the device acknowledges a command by changing the toggle byte
                    sw.Start();
                    do
                    {
                        // Retries every 10 ms for about 2000 ms. Example: with a last toggle of 0
                        // and replies starting 0, 0, 1, the third try is acknowledged; with
                        // waitForAck false the first reply is taken.
                        ProfibusDevices.First().SendReceive(_outArray,ref _inArray, ProfibusOffset, SlaveId);
                        //Value cannot be 255 - maybe not yet initialized
                        if(!waitForAck || _inArray[0] != _lastToggleBit || _lastToggleBit == 255)
                        {
                            acknowledged = true;
                            break;
                        }
                        System.Threading.Thread.Sleep(10);
                    } while (sw.ElapsedMilliseconds <= 2000);

                    // If the toggle byte does not change in time, the exchange fails with a
                    // TimeoutException and the stored toggle stays as before.
                    if(!acknowledged)
                        throw new System.TimeoutException(Common.Extensions.StringExtensions.Localize("Timeout waiting for Nagy acknowledge."));
                    // Remembered for the next exchange's acknowledgement check.
                    _lastToggleBit = _inArray[0];
                }
            }
        }
        
        public void DoZeroCalibration(uint channelNo)
        {
            lock (_channelLock)
            {
                // Command 12, then a frame carrying the channel number in its second byte.
                NagyDataExchange(12, 0, 0, 0, 0, true);
                System.Threading.Thread.Sleep(120);
                NagyDataExchange(0, (byte)channelNo, 0, 0, 0, true);
                System.Threading.Thread.Sleep(120);
            }
        }
        
        public void SetResistanceCalibration(double resistance, int channelNo, int nOfDigits)
        {
            lock (_channelLock)
            {
                byte lowByte = 0, highByte = 0;
                DoubleToBytes( resistance, ref lowByte, ref highByte, nOfDigits);
                // Command 30 carries the channel number, a zero byte, then the scaled value low
                // byte first.
                NagyDataExchange(30, (byte)channelNo, 0, lowByte, highByte, true);
                System.Threading.Thread.Sleep(120);

                NagyDataExchange(0, 0, 0, 0, 0, true);
                System.Threading.Thread.Sleep(120);
            }
        }

        private static void DoubleToBytes(double value, ref byte lowbyte, ref byte highbyte, int nOfDigits)
        {
            // Example: 12.345 with 2 digits becomes 1234.5, truncated to 1234 (0x04D2); on a
            // little-endian machine lowbyte is 0xD2 and highbyte 0x04. The scaled value must lie
            // in 0 to 65535 to fit.
            ushort res = (ushort)Math.Truncate(value * Math.Pow(10, nOfDigits));
            lowbyte = BitConverter.GetBytes(res)[0];
            highbyte = BitConverter.GetBytes(res)[1];
        }   
        
        private static double BytesToDouble(byte lowByte, byte highByte)
        {
            // Returns the raw 16-bit count without any scaling; on a little-endian machine lowByte
            // is the low-order byte.
            return BitConverter.ToUInt16(new[]{lowByte,highByte}, 0);
        }

        public NagyProfibusChannel()
        {
            Name = $"NAGY Input Channel";
        }

        public override bool PostSubcomponentsInit()
        {
            // Taken before base initialization so the lock exists before any exchange; at least
            // one linked PROFIBUS device is required.
            _channelLock = ProfibusDevices.First();

            if(!base.PostSubcomponentsInit())
                return false;
            //Init array with data channel length for Read command
            var tmpLen = DataOffset + 2 * (int)NoOfChannels;
            // Example: 3 channels give 2 + 2 * 3 = 8 bytes.
            _inArray = new byte[tmpLen];

            //Initialize array with known values
            for (int i = 0; i < _inArray.Length; i++)
            {
                // 255 marks the buffer as not yet received, matching the initial toggle value.
                _inArray[i] = 255;
            }

            // Sends an all-zero frame without waiting for acknowledgement and records the first
            // toggle byte.
            NagyDataExchange(0,0,0,0,0,true, false);
            return true;
        }

        protected override Common.Data.NumericalChannelData OnReading()
        {
            try
            {
                // Only the first channel's value is reported; errors are logged and rethrown as
                // DataServiceException.
                var dblValue = NagyRead();
                var data = new Common.Data.NumericalChannelData(UniqueID, Name, NumericalMeasurementType.Resistance, Common.Utility.CalrefenDateTime.Now, dblValue[0]);
                return data;
            }
            catch (Exception ex)
            {
                Logger.Error("CalraLin.Driver.Nagy", ex.ToString());
                throw new DataServiceException(UniqueID, "Unable to read from NAGY", Name, ex);
            }
        }

        public double[] NagyRead()
        {
            lock (_channelLock)
            {
                // Two zero frames without acknowledgement wait; _inArray then holds the latest
                // reply.
                NagyDataExchange(0, 0, 0, 0, 0, true, false);
                NagyDataExchange(0, 0, 0, 0, 0, true, false);
                Logger.Information(Name, "NAGY input bytes: " + BitConverter.ToString(_inArray), false);
                
                //fill result list
                var result = new List<double>();
                for (int i = DataOffset; i < _inArray.Length; i = i + 2)
                {
                    // Each value arrives high byte first. Example: bytes 0x01 and 0x2C at offsets
                    // 2 and 3 give 0x012C = 300.
                    result.Add(BytesToDouble(_inArray[i + 1], _inArray[i]));
                }
                return result.ToArray();
            }   
        }
    
        /// <summary>
        /// The setter ignores its value, so the type is always Resistance.
        /// </summary>
        public override NumericalMeasurementType MeasurementType
        {
            get { return NumericalMeasurementType.Resistance; }
            set { }
        }
    }
}
