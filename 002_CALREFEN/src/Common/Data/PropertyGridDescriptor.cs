/*
 * Exposes one Property to a property grid as a PropertyDescriptor, built by
 * PropertyCollection.GetProperties with the item's display name and attributes. Reads and writes
 * go straight to the item's Value, whose setter converts and clamps input, and any PropertyChanged
 * the item raises is passed on as a value change of this descriptor.
 */
using System;
using System.ComponentModel;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Property Grid Descriptor
    /// </summary>
    public class PropertyGridDescriptor : PropertyDescriptor
    {
        private readonly Property _item;

        public PropertyGridDescriptor(Property item, string name, Attribute[] attrs)
            : base(name, attrs)
        {
            _item = item;
            _item.PropertyChanged += ItemPropertyChanged;
        }

        public override bool SupportsChangeEvents => true;

        /// <summary>
        /// Handlers are kept under this descriptor, not the given component, so
        /// ItemPropertyChanged, which raises OnValueChanged with this descriptor, reaches them
        /// whatever component the grid passes.
        /// </summary>
        public override void AddValueChanged(object component, EventHandler handler)
        {
            base.AddValueChanged(this, handler);
        }

        public override void RemoveValueChanged(object component, EventHandler handler)
        {
            base.RemoveValueChanged(this, handler);
        }

        public Property TargetProperty => _item;

        public override Type ComponentType => _item.GetType();

        /// <summary>
        /// Fixed by the constructor's attributes: PropertyCollection adds ReadOnlyAttribute.Yes for
        /// items with IsReadOnly set, and later changes to the item's flag do not alter this
        /// result.
        /// </summary>
        public override bool IsReadOnly => Attributes.Matches(ReadOnlyAttribute.Yes);

        public override Type PropertyType => _item.Type;

        public override bool CanResetValue(object component)
        {
            if (_item.Value == null)
                return false;
            return (!_item.Value.Equals(GetValue(component)));
        }

        public override object GetValue(object component)
        {
            return _item.Value;
        }

        public override void ResetValue(object component)
        {
            SetValue(component, _item.Value);
        }

        public override void SetValue(object component, object value)
        {
            _item.Value = value;
        }

        public override bool ShouldSerializeValue(object component)
        {
            var val = GetValue(component);

            if (_item.Value == null && val == null)
                return false;

            if (val == null)
                return true;

            return (!val.Equals(_item.Value));
        }
        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            OnValueChanged(this, null);
        }
    }
}
