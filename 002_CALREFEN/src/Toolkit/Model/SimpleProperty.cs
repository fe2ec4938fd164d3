/*
 * Holds one editable, described property value for an IProperty consumer, and raises
 * PropertyChanged only when Value, IsReadOnly or IsVisible is set to something different from what
 * it holds. It can be built from a name with an optional value, from a PropertyAttribute that
 * supplies the metadata, or by copying every member of another IProperty. All other members are
 * plain settable properties that raise no notification.
 */
using System;
using System.Diagnostics;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;

namespace CALREFEN.Toolkit.Model
{
    /// <summary>
    /// Default <see cref="IProperty "/> interface implementations.
    /// </summary>
    [DebuggerDisplay("Name = {Name}, Category = {Category}, Value = {Value}")]
    public class SimpleProperty : NotifyPropertyChangedImpl, IProperty
    {
        /// <summary>
        /// Backing field for Value; constructors that chain to the (name, type, value) overload
        /// write it directly, so creating the object raises no Value notification.
        /// </summary>
        private object _value;
        private bool _isReadOnly;
        private bool _isVisible;

        /// <see cref="IProperty.Name"/>
        public string Name { get; set; }

        /// <see cref="IProperty.Type"/>
        public Type Type { get; set; }

        /// <see cref="IProperty.Value"/>
        public object Value
        {
            get { return _value; }
            set
            {
                // Reference comparison on object: for the same reference, or both null, the setter
                // returns early without notifying.
                if (value == _value) return;
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <see cref="IProperty.IsOptional"/>
        public bool IsOptional { get; set; }

        /// <see cref="IProperty.DefaultValue"/>
        public object DefaultValue { get; set; }

        /// <see cref="IProperty.Category"/>
        public string Category { get; set; }

        /// <see cref="IProperty.Description"/>
        public string Description { get; set; }

        /// <see cref="IProperty.DisplayName"/>
        public string DisplayName { get; set; }

        /// <see cref="IProperty.IsLocalized"/>
        public bool IsLocalized { get; set; }

        /// <see cref="IProperty.IsReadOnly"/>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (value == _isReadOnly) return;
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        /// <see cref="IProperty.IsVisible"/>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <see cref="IProperty.MinValue"/>
        public double? MinValue { get; set; }

        /// <see cref="IProperty.MaxValue"/>
        public double? MaxValue { get; set; }

        /// <see cref="IProperty.SortOrder"/>
        public uint SortOrder { get; set; }

        /// <see cref="IProperty.EditorType"/>
        public EditorType EditorType { get; set; }

        /// <see cref="IProperty.AvailableValues"/>
        public object[] AvailableValues { get; set; }

        /// <see cref="IProperty.FileExtensions"/>
        public string[] FileExtensions { get; set; }

        /// <summary>
        /// Constructs a simple property.
        /// </summary>
        public SimpleProperty(string name, object value = null) : this(name, value != null ? value.GetType() : null, value)
        {
        }

        /// <summary>
        /// Constructs a simple property.
        /// </summary>
        public SimpleProperty(string name, Type type, object value = null)
        {
            // When called from the (name, value) overload, type is value.GetType(), or null when
            // value is null.
            Name = name;
            Type = type;
            _value = value;
            // Visible by default; IsReadOnly keeps its field default of false.
            IsVisible = true;
        }

        /// <summary>
        /// Constructs a simple property.
        /// </summary>
        public SimpleProperty(PropertyAttribute attr, object value = null) : this(attr.Name, attr.PropertyType, value)
        {
            DisplayName = attr.DisplayName;
            Category = attr.Category;
            // An empty array is stored as null, so "no choices" has one form: for example, a
            // zero-length AvailableValues becomes null.
            AvailableValues = (attr.AvailableValues != null && attr.AvailableValues.Length > 0)
                ? attr.AvailableValues
                : null;
            Description = attr.Description;
            FileExtensions = attr.FileExtensions;
            // Any IConvertible bound is converted to double, for example an int 5 becomes 5.0; any
            // other value, including null, leaves the bound null.
            MinValue = attr.MinValue is IConvertible
                ? (double?)Convert.ToDouble(attr.MinValue)
                : null;
            MaxValue = attr.MaxValue is IConvertible
                ? (double?)Convert.ToDouble(attr.MaxValue)
                : null;
            SortOrder = attr.SortOrder;
            IsReadOnly = attr.IsReadonly;
            IsVisible = attr.IsVisible;
            DefaultValue = attr.DefaultValue;
            EditorType = attr.EditorType;
        }

        /// <summary>
        /// Constructs a simple property from an existing <see cref="IProperty"/>.
        /// </summary>
        public SimpleProperty(IProperty property)
        {
            Name = property.Name;
            Type = property.Type;
            // Assigns through the setters, so a copy raises PropertyChanged for Value, IsReadOnly
            // or IsVisible whenever the copied value differs from the field default.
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
            AvailableValues = property.AvailableValues;
            FileExtensions = property.FileExtensions;
        }
    }
}
