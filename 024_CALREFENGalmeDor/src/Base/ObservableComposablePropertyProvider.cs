/*
 * Presents one ObservableComposable's properties to the grid as
 * ObservableComposablePropertyDescriptor rows. The rows come either from PropertyAttribute items,
 * refreshed through Update, or from an entity PropertyCollection, whose collection changes rebuild
 * every row. Each rebuild replaces Properties and raises PropertyChanged for it. The descriptors
 * call back in to push notifications to the wrapper.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Composables;

namespace CALREFEN.GalmeDor.Base
{
    /// <summary>
    /// Custom type descriptor exposing composable or entity properties as grid rows; GetProperties
    /// returns the synced set, with or without attributes.
    /// </summary>
    public class ObservableComposablePropertyProvider: NotifyPropertyChangedImpl,
        ICustomTypeDescriptor, System.Windows.IWeakEventListener
    {
        /// <summary>
        /// Set only in entity mode; null when built from PropertyAttribute items.
        /// </summary>
        readonly PropertyCollection _properties;
        #region Construction

        public ObservableComposablePropertyProvider(ObservableComposable composable, IEnumerable<PropertyAttribute> properties)
        {
            Composable = composable;
            Update(properties);
        }
        public ObservableComposablePropertyProvider(ObservableComposable composable, PropertyCollection properties)
        {
            Composable = composable;
            _properties = properties;
            CreatePropertiesFromEntityProperties();
            // A weak listener, so the collection does not keep this provider alive.
            CollectionChangedEventManager.AddListener(properties, this);
        }

        public ObservableComposable Composable { get; private set; }

        #endregion Construction

        public PropertyDescriptorCollection Properties { get; private set; }

        /// <summary>
        /// Metadata other than properties comes from TypeDescriptor with noCustomTypeDesc true,
        /// which avoids calling back into this ICustomTypeDescriptor.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        /// <summary>
        /// No default property, so the grid preselects none.
        /// </summary>
        public PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return Properties;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The filtered overload returns the same synced set as the parameterless one.
            return Properties;
        }

        /// <summary>
        /// No owner object; descriptors read their own sources and ignore the component argument.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return null;
        }

        /// <summary>
        /// Case-sensitive lookup that does nothing when no matching descriptor exists.
        /// </summary>
        internal void NotifyValueChangedOnPropertyDescriptor(string propertyName)
        {
            if (Properties.Find(propertyName, false) is ObservableComposablePropertyDescriptor propertyDescriptor)
                propertyDescriptor.NotifyValueChanged();
        }

        /// <summary>
        /// Maps grid property names to the wrapper state that mirrors them; other names are
        /// ignored.
        /// </summary>
        internal void NotifyPropertyChangedOnComposable(string propertyName)
        {
            if (propertyName == "Name")
                Composable.SyncName();
            else if (propertyName == "IsEnabled" || propertyName == "IsEnabledMultiple")
                Composable.SyncIsEnabled();
            else if (propertyName == "bitarraylength" && Composable.AsDigitalChannel != null)
                Composable.AsDigitalChannel.NotifyPropertyChanged("Length");
        }

        /// <summary>
        /// Any change to the entity collection rebuilds all rows from scratch instead of updating
        /// them.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType != typeof (CollectionChangedEventManager) || sender != _properties)
                return true;
            CreatePropertiesFromEntityProperties();
            return true;
        }

        /// <summary>
        /// One row per entity Property in collection order. Category, description and display name
        /// are added only when set; read-only and sort order are always added.
        /// </summary>
        private void CreatePropertiesFromEntityProperties()
        {
            var propertyDescriptors = new List<PropertyDescriptor>();
            foreach (Property entityProperty in _properties)
            {
                var attrs = new List<Attribute>();
                if (entityProperty.Category != null)
                    attrs.Add(new Common.CategoryAttribute(entityProperty.Category));
                if (entityProperty.Description != null)
                    attrs.Add(new DescriptionAttribute(entityProperty.Description));
                if (entityProperty.DisplayName != null)
                    attrs.Add(new DisplayNameAttribute(entityProperty.DisplayName));
                attrs.Add(new ReadOnlyAttribute(entityProperty.IsReadOnly));
                attrs.Add(new System.ComponentModel.DataAnnotations.DisplayAttribute{Order = System.Convert.ToInt32(entityProperty.SortOrder)});
                var pd = new ObservableComposablePropertyDescriptor(this, entityProperty, entityProperty.Name, attrs.ToArray());
                propertyDescriptors.Add(pd);
            }
            Properties = new PropertyDescriptorCollection(propertyDescriptors.ToArray());
            NotifyPropertyChanged("Properties");
        }

        /// <summary>
        /// Reuses any existing descriptor whose name matches, updated in place, so bindings and
        /// handlers on that instance survive. Names no longer listed drop out. Example: old [A,B],
        /// new [B,C] gives [existing B, fresh C].
        /// </summary>
        public void Update(IEnumerable<PropertyAttribute> properties)
        {
            var propertyDescriptors = new List<PropertyDescriptor>();
            foreach (var property in properties)
            {
                var attrs = new List<Attribute>();
                if (property.Category != null)
                    attrs.Add(new Common.CategoryAttribute(property.Category));
                if (property.Description != null)
                    attrs.Add(new DescriptionAttribute(property.Description));
                var displayAttribute = new System.ComponentModel.DataAnnotations.DisplayAttribute{ Name = property.Name };
                displayAttribute.Order = (int)property.SortOrder;
                attrs.Add(displayAttribute);
                if (property.DisplayName != null)
                    attrs.Add(new DisplayNameAttribute(property.DisplayName));
                attrs.Add(new ReadOnlyAttribute(property.IsReadonly));
                var pd = new ObservableComposablePropertyDescriptor(this, property, property.Name, attrs.ToArray());
                propertyDescriptors.Add(pd);
            }
            // Null only on the constructor's first call, when every row is new.
            if (Properties != null)
            {
                for (var i = 0; i < propertyDescriptors.Count; i++)
                {
                    var newDescriptor = (ObservableComposablePropertyDescriptor)propertyDescriptors[i];
                    var existing = Properties.OfType<ObservableComposablePropertyDescriptor>()
                                             .FirstOrDefault(x => x.Name == newDescriptor.Name);
                    if (existing != null)
                    {
                        existing.Update(newDescriptor.ComposableProperty, newDescriptor.Attributes.OfType<Attribute>().ToArray());
                        propertyDescriptors[i] = existing;
                    }
                }
            }
            Properties = new PropertyDescriptorCollection(propertyDescriptors.ToArray());
            NotifyPropertyChanged("Properties");
        }
    }
}
