/*
 * Edits a string property holding a device IP address, which is either typed in or taken from a
 * network scan. IpAddress mirrors Descriptor.Value both ways: setting it writes the descriptor,
 * and each reported Value change syncs it back. Scanning is offered only when the owning
 * composable implements IDeviceAddressHandling and reports that it can scan. One found device is
 * applied directly, several are offered as a list whose selection writes the descriptor, and none
 * brings up a message.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Driver;
using CALREFEN.UI.WPF;
using Telerik.Windows.Controls.PropertyGrid;
using CALREFEN.UI.WPF.ViewModels;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using CALREFEN.Common.UI;
using CALREFEN.GalmeDor.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class PropertyGridEthernetDeviceIpAddressEditorViewModel : PropertyGridEditorViewModel
    {
        private string _ipAddress;
        private bool _isScanning;
        private string[] _availableIpAddresses;
        private bool _showAvailableIpAddresses;
        private string _selectedIpAddress;
        private readonly PropertyChangedReactor<object> _valueChangedReactor;

        public string IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                if (value == _ipAddress)
                {
                    return;
                }

                // When the descriptor reports this write, the reactor calls SyncIpAddress with the
                // same string, which stops at the equality check above, so the round trip does not
                // repeat.
                SetIpAddressInternal(value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shared by IpAddress and SelectedIpAddress. When called from a selection, it updates the
        /// field without raising an IpAddress change.
        /// </summary>
        private void SetIpAddressInternal(string value)
        {
            _ipAddress = value;
            Descriptor.Value = _ipAddress;
        }

        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }
            set
            {
                if (value == _isScanning)
                {
                    return;
                }


                _isScanning = value;

                OnPropertyChanged();
            }
        }

        public string[] AvailableIpAddresses
        {
            get
            {
                return _availableIpAddresses;
            }
            set
            {
                if (value == _availableIpAddresses)
                {
                    return;
                }


                _availableIpAddresses = value;

                OnPropertyChanged();

                SelectedIpAddress = _availableIpAddresses != null && _availableIpAddresses.Contains(IpAddress) ? IpAddress : null;

                // The list is shown exactly while it is non-null.
                ShowAvailableIpAddresses = _availableIpAddresses != null;

                // Once the list is closed, this raises an IpAddress change, so the view picks up
                // any address a selection wrote straight into the field.
                if (AvailableIpAddresses == null)
                {
                    OnPropertyChanged(nameof(IpAddress));
                }
            }
        }

        public bool ShowAvailableIpAddresses
        {
            get
            {
                return _showAvailableIpAddresses;
            }
            set
            {
                if (value == _showAvailableIpAddresses)
                {
                    return;
                }


                _showAvailableIpAddresses = value;

                OnPropertyChanged();
            }
        }

        public string SelectedIpAddress
        {
            get
            {
                return _selectedIpAddress;
            }
            set
            {
                if (value == _selectedIpAddress)
                {
                    return;
                }

                _selectedIpAddress = value;

                OnPropertyChanged();

                // A null or empty selection, such as the reset when a new list lacks the current
                // address, leaves the address unchanged.
                if (!string.IsNullOrEmpty(SelectedIpAddress))
                {
                    SetIpAddressInternal(SelectedIpAddress);
                }
            }
        }

        public ICommand ScanCommand
        {
            get; private set;
        }

        private void Scan()
        {
            IsScanning = true;

            try
            {
                // If the composable does not implement IDeviceAddressHandling, the scan ends with
                // no change and no message.
                var preceiver = Descriptor.Provider.Composable.Composable as IDeviceAddressHandling;

                if (preceiver != null)
                {
                    var devices = preceiver.GetAvailableDeviceAdresses();

                    if (devices != null && devices.Length >= 1)
                    {
                        if (devices.Length == 1)
                        {
                            // The address is set before the list is cleared, so the IpAddress
                            // notification raised on clearing carries the scanned address.
                            IpAddress = devices[0];
                            AvailableIpAddresses = null;
                        }
                        else
                        {
                            AvailableIpAddresses = devices;
                        }
                    }
                    else
                    {
                        // A null or empty result hides any earlier list before telling the user
                        // that nothing was found.
                        AvailableIpAddresses = null;

                        MainViewModel.Instance.MessageDialogHost.ShowDialog(MessageDialogStyle.OK, "Scanning for devices".Localize(), "No devices found.".Localize(),
                            new MessageDialogButtonViewModel("OK".Localize(), true));
                    }
                }
            }
            finally
            {
                // Resets the flag even when the scan throws.
                IsScanning = false;
            }
        }

        public PropertyGridEthernetDeviceIpAddressEditorViewModel(ObservableComposablePropertyDescriptor descriptor) : base(descriptor)
        {
            var preceiver = Descriptor.Provider.Composable.Composable as IDeviceAddressHandling;
            // Computed once, and the CanExecute lambda ignores its argument, so a later change of
            // CanScanForDeviceAddress does not affect the command.
            var allowScan = preceiver != null && preceiver.CanScanForDeviceAddress;

            ScanCommand = new AsyncCommandSimple(Scan, (b) => allowScan);

            SyncIpAddress();
            _valueChangedReactor = new PropertyChangedReactor<object>(descriptor, "Value", (r, ov, nv) => SyncIpAddress());
        }

        private void SyncIpAddress()
        {
            // A non-string value, or null, clears IpAddress; clearing also writes null to the
            // descriptor.
            IpAddress = Descriptor.Value as string;
        }
    }
}
