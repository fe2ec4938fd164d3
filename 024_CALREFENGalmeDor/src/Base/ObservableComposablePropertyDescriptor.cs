/*
 * Represents one property-grid row, backed by a composable's PropertyAttribute or an entity
 * Property depending on the constructor used. Reads and writes pass through Value. A change is
 * reported three ways: the PropertyDescriptor ValueChanged event, the row's own PropertyChanged,
 * and PropertyChanged on the owning provider under the row's name.
 */
using System;
using System.ComponentModel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver;

namespace CALREFEN.GalmeDor.Base
{
    public class ObservableComposablePropertyDescriptor : PropertyDescriptor, INotifyPropertyChanged, System.Windows.IWeakEventListener
    {
        object[] _availableValues;

        /// <summary>
        /// Set only in entity mode, just as ComposableProperty is set only in composable mode;
        /// Value and PropertyType choose their source by testing ComposableProperty for null.
        /// </summary>
        readonly Property _entityProperty;
        bool _isVisible = true;

        #region Construction

        /// <summary>
        /// Composable mode: visibility, choices and attributes come through Update, which the
        /// provider calls again on later syncs to refresh this same instance.
        /// </summary>
        public ObservableComposablePropertyDescriptor(ObservableComposablePropertyProvider provider, PropertyAttribute property, string name, Attribute[] attrs) : base(name, attrs)
        {
            Provider = provider;
            ComposableProperty = property;
            EditorType = ComposableProperty.EditorType;
            AvailableValues = ComposableProperty.AvailableValues;
            Update(property, attrs);
        }
        /// <summary>
        /// Entity mode: weak listeners let the Property notify this row without keeping it alive.
        /// </summary>
        public ObservableComposablePropertyDescriptor(ObservableComposablePropertyProvider provider, Property property, string name, Attribute[] attrs = null) : base(name, attrs)
        {
            Provider = provider;
            _entityProperty = property;
            _isVisible = property.IsVisible;
            EditorType = property.EditorType;
            AvailableValues = property.AvailableValues;
            PropertyChangedEventManager.AddListener(_entityProperty, this, "Value");
            PropertyChangedEventManager.AddListener(_entityProperty, this, "IsVisible");
            PropertyChangedEventManager.AddListener(_entityProperty, this, "AvailableValues");
        }

        public ObservableComposablePropertyProvider Provider { get; private set; }
        public EditorType EditorType { get; private set; }

        /// <summary>
        /// Swapping AttributeArray also changes IsReadOnly and the display metadata.
        /// PropertyChanged is raised only for visibility or choices that actually changed.
        /// </summary>
        public void Update(PropertyAttribute property, Attribute[] attrs)
        {
            AttributeArray = attrs;
            IsVisible = property.IsVisible;
            AvailableValues = property.AvailableValues;
        }

        #endregion Construction

        // Methods - Configuration
        public override bool CanResetValue(object component)
        {
            return false;
        }

        #region Public Properties

        // Properties - Configuration
        public object Value
        {
            get
            {
                // Any exception while reading yields null, so the grid shows an empty value
                // instead of failing.
                try
                {
                    return ComposableProperty != null 
                        ? ComposableProperty.GetValue() : 
                        _entityProperty.Value;
                }
                catch
                {
                }
                return null;
            }
            set
            {
                // Equal writes, by reference or by Equals, return without side effects or events.
                if (value == Value ||
                    (value != null && value.Equals(Value)))
                    return;
                if (ComposableProperty != null)
                {
                    // Renaming a spectrometer device goes through RenameComposite so the whole
                    // subtree's names are resynced.
                    if (ComposableProperty.Name == "Name" &&
                        ComposableProperty.Target is ISpectrometerDevice)
                    {
                        Provider.Composable.RenameComposite(value.ToString());
                    }
                    else
                    {
                        ComposableProperty.SetValue(value);
                        NotifyValueChanged();
                    }
                    // Lets the wrapper re-read its name or enabled state, or refresh a digital
                    // channel's Length.
                    Provider.NotifyPropertyChangedOnComposable(ComposableProperty.Name);
                    // A property flagged as affecting others makes the composable rebuild its
                    // property set, and then all rows are resynced.
                    if (ComposableProperty.MayAffectOtherProperties)
                    {
                        Provider.Composable.Composable.RefreshConfigurationProperties();
                        Provider.Composable.SyncConfigurationProperties();
                    }
                }
                else
                {
                    // No notification here; the Property's own Value change comes back through
                    // ReceiveWeakEvent.
                    _entityProperty.Value = value;
                }
            }
        }

        // Methods - Configuration
        public override object GetValue(object component)
        {
            return Value;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            Value = value;
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return Provider.GetType(); }
        }

        public override bool IsReadOnly
        {
            // Read-only exactly when the attributes contain ReadOnlyAttribute(true), which both
            // provider paths always add with the property's flag.
            get { return Attributes.Matches(ReadOnlyAttribute.Yes); }
        }

        public override Type PropertyType
        {
            get
            {
                if (ComposableProperty == null)
                    return _entityProperty.Type;
                return ComposableProperty.PropertyType;
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        public object[] AvailableValues
        {
            get { return _availableValues; }
            set
            {
                // Compared by reference, so a new array with equal contents still notifies.
                if (value == _availableValues) return;
                _availableValues = value;
                NotifyPropertyChanged("AvailableValues");
            }
        }

        #endregion Public Properties

        public override void AddValueChanged(object component, EventHandler handler)
        {
            ValueChanged += handler;
        }

        public event EventHandler ValueChanged;

        public override void RemoveValueChanged(object component, EventHandler handler)
        {
            ValueChanged -= handler;
        }

        protected override void OnValueChanged(object component, EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(component, e);
        }

        // Methods
        internal void NotifyValueChanged()
        {
            OnValueChanged(Provider, null);
            NotifyPropertyChanged("Value");
            if (Provider != null)
                Provider.NotifyPropertyChanged(Name);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public int AdjustedNumberOffset
        {
            get { return ComposableProperty.AdjustedNumberOffset; }
        }

        public string[] FileExtensions => ComposableProperty.FileExtensions;

        internal PropertyAttribute ComposableProperty { get; private set; }

        /// <summary>
        /// Ignores every event except PropertyChanged from this row's own Property, and maps each
        /// of the three watched names to its update. Returns true in every case, telling the weak
        /// event manager the event was handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if ((managerType != typeof(PropertyChangedEventManager)) || (sender != _entityProperty))
                return true;
            var args = (PropertyChangedEventArgs) e;
            if (args.PropertyName == "Value")
                NotifyValueChanged();
            if (args.PropertyName == "IsVisible")
                IsVisible = _entityProperty.IsVisible;
            if (args.PropertyName == "AvailableValues")
                AvailableValues = _entityProperty.AvailableValues;
            return true;
        }

        public override string ToString()
        {
            return $"{GetType().Name} {Name} = {Value}";
        }
    }
}
