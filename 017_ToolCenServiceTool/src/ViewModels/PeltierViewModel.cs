/*
 * Holds cooler, fan and sensor-temperature values for a Peltier view. On Loaded, it moves the
 * shared connection to a Peltier device address. Of the value properties, only CurrentSensorTemp
 * raises change notification, and only this class can set it. The two commands are created lazily
 * and keep the same instance once accessed.
 */
using CALREFEN.Common.Extensions;
using System.Windows.Input;
using Tool.CenServiceTool.Commands;

using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.TempCtrl;
using System.Linq;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Cooler;
using CALREFEN.Common.Utility;

namespace Tool.CenServiceTool.ViewModels
{
    public class PeltierViewModel : ViewModelBase
    {
        #region ViewModelProperties            

        public bool CoolerOn { get; set; }

        public bool FanOn { get; set; }

        public bool IsCoolerOnByDefault { get; set; }

        public bool IsFanOnByDefault { get; set; }

        private double _currentSensorTemp;
        /// <summary>
        /// The setter notifies on every assignment, even when the value does not change.
        /// </summary>
        public double CurrentSensorTemp
        {
            get { return _currentSensorTemp; }
            private set
            {
                _currentSensorTemp = value;
                OnPropertyChanged("CurrentSensorTemp");
            }
        }

        public double NominalSensorTemp { get; set; }

        public double DefaultNominalSensorTemp { get; set; }

        #endregion //ViewModelProperties

        #region DelegateCommands

        private DelegateCommand _setNominalSensorTempCommand;
        private DelegateCommand _saveDefaultsCommand;

        /// <summary>
        /// The command is created on first access and cached in its field from then on.
        /// </summary>
        public ICommand SetNominalSensorTempCommand => _setNominalSensorTempCommand ??
                                                       (_setNominalSensorTempCommand =
                                                           new DelegateCommand(SetNominalSensorTemp));
        public ICommand SaveDefaultsCommand => _saveDefaultsCommand ??
                                               (_saveDefaultsCommand = new DelegateCommand(SaveDefaultValues));
        #endregion

        private void SaveDefaultValues()
        {
        }

        private void SetNominalSensorTemp()
        {
        }

        /// <summary>
        /// Does nothing while disconnected. When the current address fails IsPeltier, it switches
        /// to the first available address that passes.
        /// </summary>
        public override void Loaded()
        {
            var conn = MainWindowViewModel.Current.Connection;

            if (!conn.ConnectionState)
                return;

            if (!ConnectionViewModel.IsPeltier(conn.DeviceAddress))
            {
                var addr = conn.AvailableDeviceAddresses.FirstOrDefault(x => ConnectionViewModel.IsPeltier(x));
                // A 0 from FirstOrDefault means no Peltier address is available, so the connection
                // is left unchanged.
                if (addr != 0)
                    conn.ChangeConnectionPara(addr, 1);
            }
        }
    }
}
