/*
 * One row in a device selection dialog, wrapping an IDevice and reporting changes back to its
 * parent dialog. Selection follows the parent's mode: with multi-selection a click toggles the
 * row, otherwise selecting one row deselects all others. Every selection change asks the parent to
 * refresh its OK commands. A double click confirms the dialog only when this row is the sole
 * selection.
 */
using System.Linq;
using System.Windows.Input;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.UI.Base;
using Tool.TestCenter.Core.HardwareDevice;

namespace Tool.TestCenter.ViewModel.Controls
{
    public class SelectDevicesDialogContentDeviceViewModel : ViewModelBase
    {
        private bool _isSelected;

        public IDevice Model { get; internal set; }
        public SelectDevicesDialogContentViewModel Parent { get; private set; }

        /// <summary>
        /// The display name is used only for a spectrometer that is not a ProfiledDevice, in a
        /// profiles list, with a non-empty display name; every other case shows Model.Name.
        /// </summary>
        public string Name => Model is ISpectrometerDevice spectrometer && Parent is { IsProfilesList: true } && spectrometer is not ProfiledDevice && !string.IsNullOrEmpty(spectrometer.DisplayName) ? spectrometer.DisplayName : Model.Name;

        public string DeviceInfo
        {
            get
            {
                // DeviceInfo is returned as is unless hardware info exists for a spectrometer, in
                // which case serial, material number and that value are combined.
                string ipAddress = Model.DeviceInfo;
                if (Model is ISpectrometerDevice spectrometerDevice)
                {
                    var hardwareInfo = TcHardwareDeviceManager.GetDeviceHardwareInfo(spectrometerDevice)?.FirstOrDefault();
                    if (hardwareInfo != null)
                    {
                        return $"[Serial={hardwareInfo.DeviceSerial},  Materialnumber={hardwareInfo.SapNumber},  Ip={ipAddress}]";
                    }
                }
                return ipAddress;
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected) { return; }
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));

                // Deselect all other device view models
                if (!Parent.AllowMultiSelection && IsSelected)
                {
                    foreach (SelectDevicesDialogContentDeviceViewModel deviceViewModel in Parent.Devices.Where(x => x != this))
                    {
                        deviceViewModel.IsSelected = false;
                    }
                }

                // Runs on every change, including each deselection done by the loop above.
                Parent.UpdateCommands(Parent.OkCommand, Parent.AlternativeOkCommand);
            }
        }

        public ICommand SelectCommand { get; private set; }

        private void Select()
        {
            if (Parent.AllowMultiSelection)
            {
                // XOR with true flips the current value.
                IsSelected ^= true; // select AND deselect (using TOGGLE)
            }
            else
            {
                IsSelected = true; // just select (using SINGLE SELECTION)
            }
        }

        public ICommand DoubleClickCommand { get; private set; }

        private void DoubleClick()
        {
            // Confirms only when this row is selected and no other row is, so with multi-selection
            // a double click on one of several does nothing.
            if (IsSelected && !Parent.Devices.Any(x => x.IsSelected && x != this))
            {
                // Ok
                Parent.OkCommand.Execute(null);
            }
        }

        /// <summary>
        /// The parent is dereferenced by selection, so the row needs a non-null parent before its
        /// commands run.
        /// </summary>
        public SelectDevicesDialogContentDeviceViewModel(IDevice model, SelectDevicesDialogContentViewModel parent)
        {
            Model = model;
            Parent = parent;

            SelectCommand = new RelayCommand(Select);
            DoubleClickCommand = new RelayCommand(DoubleClick);
        }
    }
}
