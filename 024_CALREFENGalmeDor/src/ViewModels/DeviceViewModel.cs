/*
 * Wraps one observable composable as a device entry in the editable device list. It exposes the
 * device's name, enabled state, availability and info text for binding. It uses WPF weak event
 * listeners on the composable and on its current configuration property provider, so it can follow
 * changes without keeping either alive. Changes coming from the provider update the name or
 * refresh the device info, and most of them mark the entry as modified. Marking an entry modified
 * also marks the owning list's parent.
 */
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.GalmeDor.Validation;
using CALREFEN.UI.Base;
using System;
using System.ComponentModel;
using System.Windows;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class DeviceViewModel : ListItemViewModelBase<DeviceListViewModel, DeviceViewModel>, IWeakEventListener
    {
        private ObservableComposable _observableComposable;
        private StringValidator _nameValidation;
        private EditModeState _editMode;
        private bool _isModified;
        private ObservableComposablePropertyProvider _propertyProvider;

        public DeviceViewModel(ObservableComposable observableComposable)
        {
            // This must be set first, because the listeners and the Name getter used below read
            // it.
            ObservableComposable = observableComposable;

            PropertyChangedEventManager.AddListener(ObservableComposable, this, "ConfigurationPropertiesProvider");
            _propertyProvider = ObservableComposable.ConfigurationPropertiesProvider;
            if (_propertyProvider != null)
            {
                // An empty property name subscribes to changes of every property on the provider.
                PropertyChangedEventManager.AddListener(_propertyProvider, this, string.Empty);
            }

            NameValidation = new StringValidator(true);
            NameValidation.Value = Name;
        }

        /// <summary>
        /// A Name change reads the new value from the provider's Properties entry and pushes it
        /// through the Name setter, which renames the composite. Any other property only raises a
        /// DeviceInfo change.
        /// </summary>
        private void OnPropertyProviderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                Name = (string) ((ObservableComposablePropertyProvider) sender).Properties["Name"].GetValue(sender);
            }
            else
            {
                OnPropertyChanged("DeviceInfo");
            }
            // IsAvailable and Properties changes do not mark the device as modified. Every other
            // change, Name included, does.
            if (e.PropertyName != "IsAvailable" && e.PropertyName != "Properties")
            {
                IsModified = true;
            }
        }

        public DeviceAvailableState IsAvailable
        {
            // Devices that are not IDevice, or a null Composable, report Inaccessible.
            get { return (ObservableComposable.Composable as IDevice)?.IsAvailable ?? DeviceAvailableState.Inaccessible; }
            // The value is ignored; setting this only raises notifications. The provider's
            // notification comes back through ReceiveWeakEvent as an IsAvailable change, which
            // refreshes DeviceInfo without marking the device modified.
            set
            {
                OnPropertyChanged("IsAvailable");
                ObservableComposable.ConfigurationPropertiesProvider.NotifyPropertyChanged("IsAvailable");
            }
        }

        public bool IsEnabled
        {
            get
            {
                // Composable must be a DeviceBase, otherwise the cast throws InvalidCastException,
                // for reading as well as writing.
                return ((DeviceBase) ObservableComposable.Composable).IsEnabled;
            }
            set
            {
                if (value == IsEnabled)
                    return;
                ((DeviceBase) ObservableComposable.Composable).IsEnabled = value;
                OnPropertyChanged("IsEnabled");
                IsModified = true;
            }
        }

        public string Name
        {
            get { return ObservableComposable.Name; }
            set
            {
                ObservableComposable.RenameComposite(value);
                OnPropertyChanged("Name");
            }
        }

        public string DeviceInfo
        {
            get { return ((DeviceBase) ObservableComposable.Composable).DeviceInfo; }
            // The value is ignored; assigning only tells bindings to read DeviceInfo again.
            set { OnPropertyChanged("DeviceInfo"); }
        }

        public ObservableComposable ObservableComposable
        {
            get { return _observableComposable; }
            set
            {
                _observableComposable = value;
                OnPropertyChanged("ObservableComposable");
            }
        }

        public StringValidator NameValidation
        {
            get { return _nameValidation; }
            set
            {
                _nameValidation = value;
                OnPropertyChanged("NameValidation");
            }
        }

        public EditModeState EditMode
        {
            get { return _editMode; }
            set
            {
                _editMode = value;

                // Cancel and Commit act once and then fall back to None before the change is
                // raised, so bindings see None after either one. Other states are stored as they
                // are.
                switch (_editMode)
                {
                    case EditModeState.Cancel:
                        ResetName();
                        _editMode = EditModeState.None;
                        break;
                    case EditModeState.Commit:
                        UpdateName(false);
                        _editMode = EditModeState.None;
                        break;
                }

                OnPropertyChanged("EditMode");
            }
        }

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                _isModified = value;
                OnPropertyChanged("IsModified");

                // Only true is passed on to the parent. Setting false never clears the parent's
                // flag.
                if (IsModified && List.Parent != null)
                    List.Parent.IsModified = true;
            }
        }

        public void ResetName()
        {
            NameValidation.Value = Name;
        }

        public void UpdateName(bool externallyTriggered)
        {
            // Marks the device modified when the edited text differs from the current name, or
            // whenever the call is external. The rename always runs, even with unchanged text.
            if (NameValidation.Value != Name || externallyTriggered)
                IsModified = true;
            ObservableComposable.RenameComposite(NameValidation.Value);
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only PropertyChanged events are registered, so the cast holds. Any other event type
            // would throw InvalidCastException.
            var propertyChangedArgs = (PropertyChangedEventArgs) e;
            // When the composable swaps its provider, the listener moves from the old provider to
            // the new one, so events from a replaced provider no longer reach this entry.
            if (sender == ObservableComposable && propertyChangedArgs.PropertyName == "ConfigurationPropertiesProvider")
            {
                if (_propertyProvider != null)
                {
                    PropertyChangedEventManager.RemoveListener(_propertyProvider, this, string.Empty);
                }

                _propertyProvider = ObservableComposable.ConfigurationPropertiesProvider;
                if (_propertyProvider != null)
                {
                    PropertyChangedEventManager.AddListener(_propertyProvider, this, string.Empty);
                }
            }
            else if (sender != null && sender == _propertyProvider)
            {
                OnPropertyProviderPropertyChanged(sender, propertyChangedArgs);
            }
            return true;
        }
    }
}
