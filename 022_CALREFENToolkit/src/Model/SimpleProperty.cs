/*
 * Holds one named, typed value with editor metadata such as category, bounds, sort order and
 * allowed values. Only Value, IsReadOnly and IsVisible raise change notifications, and only when
 * they actually change. Instances come from a name and type, from a PropertyAttribute, or as a
 * copy of another IProperty. Every Value assignment passes through the shared min/max constraint
 * check before it is stored.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Common;
using CALREFEN.Common.Constants;

namespace CALREFEN.Toolkit.Model
{
    [System.Diagnostics.DebuggerDisplay("Name = {Name}, Category = {Category}, Value = {Value}")]
    public class SimpleProperty : NotifyPropertyChangedImpl, IProperty
    {
        private object _value;
        private bool _isReadOnly;
        private bool _isVisible;

        /// <summary>
        /// The type is inferred from the value, so a null value leaves Type null.
        /// </summary>
        public SimpleProperty(string name, object value = null) : this(name, value?.GetType(), value)
        {
        }

        /// <summary>
        /// The initial value goes straight into the field, bypassing the bounds check and
        /// notification.
        /// </summary>
        public SimpleProperty(string name, Type type, object value = null)
        {
            Name = name;
            Type = type;
            _value = value;
            IsVisible = true;
        }

        public SimpleProperty(PropertyAttribute attr, object value = null): this(attr.Name, attr.PropertyType, value)
        {
            DisplayName = attr.DisplayName;
            Category = attr.Category;
            // An empty array of available values is normalized to null so consumers see a single
            // "no choices" state.
            AvailableValues = (object[])attr.AvailableValues is {Length: > 0} values ? values : null;
            Description = attr.Description;
            FileExtensions = attr.FileExtensions;
            // Bounds that do not implement IConvertible become null, which leaves that side
            // unconstrained.
            MinValue = (attr.MinValue as IConvertible)?.ToDouble(null);
            MaxValue = (attr.MaxValue as IConvertible)?.ToDouble(null);
            SortOrder = attr.SortOrder;
            IsReadOnly = attr.IsReadonly;
            IsVisible = attr.IsVisible;
            DefaultValue = attr.DefaultValue;
            EditorType = attr.EditorType;
        }

        public SimpleProperty(IProperty property)
        {
            Name = property.Name;
            Type = property.Type;
            // Value is copied while MinValue and MaxValue are still unset, so the source's bounds
            // are not applied to it here.
            Value = property.Value;
            IsOptional = property.IsOptional;
            DefaultValue = property.DefaultValue;
            Category = property.Category;
            Description = property.Description;
            DisplayName = property.DisplayName;
            IsLocalized = property.IsLocalized;
            IsReadOnly = property.IsReadOnly;
            IsVisible = property.IsVisible;
            MinValue = property.MinValue;
            MaxValue = property.MaxValue;
            SortOrder = property.SortOrder;
            EditorType = property.EditorType;
            EditorHint = property.EditorHint;
            AvailableValues = property.AvailableValues;
            FileExtensions = property.FileExtensions;
        }

        public string Name { get; set; }
        public Type Type { get; set; }
        public object Value
        {
            get => _value;
            set
            {
                // This is reference comparison on object, so a newly boxed number equal to the old
                // one still goes on to the check below.
                if (value == _value)
                    return;

                var newValue = CALREFEN.Common.Data.Property.CheckMinMaxConstraints(value, MinValue, MaxValue);
                // A second comparison skips the notification when the constraint check hands back
                // the stored reference.
                if (newValue == _value)
                    return;

                _value = newValue;
                OnPropertyChanged();
            }
        }

        public bool IsOptional { get; set; }
        public object DefaultValue { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public bool IsLocalized { get; set; }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                // Notifications fire only on a real change, for IsReadOnly here and IsVisible
                // below.
                if (value == _isReadOnly) 
                    return;
                
                _isReadOnly = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible) 
                    return;

                _isVisible = value;
                OnPropertyChanged();
            }
        }

        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public uint SortOrder { get; set; }
        public EditorType EditorType { get; set; }
        public object EditorHint { get; set; }
        public object[] AvailableValues { get; set; }
        public string[] FileExtensions { get; set; }
    }
}
