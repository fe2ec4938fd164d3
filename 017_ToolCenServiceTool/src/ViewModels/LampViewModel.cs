/*
 * Reads and writes lamp settings on the connected device and exposes them as bindable properties.
 * Every command goes through the shared MainWindowViewModel.Current.Connection and its
 * CentaurusServer. RefreshProperties reads values in a fixed chain: lamp state, actual current and
 * voltage, default voltage, power-on time, status flags, then descriptors. A failed command ends
 * that chain early, so the properties it had not reached keep their previous values. The LampOn
 * setter and the three commands send set commands, and two of them then call RefreshProperties to
 * show what the device now holds. Loaded moves the connection to a lamp or multiplexer address
 * when the current address is neither.
 */
using System.Windows.Input;

using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;
using Tool.CenServiceTool.Commands;
using System.Linq;

namespace Tool.CenServiceTool.ViewModels
{
    using System;

    public class LampViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing value for LampOn. It is written only from a device read or after a successful
        /// switch command, so LampOn reports what the device confirmed.
        /// </summary>
        private bool _lampState;
        private DelegateCommand _setNominalLampPowerCommand;
        private DelegateCommand _saveCommand;
        private DelegateCommand _resetLampOperatingHoursCommand;

        /// <summary>
        /// These four status values are filled from LampGetStatusCmd and are used only to build the
        /// StateFlags text.
        /// </summary>
        private LampElectricCurrentState ElectricCurrentState { get; set; }

        private LampLifetimeState LifetimeState { get; set; }

        private LampOutputVoltageState OutputVoltageState { get; set; }

        private LampTemperatureState TemperatureState { get; set; }

        public ICommand SetNominalLampPowerCommand
        {
            // Created on first access and then reused, so bindings always see the same command
            // instance.
            get { return _setNominalLampPowerCommand ?? (_setNominalLampPowerCommand = new DelegateCommand(SetNominalLampPower)); }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand ?? (_saveCommand = new DelegateCommand(SaveNewDefaultValues)); }
        }

        public ICommand ResetLampOperatingHoursCommand
        {
            get { return _resetLampOperatingHoursCommand ?? (_resetLampOperatingHoursCommand = new DelegateCommand(ResetLampOperatingHours)); }
        }

        public bool LampOn
        {
            get { return _lampState; }
            // Assigning LampOn sends a switch command rather than storing the value. If the
            // command fails, _lampState stays unchanged and no change notification is raised.
            set { SwitchLampOnOffState(value); }
        }

        /// <summary>
        /// Only edited locally. SaveCommand is what writes it to the device as a descriptor.
        /// </summary>
        public bool IsLampOnByDefault { get; set; }

        /// <summary>
        /// Holds the Current field of LampGetActualCmd.
        /// </summary>
        public uint CurrentLampPower { get; private set; }

        public uint CurrentLampVoltage { get; private set; }

        /// <summary>
        /// Read from LampDefaultVoltageCmd.TargetVoltage. SetNominalLampPower sends it back as the
        /// new target.
        /// </summary>
        public uint NominalLampVoltage { get; set; }

        /// <summary>
        /// Holds the hours read from the device, and is also the value ResetLampOperatingHours
        /// writes. Editing it and then resetting sets the device counter to this number.
        /// </summary>
        public uint PowerOnTimeInHours { get; set; }

        /// <summary>
        /// Within this class it is assigned only by ResetControls, which sets it to 0.
        /// RefreshProperties only raises its notification.
        /// </summary>
        public uint DefaultNominalLampPower { get; set; }

        /// <summary>
        /// Holds four descriptions, one per status category, in the order current, lifetime, output
        /// voltage and temperature, separated by Environment.NewLine.
        /// </summary>
        public string StateFlags { get; set; }

        public void RefreshProperties()
        {
            // Nothing is sent and nothing changes while disconnected.
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            // Only lamp or multiplexer addresses are queried. For any other device slot the
            // properties are left untouched.
            if (!ConnectionViewModel.IsLamp(MainWindowViewModel.Current.Connection.DeviceAddress) && !ConnectionViewModel.IsMultiplexer(MainWindowViewModel.Current.Connection.DeviceAddress)
            )
            {
                return;
            }

            //// Get Lamp State
            var cmdGetLampState = new LampStateCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = false
            };

            // A failed read returns without a log message, and every later step of the chain is
            // skipped.
            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmdGetLampState))
            {
                return;
            }

            // The value read from the device is stored directly, without sending a set command.
            _lampState = cmdGetLampState.State != 0;
            OnPropertyChanged("LampOn");

            // Get current and nominal lamp power
            var cmdInfo = new LampGetActualCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = false
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmdInfo))
            {
                return;
            }

            // The Current field of the reply is stored as power, and Voltage is stored as voltage.
            CurrentLampPower = cmdInfo.Current;
            CurrentLampVoltage = cmdInfo.Voltage;
            OnPropertyChanged("CurrentLampPower");
            OnPropertyChanged("CurrentLampVoltage");

            var cmd = new LampDefaultVoltageCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = false
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd))
            {
                return;
            }

            this.NominalLampVoltage = cmd.TargetVoltage;

            OnPropertyChanged("NominalLampVoltage");
            var cmdOnTime = new LampPowerOnTimeCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = false
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmdOnTime))
            {
                return;
            }

            this.PowerOnTimeInHours = cmdOnTime.PowerOnTimeInHour;
            OnPropertyChanged("PowerOnTimeInHours");

            // Unlike the other reads, IsSetCmd is not assigned here.
            var cmdState = new LampGetStatusCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId
            };

            // An exception while executing the status command or building the flags is logged, and
            // the refresh continues. StateFlags may then keep its old text or hold a partly built
            // string. A false result from ExecuteCmd still returns, which skips the StateFlags
            // notification and the descriptor read.
            try{

                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmdState))
                {
                    return;
                }

                ElectricCurrentState = cmdState.ElectricCurrentState;
                LifetimeState = cmdState.LifetimeState;
                OutputVoltageState = cmdState.OutputVoltageState;
                TemperatureState = cmdState.TemperatureState;
                StateFlags = ElectricCurrentState.ToDescription();
                StateFlags += Environment.NewLine + LifetimeState.ToDescription();
                StateFlags += Environment.NewLine + OutputVoltageState.ToDescription();
                StateFlags += Environment.NewLine + TemperatureState.ToDescription();
            }
            catch(Exception e){
                MainWindowViewModel.Current.Messages.AddMessage(e.Message); // added this message because program will cash if lamp is not active
            }

            OnPropertyChanged("StateFlags");

            // Reads the descriptors in broadcast form, using the broadcast descriptor id and entry
            // number, with a 5000 ms timeout.
            var descriptorCmd = new ReadDescriptorCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = ConnectionViewModel.Current.DeviceId,
                DescriptorId = ReadDescriptorCmd.BroadcastDescriptorId,
                EntryNumber = ReadDescriptorCmd.BroadcastEntryNumber,
                TimeoutMs = 5000,
                IsSetCmd = false
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(descriptorCmd) || descriptorCmd.Descriptors == null)
            {
                return;
            }

            var nameProp = DescriptorDefinitions.DescriptorPropertyNames.LampDefaultLampState;

            // If the device has no default-lamp-state descriptor, IsLampOnByDefault keeps its
            // previous value, but the notification below is still raised.
            if (descriptorCmd.Descriptors.Contains(nameProp))
            {
                // The stored value is unboxed as a byte, so the descriptor value must be a boxed
                // byte or this line throws.
                IsLampOnByDefault = (byte)descriptorCmd.Descriptors[nameProp].Value != 0;
            }

            OnPropertyChanged("IsLampOnByDefault");
            // Logged only when every read in the chain succeeded.
            MainWindowViewModel.Current.Messages.AddMessage("Info Lamp properties loaded.");
            OnPropertyChanged("DefaultNominalLampPower");

        }

        /// <summary>
        /// Sends the on/off state as byte 1 or 0. Success needs both a completed transfer and a
        /// valid command status.
        /// </summary>
        private void SwitchLampOnOffState(bool setOn)
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            var cmd = new LampStateCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = true,
                State = setOn ? (byte)1 : (byte)0
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd) || !Utilities.ValidateCommandStatus(cmd))
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not switch Lamp state.");
                return;
            }

            // The cached state changes only after the device accepted the command.
            _lampState = cmd.State != 0;
            OnPropertyChanged("LampOn");

            MainWindowViewModel.Current.Messages.AddMessage("Info: Lamp state switched.");
        }

        /// <summary>
        /// Writes IsLampOnByDefault as byte 1 or 0 to the LampDefaultLampState descriptor.
        /// SaveSpecificProperties handles locking, writing, updating and unlocking, and logs the
        /// counts.
        /// </summary>
        private void SaveNewDefaultValues()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            MainWindowViewModel.SaveSpecificProperties(new[] { new CALREFEN.Common.Data.Property(DescriptorDefinitions.DescriptorPropertyNames.LampDefaultLampState, IsLampOnByDefault ? (byte)1 : (byte)0) });
        }

        /// <summary>
        /// Sends NominalLampVoltage as the default-voltage target. On success it rereads every lamp
        /// property, so the view shows the device's values. On failure it logs an error and rereads
        /// nothing.
        /// </summary>
        private void SetNominalLampPower()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            var cmd = new LampDefaultVoltageCmd
            {
                DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                IsSetCmd = true,
                TargetVoltage = this.NominalLampVoltage
            };

            if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd) || !Utilities.ValidateCommandStatus(cmd))
            {
                MainWindowViewModel.Current.Messages.AddMessage("Error: Can not set Nominal Lamp Power.");
                return;
            }

            RefreshProperties();
        }

        /// <summary>
        /// Asks for confirmation, then writes PowerOnTimeInHours and sends LampInitCmd. The wait
        /// cursor is cleared in the finally block even on an early return or an exception.
        /// RefreshProperties runs only after both commands succeed, because the returns inside the
        /// try block skip it.
        /// </summary>
        private void ResetLampOperatingHours()
        {
            if (!MainWindowViewModel.Current.Connection.ConnectionState)
            {
                return;
            }

            // The dialog offers only Yes and No, so any answer except No proceeds. The prompt
            // shows the value that will be written.
            if (System.Windows.Forms.MessageBox.Show(string.Format("Are you sure you want to set the lamp operation time to {0} hours ?", PowerOnTimeInHours), "Set Lamp Operation Time", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var cmd = new LampPowerOnTimeCmd
                {
                    DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                    IsSetCmd = true,
                    PowerOnTimeInHour = this.PowerOnTimeInHours
                };

                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmd) || !Utilities.ValidateCommandStatus(cmd))
                {
                    MainWindowViewModel.Current.Messages.AddMessage("Error: Can not set Nominal Lamp Power.");
                    return;
                }

                // Re-initialize lamp to stop lamp operation time calculation
                var cmdInit = new LampInitCmd
                {
                    DestAddr = MainWindowViewModel.Current.Connection.DeviceAddress,
                    DeviceId = MainWindowViewModel.Current.Connection.DeviceId,
                    IsSetCmd = true
                };

                if (!MainWindowViewModel.Current.Connection.CentaurusServer.ExecuteCmd(cmdInit) || !Utilities.ValidateCommandStatus(cmdInit))
                {
                    MainWindowViewModel.Current.Messages.AddMessage("Error: Can not reinitialize lamp.");
                    return;
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            RefreshProperties();
        }

        public void ResetControls()
        {
            // This goes through the LampOn setter. When connected it sends a switch-off command to
            // the lamp. When disconnected the setter returns early, so _lampState, and with it
            // LampOn, keeps its previous value.
            LampOn = false;
            OnPropertyChanged("LampOn");

            IsLampOnByDefault = false;
            OnPropertyChanged("IsLampOnByDefault");

            CurrentLampPower = 0;
            OnPropertyChanged("CurrentLampPower");

            CurrentLampVoltage = 0;
            OnPropertyChanged("CurrentLampVoltage");

            NominalLampVoltage = 0;
            OnPropertyChanged("NominalLampVoltage");

            DefaultNominalLampPower = 0;
            OnPropertyChanged("DefaultNominalLampPower");

            PowerOnTimeInHours = 0;
            OnPropertyChanged("PowerOnTimeInHours");

            StateFlags = string.Empty;
            OnPropertyChanged("StateFlags");
        }

        /// <summary>
        /// Does nothing when disconnected or when already on a lamp or multiplexer address.
        /// Otherwise it looks for the first lamp address, then the first multiplexer address.
        /// </summary>
        public override void Loaded()
        {
            var con = MainWindowViewModel.Current.Connection;

            if (!con.ConnectionState)
            {
                return;
            }

            if (ConnectionViewModel.IsLamp(con.DeviceAddress) || ConnectionViewModel.IsMultiplexer(con.DeviceAddress)
            )
            {
                return;
            }

            var addresses = con.AvailableDeviceAddresses;

            // Try to connect to a lamp, then to a multiplexer. If all fails, do nothing, stay on current slot.
            var newAddress = addresses.FirstOrDefault((x) => ConnectionViewModel.IsLamp(x));

            // FirstOrDefault yields 0 when nothing matches, so 0 means "none found". An address of
            // 0 can therefore never be selected.
            if (newAddress == 0)
            {
                newAddress = addresses.FirstOrDefault((x) => ConnectionViewModel.IsMultiplexer(x));
            }

            if (newAddress != 0)
            {
                // If neither kind of device exists, the connection stays on its current slot.
                con.ChangeConnectionPara((byte)newAddress, 1);
            }
        }
    }
}
