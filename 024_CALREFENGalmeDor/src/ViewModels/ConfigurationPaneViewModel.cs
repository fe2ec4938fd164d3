/*
 * Configuration pane that pairs the composable tree with a property grid and the file menus.
 * Property bindings send the selected composable's configuration properties provider to the grid
 * and turn the selected node into a type description. They also make the pane, tree and grid
 * editable only while the equipment is not initialized. Modified flags of the tree and grid are
 * folded into the pane's own flag, and clearing the pane's flag clears both. Between OnLoaded and
 * OnCleanup a one-shot timer polls device availability every five seconds and writes it onto the
 * tree's device nodes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Data;
using CALREFEN.Babel;
using CALREFEN.Driver;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.Converters;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class ConfigurationPaneViewModel : MainPaneViewModel
    {
        private ComposableUtilities _utilities;
        private bool _isEditable = true;

        private string _selectedTreeItemTypeInfo;
        private readonly Timer _availabilityTimer;
        private bool _isInCleanup;

        private readonly PropertyBinding[] _bindings;
        private readonly PropertyChangedReactor<bool> _treeIsModifiedChangedReactor;
        private readonly PropertyChangedReactor<bool> _propertyGridIsModifiedChangedReactor;

        public ComposableUtilities Utilities
        {
            get => _utilities;
            set
            {
                if (value == _utilities) return;
                _utilities = value;
                OnPropertyChanged();
                // The tree passes the value on to its context menu, so one assignment here reaches
                // all three.
                ComposableTree.Utilities = _utilities;
            }
        }

        public ComposableTreeViewModel ComposableTree { get; private set; }

        public PropertyGridViewModel PropertyGrid { get; private set; }

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (value == _isEditable) return;
                _isEditable = value;
                OnPropertyChanged();
            }
        }

        public string SelectedTreeItemTypeInfo
        {
            get => _selectedTreeItemTypeInfo;
            set
            {
                if (value == _selectedTreeItemTypeInfo) return;
                _selectedTreeItemTypeInfo = value;
                OnPropertyChanged();
            }
        }

        public NewMenuViewModel NewMenu { get; private set; }
        public OpenMenuViewModel OpenMenu { get; private set; }
        public OpenRecentMenuViewModel OpenRecentMenu { get; private set; }
        public OpenBackupMenuViewModel OpenBackupMenu { get; private set; }
        public SaveMenuViewModel SaveMenu { get; private set; }

        [ValueConversion(typeof(ComposableTreeItemViewModel), typeof(string))]
        private class SelectedTreeItemTypeInfoConverter : IValueConverter
        {
            public ConfigurationPaneViewModel ConfigurationPane { get; set; }

            /// <summary>
            /// Devices read as "category - name" from a DeviceInfo built with the pane's
            /// Utilities.Builder, so Utilities must be set before a device is selected. Other kinds
            /// read as "kind - display name", or as the kind name alone, not localized, when the
            /// display name is empty.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null) return null;
                var composable = ((ComposableTreeItemViewModel) value).Composable.Composable;
                if (composable.ComposableKind == Composables.ComposableKind.Device)
                {
                    var deviceInfo = new DeviceInfo(composable.ComposableType, ConfigurationPane.Utilities.Builder);
                    return $"{deviceInfo.DisplayCategory.Localize()} - {deviceInfo.DisplayName.Localize()}";
                }
                else
                {
                    if (String.IsNullOrEmpty(composable.ComposableDisplayName)) return composable.ComposableKind.ToString();
                    return $"{composable.ComposableKind.ToString().Localize()} - {composable.ComposableDisplayName.Localize()}";
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        public ConfigurationPaneViewModel(MainViewModel mainViewModel)
            : base(mainViewModel)
        {
            // The nested initializer assigns DialogHost on the context menu that the tree created
            // itself.
            ComposableTree = new ComposableTreeViewModel {ContextMenu = {DialogHost = Main.MessageDialogHost}};
            PropertyGrid = new PropertyGridViewModel();
            NewMenu = new NewMenuViewModel(Main);
            OpenMenu = new OpenMenuViewModel(Main);
            OpenRecentMenu = new OpenRecentMenuViewModel(Main);
            OpenBackupMenu = new OpenBackupMenuViewModel(Main);
            SaveMenu = new SaveMenuViewModel(Main);

            // The array keeps the bindings referenced for the pane's lifetime, and Localize relies
            // on the type-info binding staying at index 1.
            _bindings = new[]
            {
                new PropertyBinding(ComposableTree, $"{nameof(ComposableTreeViewModel.SelectedComposable)}.{nameof(Base.ObservableComposable.ConfigurationPropertiesProvider)}", PropertyGrid, nameof(PropertyGridViewModel.Provider), BindingMode.OneWay),
                new PropertyBinding(ComposableTree, nameof(ComposableTreeViewModel.SelectedItem), this, nameof(SelectedTreeItemTypeInfo), BindingMode.OneWay, new SelectedTreeItemTypeInfoConverter {ConfigurationPane = this}),
                new PropertyBinding(Main, $"{nameof(MainViewModel.Equipment)}.{nameof(Composables.IInitializableComposable.IsInitialized)}", this, nameof(IsEditable), BindingMode.OneWay, InvertBooleanConverter.Instance),
                new PropertyBinding(this, nameof(IsEditable), ComposableTree, nameof(ComposableTreeViewModel.IsEditable), BindingMode.OneWay),
                new PropertyBinding(this, nameof(IsEditable), PropertyGrid, nameof(PropertyGridViewModel.IsEditable), BindingMode.OneWay),
            };

            // Because of the OR, a change in the tree or grid can only set the pane's flag;
            // clearing it happens through OnIsModifiedChanged instead.
            _treeIsModifiedChangedReactor =
                new PropertyChangedReactor<bool>(ComposableTree, nameof(ComposableTreeViewModel.IsModified),
                    (r, ov, nv) => IsModified |= ComposableTree.IsModified);

            _propertyGridIsModifiedChangedReactor =
                new PropertyChangedReactor<bool>(PropertyGrid, nameof(PropertyGridViewModel.IsModified),
                    (r, ov, nv) => IsModified |= PropertyGrid.IsModified);

            // The timer is created with no due time, so it stays idle until OnLoaded arms it.
            _availabilityTimer = new Timer(OnAvailabilityTimerElapsed);
        }

        private void OnAvailabilityTimerElapsed(object state)
        {
            // Locking the timer object keeps a pass from overlapping with OnLoaded or OnCleanup.
            lock (_availabilityTimer)
            {
                try
                {
                    var deviceItems = ComposableTree.GetDevicesAsArray();
                    // Per-pass cache, so a device reached through several nodes calls
                    // UpdateAvailability once and later nodes reuse the first state.
                    var availabilityDictionary = new Dictionary<IDevice, Driver.Constants.DeviceAvailableState>();

                    foreach (var deviceItem in deviceItems)
                    {
                        // Failures are caught per node, so one device that throws does not stop
                        // the remaining nodes from being updated.
                        try
                        {
                            // Stops the pass promptly once cleanup has begun; finally then
                            // leaves the timer stopped.
                            if (_isInCleanup) return;
                            var device = (IDevice)deviceItem.Composable.Composable;
                            if (availabilityDictionary.TryGetValue(device, out var availableState))
                            {
                                deviceItem.IsAvailable = availableState;
                            }
                            else
                            {
                                device.UpdateAvailability();
                                deviceItem.IsAvailable = device.IsAvailable;
                                availabilityDictionary.Add(device, deviceItem.IsAvailable);
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
                catch (NullReferenceException)
                {
                }
                finally
                {
                    // The timer is re-armed as a one-shot here rather than given a period. The
                    // next pass therefore starts five seconds after this one ends, including after
                    // an early return or an exception.
                    if (!_isInCleanup)
                        _availabilityTimer.Change(5 * 1000, Timeout.Infinite);
                }
            }
        }

        internal override void OnLoaded()
        {
            lock (_availabilityTimer)
            {
                // The flag is cleared first so that the pass which fires can keep re-arming
                // itself.
                _isInCleanup = false;
                _availabilityTimer.Change(5 * 1000, Timeout.Infinite);
            }
        }

        internal override void OnCleanup()
        {
            // The flag is set before taking the lock so a running pass sees it at its next node
            // and returns early. The lock then waits for that pass to finish before the timer is
            // stopped.
            _isInCleanup = true;
            lock (_availabilityTimer)
            {
                _availabilityTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        internal override void OnRootChanged(
            Base.ObservableComposable oldRoot,
            Base.ObservableComposable newRoot)
        {
            ComposableTree.RootComposable = newRoot;
        }

        protected override void OnIsModifiedChanged()
        {
            // Only clearing is pushed down; setting the pane modified leaves the tree and grid
            // flags alone.
            if (!IsModified)
            {
                ComposableTree.IsModified = false;
                PropertyGrid.IsModified = false;
            }
        }

        internal void Localize()
        {
            // Re-runs the converter so the type text is produced in the newly selected language.
            _bindings[1].UpdateFromSource();
        }
    }
}
