/*
 * Represents one digital channel as a list row, with one bit-state view model per channel bit.
 * Weak PropertyChanged listeners track the channel's Name, Length and LastData, plus IsEnabled on
 * every ancestor device. Update, driven by the list's polling, reads the channel and copies the
 * latest data into the bits. A bit change that does not come from that copy calls Write, which
 * sends all bits back. Refreshes, reads and writes share lock(this), so they do not interleave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementDigitalChannelListItemViewModel : ViewModelBase, IWeakEventListener
    {
        #region members

        private string _name;
        private bool _isPollingEnabled;
        private bool _isSelected;
        private bool _isEnabled = true;
        private bool _isSelfEnabled = true;
        private bool _isDeviceEnabled = true;
        private readonly PropertyBinding _isSelfEnabledBinding;
        /// <summary>
        /// Every IDevice found among the channel's ancestors, each watched for IsEnabled.
        /// </summary>
        private readonly List<ObservableComposable> _devices;

        /// <summary>
        /// Set while UpdateBitStates copies read data into the bits, so those changes are not
        /// written back to the channel.
        /// </summary>
        private bool _ignoreBitStateOnChanged;

        #endregion

        #region properties

        public ObservableComposable Composable { get; private set; }

        public ObservableDigitalChannel DigitalChannel
        {
            get
            {
                return Composable.AsDigitalChannel;
            }
        }

        public MeasurementDigitalChannelListViewModel List { get; private set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value == _name)
                {
                    return;
                }
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public UIObservableCollection<DigitalChannelBitStateViewModel> BitStates { get; private set; }

        public bool IsPollingEnabled
        {
            get
            {
                return _isPollingEnabled;
            }
            set
            {
                if (value == _isPollingEnabled)
                {
                    return;
                }
                _isPollingEnabled = value;
                OnPropertyChanged("IsPollingEnabled");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            internal set
            {
                if (value == _isSelected)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsWritable
        {
            get
            {
                // Needs both the channel's own writability and the list's IsWritingEnabled; the
                // list calls NotifyIsWritablePropertyChanged when its flag changes, because
                // nothing else raises this.
                return DigitalChannel.IsWritable && List.IsWritingEnabled;
            }
        }

        internal void NotifyIsWritablePropertyChanged()
        {
            OnPropertyChanged("IsWritable");
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            private set
            {
                if (value == _isEnabled)
                {
                    return;
                }
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        private void UpdateIsEnabled()
        {
            IsEnabled = IsSelfEnabled && IsDeviceEnabled;
        }

        public bool IsSelfEnabled
        {
            get
            {
                return _isSelfEnabled;
            }
            private set
            {
                _isSelfEnabled = value;
                UpdateIsEnabled();
            }
        }

        public bool IsDeviceEnabled
        {
            get
            {
                return _isDeviceEnabled;
            }
            private set
            {
                _isDeviceEnabled = value;
                UpdateIsEnabled();
            }
        }

        private void UpdateIsDeviceEnabled()
        {
            // Enabled when there are no ancestor devices or at least one of them is enabled.
            // Example: one disabled and one enabled device gives true, and two disabled devices
            // give false.
            IsDeviceEnabled = _devices == null || !_devices.Any() || _devices.Any(x => x.IsEnabled);
        }

        public ICommand SelectCommand { get; private set; }

        #endregion

        #region constructor

        public MeasurementDigitalChannelListItemViewModel(ObservableComposable digitalChannel, MeasurementDigitalChannelListViewModel list)
        {
            Composable = digitalChannel;
            List = list;
            Name = Composable.Name;
            BitStates = new UIObservableCollection<DigitalChannelBitStateViewModel>();
            // Sizes the bits to the current Length and loads any existing data before listening
            // starts.
            UpdateBitStates();
            // Weak listeners keep the channel and devices from holding this row alive; all events
            // arrive through ReceiveWeakEvent.
            PropertyChangedEventManager.AddListener(Composable, this, "Name");
            PropertyChangedEventManager.AddListener(DigitalChannel, this, "Length");
            PropertyChangedEventManager.AddListener(DigitalChannel, this, "LastData");
            SelectCommand = new RelayCommand(Select);

            _isSelfEnabledBinding = new PropertyBinding(digitalChannel, "IsEnabled", this, "IsSelfEnabled");
            _devices = digitalChannel.Composable.FindParentComponentsOfTypeRecursive<IDevice>().Select(ObservableComposable.GetOrCreate).ToList();

            foreach (var device in _devices)
            {
                PropertyChangedEventManager.AddListener(device, this, "IsEnabled");
            }

            // Listeners only react to later changes, so the device state is computed once here.
            UpdateIsDeviceEnabled();
        }

        private void Select()
        {
            List.SelectedItem = this;
        }

        #endregion

        #region methods

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType != typeof(PropertyChangedEventManager))
            {
                return true;
            }
            var deviceComposable = sender as ObservableComposable;
            // Device composables are only registered for IsEnabled, so any event from a device
            // means recomputing device enablement.
            if (deviceComposable != null && deviceComposable.Composable is IDevice)
            {
                UpdateIsDeviceEnabled();
                return true;
            }
            var args = (PropertyChangedEventArgs)e;
            if (args.PropertyName == "Name")
            {
                Name = Composable.Name;
            }
            else if (args.PropertyName == "LastData" || args.PropertyName == "Length")
            {
                // Takes the same lock as Update and Write, so a data-driven refresh cannot run in
                // the middle of a read or write.
                lock (this)
                {
                    UpdateBitStates();
                }
            }
            return true;
        }

        private void UpdateBitStates()
        {
            // Grows or shrinks the bits to match Length; new bits get their position as index, and
            // removed bits are unsubscribed so they no longer trigger writes.
            while (BitStates.Count < DigitalChannel.Length)
            {
                var bitState = new DigitalChannelBitStateViewModel(BitStates.Count);
                bitState.OnChanged += OnBitStateOnChanged;
                BitStates.Add(bitState);
            }
            while (BitStates.Count > DigitalChannel.Length)
            {
                BitStates.Last().OnChanged -= OnBitStateOnChanged;
                BitStates.RemoveAt(BitStates.Count - 1);
            }
            var data = DigitalChannel.LastData as DigitalChannelData;
            // Data that is null or not DigitalChannelData leaves the bit values unchanged.
            if (data == null)
            {
                return;
            }
            var bitMask = data.Data.Value;
            _ignoreBitStateOnChanged = true;
            // Copies only as many values as both sides have. Example: with Length 8 and a 4-entry
            // mask, bits 4 to 7 keep their previous values.
            for (var i = 0; i < BitStates.Count && i < bitMask.Length; ++i)
            {
                BitStates[i].On = bitMask[i];
            }
            _ignoreBitStateOnChanged = false;
        }

        public void Update()
        {
            // Rows with polling off are skipped entirely, even when the list is polling.
            if (!IsPollingEnabled)
            {
                return;
            }
            lock (this)
            {
                try
                {
                    // Reads only from an initialized channel; otherwise the bits are just
                    // refreshed from the existing LastData.
                    if (DigitalChannel.DigitalChannel.IsInitialized)
                    {
                        DigitalChannel.Read();
                    }
                    // When the counts differ, resizing is left to the Length listener.
                    if (BitStates.Count == DigitalChannel.Length)
                    {
                        UpdateBitStates();
                    }
                }
                catch (Exception ex)
                {
                    // A failed read turns polling off for this row only, so it is not retried on
                    // every tick; the user must re-enable it.
                    IsPollingEnabled = false;
                    ErrorLogViewModel.Instance.AddError(null, ex);
                }
            }
        }

        private void OnBitStateOnChanged(object sender, EventArgs e)
        {
            if (_ignoreBitStateOnChanged)
            {
                return;
            }
            Write();
        }

        private void Write()
        {
            lock (this)
            {
                try
                {
                    // Parameters are applied before every write.
                    DigitalChannel.ApplyParameters();
                    // Sends the whole word built from every bit's current On value, not just the
                    // bit that changed.
                    DigitalChannel.Write(new DigitalArgument(BitStates.Select(s => s.On).ToArray()));
                }
                catch (Exception ex)
                {
                    ErrorLogViewModel.Instance.AddError(null, ex);
                }
            }
        }

        internal void UpdateUsages(List<DigitalChannelBitSateUsageViewModel> usages)
        {
            for (var i = 0; i < BitStates.Count; ++i)
            {
                // Bit i is used by every usage whose Values contain flag 1 << i. Example: bit 3
                // matches mask 8. Null usages clear every bit's usages.
                var bitStateUsages = usages?.Where(y => y.Model.Values.HasFlag((WordBitMask)(1 << i))).ToList();
                // An empty match is stored as null rather than as an empty list.
                BitStates[i].Usages = bitStateUsages != null && bitStateUsages.Any() ? bitStateUsages : null;
            }
        }

        #endregion
    }
}
