/*
 * Drives a motor device over the shared connection in MainWindowViewModel.Current and switches
 * between two command families through one flag that is exposed as both IsOldCmd and IsNewCmd.
 * Each action returns at once when not connected. Otherwise it builds a command addressed with the
 * connection's DeviceAddress and DeviceId, runs it through CentaurusServer.ExecuteCmd and, on
 * success, copies values back from the command and raises PropertyChanged by hand. Init and
 * DrivePos chain read-back queries after success. The temperature, current and increment actions
 * do nothing in old-command mode. Loaded moves the connection to a multiplexer address when the
 * current address is not one.
 */
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Tool.CenServiceTool.Commands;

using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.MotorOss;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.RevolverMux;

namespace Tool.CenServiceTool.ViewModels
{
    public class MotorViewModel : ViewModelBase
    {
        #region Commands

        /// <summary>
        /// Each command getter creates its DelegateCommand on first access and returns that same
        /// instance afterwards.
        /// </summary>
        private DelegateCommand _initCommand;
        private DelegateCommand _drivePosCommand;
        private DelegateCommand _getTemperatureCommand;
        private DelegateCommand _getCurrentCommand;
        private DelegateCommand _driveIncCommand;
        private DelegateCommand _saveCommand;

        public ICommand InitCommand
        {
            get
            {
                return _initCommand ?? (_initCommand = new DelegateCommand(Init));
            }
        }

        public ICommand DrivePosCommand
        {
            get
            {
                return _drivePosCommand ?? (_drivePosCommand = new DelegateCommand(DrivePos));
            }
        }

        public ICommand GetTemperatureCommand
        {
            get
            {
                return _getTemperatureCommand ?? (_getTemperatureCommand = new DelegateCommand(GetTemperature));
            }
        }

        public ICommand GetCurrentCommand
        {
            get
            {
                return _getCurrentCommand ?? (_getCurrentCommand = new DelegateCommand(GetCurrent));
            }
        }

        public ICommand DriveIncCommand
        {
            get
            {
                return _driveIncCommand ?? (_driveIncCommand = new DelegateCommand(DriveInc));
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new DelegateCommand(SaveDefaults));
            }
        }
        #endregion

        /// <summary>
        /// One flag backs both IsOldCmd and IsNewCmd, so each setter raises change notification for
        /// both names, keeping bindings to either one consistent.
        /// </summary>
        private bool _isOldCmd;
        public bool IsOldCmd
        {
            get { return _isOldCmd; }
            set
            {
                if (value == _isOldCmd)
                    return;

                _isOldCmd = value;
                OnPropertyChanged("IsOldCmd");
                OnPropertyChanged("IsNewCmd");
            }

        }
        /// <summary>
        /// Setting IsNewCmd to true stores false in _isOldCmd. Setting it to the value it already
        /// reports returns without notifying.
        /// </summary>
        public bool IsNewCmd
        {
            get { return !_isOldCmd; }
            set
            {
                if (value == !_isOldCmd)
                    return;

                _isOldCmd = !value;
                OnPropertyChanged("IsOldCmd");
                OnPropertyChanged("IsNewCmd");
            }
        }

        /// <summary>
        /// These auto-properties raise no notification on their own; the methods below call
        /// OnPropertyChanged themselves after assigning.
        /// </summary>
        public int CurrentPosition { get; set; }

        public ushort DefaultPosition { get; set; }

        public ushort NominalPosition { get; set; }

        public int NominalIncrement { get; set; }

        public uint Current { get; set; }

        public float Temperature { get; set; }

        private void Init()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
                return;

            IDeviceCmd cmd = null;
            if (IsNewCmd)
                cmd = new MotorOssInitCmd() { DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = MainWindowViewModel.Current.Connection.DeviceId, IsSetCmd = true};
            else
                cmd = new RevolverMuxInitCmd() { DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = MainWindowViewModel.Current.Connection.DeviceId,IsSetCmd=true};

            // A false result leaves all properties untouched and skips the follow-up reads.
            var result = MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd);
            if(result)
            {
                // The read-backs after a successful init each return early in old-command mode, so
                // only the new-command path refreshes increments, temperature and current.
                GetDriveInc();
                GetTemperature();
                GetCurrent();
            }
        }
        private void GetCurrent()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState || IsOldCmd)
                return;

            // The command is built with IsSetCmd false, and the value is taken from cmd.Current
            // only after a successful run.
            MotorOssCurrentCmd cmd = new MotorOssCurrentCmd()
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,IsSetCmd=false
            };

            var result = MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd);
            if (result)
            {
                this.Current = cmd.Current;
                OnPropertyChanged("Current");
            }
        }

        private void GetTemperature()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState || IsOldCmd)
                return;

            MotorOssTempInternCmd cmd = new MotorOssTempInternCmd() { DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress, DeviceId = MainWindowViewModel.Current.Connection.DeviceId, IsSetCmd = false, };

            var result = MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd);
            if (result)
            {
                // The reading is copied from TemperatureInC, so Temperature holds degrees Celsius.
                this.Temperature = cmd.TemperatureInC;
                OnPropertyChanged("Temperature");
            }

        }

        private void GetDriveInc()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState || IsOldCmd)
                return;


            // The command carries the present NominalIncrement with IsSetCmd false. On success,
            // NominalIncrement is replaced by whatever Increments the command holds afterwards.
            MotorOssIncrementsSyncCmd cmd = new MotorOssIncrementsSyncCmd() {  DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                        DeviceId = MainWindowViewModel.Current.Connection.DeviceId, Increments = NominalIncrement, IsSetCmd = false,};

            var result = MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd);
            if (result)
            {
                NominalIncrement = cmd.Increments;
                OnPropertyChanged("NominalIncrement");
            }
        }
 
        
        private void DrivePos()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
                return;

            IDeviceCmd cmd = null;
            // In new mode the position is capped at 7 and narrowed to byte; for example, a
            // NominalPosition of 12 sends 7. Old mode sends the ushort unchanged.
            if (IsNewCmd)
                cmd = new MotorOssPositionSyncCmd
                {
                    DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                    Position = (byte)System.Math.Min(NominalPosition, (ushort)7),
                    IsSetCmd = true
                };
            else
                cmd = new RevolverMuxPositionCmd
                {
                    DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                    Position = NominalPosition,
                    IsSetCmd = true
                };

            var result = MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd);
            if (result)
            {
                // Writing the command's position back makes a capped value, such as 7 instead of
                // 12, show up in NominalPosition. The cast is chosen by reading IsNewCmd again, so
                // it matches the branch taken above only while the flag is unchanged.
                NominalPosition = IsNewCmd ? (cmd as MotorOssPositionSyncCmd).Position : (cmd as RevolverMuxPositionCmd).Position;
                OnPropertyChanged("NominalPosition");
                // The increment re-read only has an effect in new-command mode.
                GetDriveInc();
            }            
        }

        private void DriveInc()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState || IsOldCmd)
                return;

            // This is the same command as in GetDriveInc but with IsSetCmd true, so
            // NominalIncrement is sent as a setting. Afterwards the command's resulting Increments
            // value is adopted.
            var cmd = new MotorOssIncrementsSyncCmd()
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                Increments = NominalIncrement,
                IsSetCmd = true
            };

            var result = MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd);
            if (result)
            {
                NominalIncrement = cmd.Increments;
                OnPropertyChanged("NominalIncrement");
            }
        }

        void SaveDefaults()
        {
        }

        /// <summary>
        /// Runs only while connected. If the current address fails IsMultiplexer, the first
        /// available address that passes is chosen.
        /// </summary>
        public override void Loaded()
        {
            var conn = MainWindowViewModel.Current.Connection;

            if (!conn.ConnectionState)
                return;

            if (!ConnectionViewModel.IsMultiplexer(conn.DeviceAddress))
            {
                var addr = conn.AvailableDeviceAddresses.FirstOrDefault(x => ConnectionViewModel.IsMultiplexer(x));
                // FirstOrDefault yields 0 when no address qualifies, so 0 means none was found and
                // the connection stays as it is.
                if (addr != 0)
                    conn.ChangeConnectionPara(addr, 1);
            }


        }
    }
}
