/*
 * Mirrors the digital inputs and outputs of two devices, a two-channel spectrometer and an
 * eight-channel DIO board, as bindable booleans, and exchanges them with the connected device
 * through DIO commands sent via the shared connection on MainWindowViewModel.Current. Reads fill
 * per-device dictionaries channel by channel and then copy them into the In/Out properties. The
 * dictionaries also hold the last known output state, so writes that match it are skipped. Setting
 * an output property writes that one channel and re-reads the device, while the write command
 * sends every output and then reads back all enabled devices. A timer can repeat the read on the
 * UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Tool.CenServiceTool.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO;

namespace Tool.CenServiceTool.ViewModels
{
    public class DigitalIoViewModel : ViewModelBase
    {
        #region Inner Structs/Classes/Enums/Delegate

        /// <summary>
        /// The numeric values are sent as the DeviceId of every DIO command and also select which
        /// dictionaries and properties a read or write touches.
        /// </summary>
        private enum DIODeviceIds
        {
            Spectrometer = 1,
            DIOBoard = 2
        }

        /// <summary>
        /// Gives the timer callback a concrete delegate type to pass to Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void ReadAllDigitalOutInDelegate();

        #endregion

        #region Constants

        /// <summary>
        /// Loop bounds for reading each device, and for raising change notifications per In
        /// property; they must match the number of In/Out properties declared for that device.
        /// </summary>
        private const byte SpectrometerChannelCount = 2;
        private const byte DioBoardChannelCount = 8;

        #endregion

        #region Private fields

        /// <summary>
        /// Last values read per channel, keyed by channel number. The output dictionaries double as
        /// the baseline that WriteDigitalOutputByChannel compares against to skip writes that
        /// change nothing.
        /// </summary>
        private readonly Dictionary<byte, bool> _siInputChannels;
        private readonly Dictionary<byte, bool> _siOutputChannels;
        private readonly Dictionary<byte, bool> _diob1InputChannels;
        private readonly Dictionary<byte, bool> _diob1OutputChannels;

        #endregion

        #region Public properties

        /// <summary>
        /// While on, the timer periodically calls ReadAllDigitalInOut. ReadBtnEnabled is notified
        /// together with this property because it is derived from it.
        /// </summary>
        public bool IsAutowriteOn
        {
            get => _timerruns;
            set
            {
                // The constructor assigns this property before _checkTimer exists, so that
                // assignment returns here and changes nothing.
                if (_checkTimer == null)
                {
                    return;
                }

                // Timer intervals must be positive, so 0 is raised to 1 ms and the view is told
                // about the corrected value.
                if (AutowriteIntervall < 1)
                {
                    AutowriteIntervall = 1;
                    OnPropertyChanged(nameof(AutowriteIntervall));
                }

                _checkTimer.Interval = AutowriteIntervall;

                if (!_timerruns)
                {
                    _checkTimer.Start();
                }
                else
                {
                    _checkTimer.Stop();
                }

                _timerruns = value;
                OnPropertyChanged(nameof(IsAutowriteOn));
                OnPropertyChanged(nameof(ReadBtnEnabled));
            }
        }
        /// <summary>
        /// Manual reading is offered only while the timer is not reading.
        /// </summary>
        public bool ReadBtnEnabled => !IsAutowriteOn;

        public bool IsSIEnabled
        {
            get => _siEnabled;
            set
            {
                _siEnabled = value;
                OnPropertyChanged(nameof(IsSIEnabled));
            }
        }
            
        public bool IsDIOBoard1Enabled
        {
            get => _diobEnabled;
            set
            {
                _diobEnabled = value;
                OnPropertyChanged(nameof(IsDIOBoard1Enabled));
            }
        }

        /// <summary>
        /// Interval in milliseconds, applied to the timer only when IsAutowriteOn is set, so
        /// changing it while the timer runs has no effect until then.
        /// </summary>
        public ushort AutowriteIntervall { get; set; }

        /// <summary>
        /// Input states are only set from reads or ResetControls, and their setters raise no
        /// notification, so callers raise it by name afterwards.
        /// </summary>
        public bool SIIn0Checked { get; private set; }
        public bool SIIn1Checked { get; private set; }
        public bool DIOB1In0Checked { get; private set; }
        public bool DIOB1In1Checked { get; private set; }
        public bool DIOB1In2Checked { get; private set; }
        public bool DIOB1In3Checked { get; private set; }
        public bool DIOB1In4Checked { get; private set; }
        public bool DIOB1In5Checked { get; private set; }
        public bool DIOB1In6Checked { get; private set; }
        public bool DIOB1In7Checked { get; private set; }

        /// <summary>
        /// Each Out setter stores the value and then pushes it to the device. When a read assigns
        /// these properties, the dictionary already holds the same value, so the write is skipped
        /// and no further read follows.
        /// </summary>
        private bool _siOut0Checked = false;
        public bool SIOut0Checked
        {
            get => _siOut0Checked;
            set
            {
                _siOut0Checked = value;
                WriteDigitalOutputByChannel((byte)DIODeviceIds.Spectrometer, 0, value);
                OnPropertyChanged(nameof(SIOut0Checked));
            }
        }
            
        private bool _siOut1Checked = false;
        public bool SIOut1Checked
        {
            get => _siOut1Checked;
            set
            {
                _siOut1Checked = value;
                WriteDigitalOutputByChannel((byte)DIODeviceIds.Spectrometer, 1, value);
                OnPropertyChanged(nameof(SIOut1Checked));
            }
        }

        private bool _diob1Out0Checked = false;
        public bool DIOB1Out0Checked
        {
            get => _diob1Out0Checked;
            set
            {
                _diob1Out0Checked = value;
                WriteDigitalOutputByChannel((byte)DIODeviceIds.DIOBoard, 0, value);
                OnPropertyChanged(nameof(DIOB1Out0Checked));
            }
        }

        private bool _diob1Out1Checked = false;
        public bool DIOB1Out1Checked
        {
            get => _diob1Out1Checked;
            set
            {
                _diob1Out1Checked = value;
                WriteDigitalOutputByChannel((byte)DIODeviceIds.DIOBoard, 1, value);
                OnPropertyChanged(nameof(DIOB1Out1Checked));
            }
        }

        private bool _diob1Out2Checked = false;
        public bool DIOB1Out2Checked
        {
            get => _diob1Out2Checked;
            set
            {
                _diob1Out2Checked = value;
                WriteDigitalOutputByChannel((byte)DIODeviceIds.DIOBoard, 2, value);
                OnPropertyChanged(nameof(DIOB1Out2Checked));
            }
        }

        private bool _diob1Out3Checked = false;
        public bool DIOB1Out3Checked
        {
            get => _diob1Out3Checked;
            set
            {
                _diob1Out3Checked = value;
                WriteDigitalOutputByChannel((byte)DIODeviceIds.DIOBoard, 3, value);
                OnPropertyChanged(nameof(DIOB1Out3Checked));
            }
        }

        private bool _diob1Out4Checked = false;
        public bool DIOB1Out4Checked
        {
            get => _diob1Out4Checked;
            set
            {
                _diob1Out4Checked = value;
                WriteDigitalOutputByChannel((byte)DIODeviceIds.DIOBoard, 4, value);
                OnPropertyChanged(nameof(DIOB1Out4Checked));
            }
        }

        private bool _diob1Out5Checked = false;
        public bool DIOB1Out5Checked
        {
            get => _diob1Out5Checked;
            set
            {
                _diob1Out5Checked = value;
                WriteDigitalOutputByChannel((byte)DIODeviceIds.DIOBoard, 5, value);
                OnPropertyChanged(nameof(DIOB1Out5Checked));
            }
        }

        private bool _diob1Out6Checked = false;
        public bool DIOB1Out6Checked
        {
            get => _diob1Out6Checked;
            set
            {
                _diob1Out6Checked = value;
                WriteDigitalOutputByChannel((byte)DIODeviceIds.DIOBoard, 6, value);
                OnPropertyChanged(nameof(DIOB1Out6Checked));
            }
        }

        private bool _diob1Out7Checked = false;
        public bool DIOB1Out7Checked
        {
            get => _diob1Out7Checked;
            set
            {
                _diob1Out7Checked = value;
                WriteDigitalOutputByChannel((byte)DIODeviceIds.DIOBoard, 7, value);
                OnPropertyChanged(nameof(DIOB1Out7Checked));
            }
        }

        #endregion

        #region Commands

        private DelegateCommand _readCommand;
        /// <summary>
        /// The commands are created lazily on first access and then reused.
        /// </summary>
        public ICommand ReadCommand => _readCommand ?? (_readCommand = new DelegateCommand(ReadAllDigitalInOut));

        private DelegateCommand _writeCommand;
        public ICommand WriteCommand => _writeCommand ?? (_writeCommand = new DelegateCommand(WriteAllDigitalOut));

        #endregion 

        #region Private methods

        /// <summary>
        /// A device whose enable flag is off is neither queried nor updated.
        /// </summary>
        private void ReadAllDigitalInOut()
        {
            if (IsSIEnabled)
            {
                ReadDigitalInOut((byte)DIODeviceIds.Spectrometer);
            }

            if (IsDIOBoard1Enabled)
            {
                ReadDigitalInOut((byte)DIODeviceIds.DIOBoard);
            }
        }

        /// <summary>
        /// Per channel, the output state is fetched first and then the input state; a command Value
        /// of 1 maps to true and any other value to false. On the first failing command the method
        /// reports an error and returns, leaving the dictionaries partly filled and the properties
        /// unchanged. No info message is added in that case.
        /// </summary>
        private void ReadDigitalInOut(byte deviceId)
        {
            // When disconnected, nothing is cleared or sent.
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            // The dictionaries are cleared before refilling, because Dictionary.Add would throw on
            // a key left over from the previous read.
            if (deviceId == (byte)DIODeviceIds.DIOBoard)
            {
                _diob1InputChannels.Clear();
                _diob1OutputChannels.Clear();
            }
            else
            {
                _siInputChannels.Clear();
                _siOutputChannels.Clear();
            }

            // For example, the spectrometer (id 1) loops over channels 0 and 1 and the DIO board
            // (id 2) over 0 to 7.
            for (var i = 0; i < (deviceId == (byte)DIODeviceIds.Spectrometer ? SpectrometerChannelCount : DioBoardChannelCount); i++)
            {
                var outputCmd = new DioOutputCmd
                {
                    DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = deviceId,
                    IsSetCmd = false,
                    Channel = (byte)i
                };

                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(outputCmd))
                {
                    MainWindowViewModel.Current.Messages.AddMessage(
                        $"Error: Can not get output #{i} on device id {deviceId}.");
                    return;
                }

                if (deviceId == (byte)DIODeviceIds.DIOBoard)
                {
                    _diob1OutputChannels.Add((byte)i, outputCmd.Value == 1);
                }
                else
                {
                    _siOutputChannels.Add((byte)i, outputCmd.Value == 1);
                }

                var inputCmd = new DioGetInputCmd
                {
                    DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = deviceId,
                    IsSetCmd = false,
                    Channel = (byte)i
                };

                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(inputCmd))
                {
                    MainWindowViewModel.Current.Messages.AddMessage(
                        $"Error: Can not get input #{i} on device id {deviceId}.");
                    return;
                }

                if (deviceId == (byte)DIODeviceIds.DIOBoard)
                {
                    _diob1InputChannels.Add((byte)i, inputCmd.Value == 1);
                }
                else
                {
                    _siInputChannels.Add((byte)i, inputCmd.Value == 1);
                }
            }
            
            // Reached only when every channel was read, so each index looked up below exists in
            // the dictionary.
            if (deviceId == (byte)DIODeviceIds.DIOBoard)
            {
                DIOB1In0Checked = _diob1InputChannels[0];
                DIOB1In1Checked = _diob1InputChannels[1];
                DIOB1In2Checked = _diob1InputChannels[2];
                DIOB1In3Checked = _diob1InputChannels[3];
                DIOB1In4Checked = _diob1InputChannels[4];
                DIOB1In5Checked = _diob1InputChannels[5];
                DIOB1In6Checked = _diob1InputChannels[6];
                DIOB1In7Checked = _diob1InputChannels[7];

                for (var i = 0; i < DioBoardChannelCount; i++)
                {
                    OnPropertyChanged($"DIOB1In{i}Checked");
                }

                // These assignments go through the Out setters. Because the dictionary was just
                // filled with the same values, WriteDigitalOutputByChannel returns at its
                // no-change check, and the setters themselves raise the notifications.
                DIOB1Out0Checked = _diob1OutputChannels[0];
                DIOB1Out1Checked = _diob1OutputChannels[1];
                DIOB1Out2Checked = _diob1OutputChannels[2];
                DIOB1Out3Checked = _diob1OutputChannels[3];
                DIOB1Out4Checked = _diob1OutputChannels[4];
                DIOB1Out5Checked = _diob1OutputChannels[5];
                DIOB1Out6Checked = _diob1OutputChannels[6];
                DIOB1Out7Checked = _diob1OutputChannels[7];
            }
            else
            {
                SIIn0Checked = _siInputChannels[0];
                SIIn1Checked = _siInputChannels[1];

                for (var i = 0; i < SpectrometerChannelCount; i++)
                {
                    OnPropertyChanged($"SIIn{i}Checked");
                }

                SIOut0Checked = _siOutputChannels[0];
                SIOut1Checked = _siOutputChannels[1];
            }

            // IsDIOBoard1Enabled is notified here so a view bound to it updates after each read.
            OnPropertyChanged(nameof(IsDIOBoard1Enabled));

            MainWindowViewModel.Current.Messages.AddMessage("Info: Inputs and outputs readed.");
        }

        /// <summary>
        /// Writes one channel and then re-reads the whole device so the view shows the state the
        /// device reports.
        /// </summary>
        private void WriteDigitalOutputByChannel(byte deviceId, byte channel, bool value)
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            // Skips the command when the stored output already equals the requested value. For
            // example, after the constructor seeds all outputs as false, setting SIOut0Checked to
            // false sends nothing, while setting it to true sends a set command for channel 0 on
            // device 1. If the stored state is stale, a real change can be skipped.
            if (((deviceId == (byte)DIODeviceIds.DIOBoard && (_diob1OutputChannels?.ContainsKey(channel) ?? false) && _diob1OutputChannels[channel] == value))
                || (deviceId == (byte)DIODeviceIds.Spectrometer && (_siOutputChannels?.ContainsKey(channel) ?? false) && _siOutputChannels[channel] == value))
            {
                //no change
                return;
            }

            // The re-read runs even if the write failed. Only that device's dictionaries are
            // rebuilt, whether or not its enable flag is set.
            WriteDigitalOut(deviceId, new Dictionary<byte, bool>() {{channel, value}});
            ReadDigitalInOut(deviceId);
        }

        /// <summary>
        /// Sends one set command per entry, with true as 1 and false as 0. It stops at the first
        /// failure after reporting it, so later channels of that device are not written.
        /// </summary>
        private static void WriteDigitalOut(byte deviceId, Dictionary<byte, bool> outputChannelsToChange)
        {
            foreach (var channelValue in outputChannelsToChange)
            {
                var outputCmd = new DioOutputCmd
                {
                    DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = deviceId,
                    IsSetCmd = true,
                    Channel = channelValue.Key,
                    Value = channelValue.Value ? (ushort)1 : (ushort)0
                };

                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(outputCmd))
                {
                    MainWindowViewModel.Current.Messages.AddMessage(
                        $"Error: Can not set output #{channelValue.Key} on device id {deviceId}.");
                    return;
                }
            }
        }

        /// <summary>
        /// Writes every output of both devices from the current property values, regardless of the
        /// enable flags, then reads back the enabled devices.
        /// </summary>
        private void WriteAllDigitalOut()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            // The output dictionaries are rebuilt from the properties so WriteDigitalOut sends
            // exactly what the view shows.
            _siOutputChannels.Clear();
            _siOutputChannels.Add(0, SIOut0Checked);
            _siOutputChannels.Add(1, SIOut1Checked);

            _diob1OutputChannels.Clear();
            _diob1OutputChannels.Add(0, DIOB1Out0Checked);
            _diob1OutputChannels.Add(1, DIOB1Out1Checked);
            _diob1OutputChannels.Add(2, DIOB1Out2Checked);
            _diob1OutputChannels.Add(3, DIOB1Out3Checked);
            _diob1OutputChannels.Add(4, DIOB1Out4Checked);
            _diob1OutputChannels.Add(5, DIOB1Out5Checked);
            _diob1OutputChannels.Add(6, DIOB1Out6Checked);
            _diob1OutputChannels.Add(7, DIOB1Out7Checked);

            WriteDigitalOut((byte)DIODeviceIds.Spectrometer, _siOutputChannels);
            // A failure on the spectrometer does not stop the DIO board from being written, and
            // the info message below is added either way.
            WriteDigitalOut((byte)DIODeviceIds.DIOBoard, _diob1OutputChannels);
           
            MainWindowViewModel.Current.Messages.AddMessage("Info: Outputs writed.");

            ReadAllDigitalInOut();
        }

        private readonly System.Timers.Timer _checkTimer;
        private bool _timerruns;
        private bool _siEnabled;
        private bool _diobEnabled;

        /// <summary>
        /// Clears every In and Out property. The Out setters run WriteDigitalOutputByChannel, so
        /// while connected, any output whose stored state is true is set to false on the device and
        /// that device is re-read.
        /// </summary>
        public void ResetControls()
        {
            DIOB1In0Checked = false;
            DIOB1In1Checked = false;
            DIOB1In2Checked = false;
            DIOB1In3Checked = false;
            DIOB1In4Checked = false;
            DIOB1In5Checked = false;
            DIOB1In6Checked = false;
            DIOB1In7Checked = false;
            // The In properties raise no notification themselves.
            for (var i = 0; i < DioBoardChannelCount; i++)
            {
                OnPropertyChanged($"DIOB1In{i}Checked");
            }

            DIOB1Out0Checked = false;
            DIOB1Out1Checked = false;
            DIOB1Out2Checked = false;
            DIOB1Out3Checked = false;
            DIOB1Out4Checked = false;
            DIOB1Out5Checked = false;
            DIOB1Out6Checked = false;
            DIOB1Out7Checked = false;

            SIIn0Checked = false;
            SIIn1Checked = false;
            for (var i = 0; i < SpectrometerChannelCount; i++)
            {
                OnPropertyChanged($"SIIn{i}Checked");
            }

            SIOut0Checked = false;
            SIOut1Checked = false;
        }

        #endregion

        /// <summary>
        /// Assignment order matters here. The enable flags and IsAutowriteOn are set before the
        /// dictionaries and timer exist, and AutowriteIntervall is set before the timer is created
        /// so the timer starts with 500 ms.
        /// </summary>
        public DigitalIoViewModel()
        {
            IsSIEnabled = true;
            IsDIOBoard1Enabled = false;
            IsAutowriteOn = false;
            AutowriteIntervall = 500;

            _siInputChannels = new Dictionary<byte, bool>();
            _siOutputChannels = new Dictionary<byte, bool>();
            _diob1InputChannels = new Dictionary<byte, bool>();
            _diob1OutputChannels = new Dictionary<byte, bool>();

            _checkTimer = new System.Timers.Timer(AutowriteIntervall) ;
            _checkTimer.Elapsed += _checkTimer_Elapsed;

            // Seeds the output baseline with the initial all-false property values so the
            // no-change check works before the first read.
            _siOutputChannels.Clear();
            _siOutputChannels.Add(0, SIOut0Checked);
            _siOutputChannels.Add(1, SIOut1Checked);

            _diob1OutputChannels.Clear();
            _diob1OutputChannels.Add(0, DIOB1Out0Checked);
            _diob1OutputChannels.Add(1, DIOB1Out1Checked);
            _diob1OutputChannels.Add(2, DIOB1Out2Checked);
            _diob1OutputChannels.Add(3, DIOB1Out3Checked);
            _diob1OutputChannels.Add(4, DIOB1Out4Checked);
            _diob1OutputChannels.Add(5, DIOB1Out5Checked);
            _diob1OutputChannels.Add(6, DIOB1Out6Checked);
            _diob1OutputChannels.Add(7, DIOB1Out7Checked);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the read is queued onto
        /// the window's dispatcher, where the property updates reach the bound view. BeginInvoke
        /// returns without waiting for the read.
        /// </summary>
        private void _checkTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            MainWindowViewModel.Current.Window.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new ReadAllDigitalOutInDelegate(ReadAllDigitalInOut));
        }

        /// <summary>
        /// When connected to a device that ConnectionViewModel does not treat as an IO module, the
        /// connection switches to the first available address that it does treat as one.
        /// </summary>
        public override void Loaded()
        {
            var conVm = MainWindowViewModel.Current.Connection;

            if (!conVm.ConnectionState)
                return;

            if (!ConnectionViewModel.IsIoModule(conVm.DeviceAddress))
            {
                // FirstOrDefault yields 0 when no address qualifies, and that case is skipped
                // below, leaving the connection unchanged.
                var mod = conVm.AvailableDeviceAddresses.FirstOrDefault(x => ConnectionViewModel.IsIoModule(x));

                if (mod != 0)
                {
                    conVm.ChangeConnectionPara(mod, 1);
                }
            }
        }

    }
}
