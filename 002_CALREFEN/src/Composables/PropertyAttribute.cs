using System;
using System.Reflection;
using CALREFEN.Common;
using CALREFEN.Common.Constants;

namespace CALREFEN.Composables
{
    /// <summary>
    /// UI property definition
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyAttribute : Attribute
    {
        /// <summary>
        /// Property Name (always en_US)
        /// </summary>
        public string Name { get;}

        /// <summary>
        /// Property DisplayName (depends on the current user culture)
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Property description (displayed as ToolTip)
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Property category
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// Property visibility, true to display property in UI
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Property read-only state
        /// </summary>
        public bool IsReadonly { get; set; }

        /// <summary>
        /// A flag to indicate if a property should be persisted
        /// </summary>
        public bool IsPersisted { get; set; }

        /// <summary>
        /// Gets or sets the Default Value for the associated property
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the Minimum Value allowed for the associated property
        /// </summary>
        public object MinValue { get; set; }

        /// <summary>
        /// Gets or sets the Maximum Value allowed for the associated property
        /// </summary>
        public object MaxValue { get; set; }

        // lower value will be shown on top of the property more higher numbers to the bottom
        /// <summary>
        /// Property sorting order in UI
        /// </summary>
        public uint SortOrder { get; set; }

        /// <summary>
        /// Type of editor to use for property editing
        /// </summary>
        public EditorType EditorType { get; set; }

        /// <summary>
        /// Get or sets values property can have
        /// </summary>
        public object[] AvailableValues { get; set; }

        /// <summary>
        /// Property editor file extensions
        /// </summary>
        public string[] FileExtensions { get; set; }

        /// <summary>
        /// Associated property information
        /// </summary>
        public PropertyInfo PropertyInfo { get; set; }

        /// <summary>
        /// Associated property target
        /// </summary>
        public object Target { get; set; }

        /// <summary>
        /// C# type of the property
        /// </summary>
        public Type PropertyType => PropertyInfo.PropertyType;

        /// <summary>
        /// Gets a value indicating whether the property can be read
        /// </summary>
        public bool CanRead => PropertyInfo.CanRead;

        /// <summary>
        /// Gets a value indicating whether the property can be written to
        /// </summary>
        public bool CanWrite => PropertyInfo.CanWrite;

        /// <summary>
        /// Numerical offset that gets added to the displayed number in a property editor
        /// </summary>
        public int AdjustedNumberOffset { get; set; }

        /// <summary>
        /// Flag that shows if the property could impact other properties when changed
        /// </summary>
        public bool MayAffectOtherProperties { get; set; }

        /// <summary>
        /// Gets or sets the conversion map used to convert internal enumeration names for UI representation.
        /// </summary>
        public object[] ConversionMap { get; set; }

        /// <summary>
        /// Initializes a property without a category
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="displayName">Property display name</param>
        public PropertyAttribute(string name, string displayName) : this(name, displayName, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a property
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="displayName">Property display name</param>
        /// <param name="category">Property category</param>
        public PropertyAttribute(string name, string displayName, string category) : this(name, displayName, category, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a property
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="displayName">Property display name</param>
        /// <param name="category">Property category</param>
        /// <param name="description">Property description (tooltip)</param>
        public PropertyAttribute(string name, string displayName, string category, string description) : this(name, displayName, category, description, null)
        {
        }

        /// <summary>
        /// Initializes a property
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="displayName">Property display name</param>
        /// <param name="category">Property category</param>
        /// <param name="description">Property description (tooltip)</param>
        /// <param name="defaultValue">Default value</param>
        public PropertyAttribute(string name, string displayName, string category, string description, object defaultValue) : this(name, displayName, category, description, defaultValue, null, null)
        {
        }

        /// <summary>
        /// Initializes a property; the form callers use with named arguments
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="displayName">Property display name</param>
        /// <param name="group">Property category</param>
        /// <param name="description">Property description (tooltip)</param>
        /// <param name="defaultValue">Default value</param>
        /// <param name="displayDescriptor">Property description (tooltip), where no description is given</param>
        public PropertyAttribute(string name, string displayName, string group, string description = null, object defaultValue = null, string displayDescriptor = null)
            : this(name, displayName, group, description ?? displayDescriptor, defaultValue)
        {
        }

        /// <summary>
        /// Initializes a property
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="displayName">Property display name</param>
        /// <param name="category">Property category</param>
        /// <param name="description">Property description (tooltip)</param>
        /// <param name="defaultValue">Default value</param>
        /// <param name="readOnly">True to set the property readonly, False to enable writing</param>
        public PropertyAttribute(string name, string displayName, string category, string description, object defaultValue, bool readOnly) : this(name, displayName, category, description, defaultValue, null, null)
        {
            // The chained constructor always resets IsReadonly to false, so this assignment has to
            // follow it.
            IsReadonly = readOnly;
        }

        /// <summary>
        /// Initializes a property
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="displayName">Property display name</param>
        /// <param name="category">Property category</param>
        /// <param name="description">Property description (tooltip)</param>
        /// <param name="defaultValue">Default value</param>
        /// <param name="minValue">Minimal value</param>
        /// <param name="maxValue">Maximal value</param>
        public PropertyAttribute(string name, string displayName, string category, string description, object defaultValue, object minValue, object maxValue)
        {
            // Name is the key of the property and is the only argument that is checked for null or
            // empty.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name");

            Name = name;
            DisplayName = displayName;
            Category = category;
            Description = description;
            // Default sort order of 10; lower numbers are shown higher in the editor.
            SortOrder = 10; // default value for sortorder will be 10
            AdjustedNumberOffset = 0; // no offset
            IsVisible = true; // display Property (default)
            IsReadonly = false; // Property is writeable (default)
            IsPersisted = true; // persist (default)

            DefaultValue = defaultValue;
            MinValue = minValue;
            if (MinValue != null)
            {
                // A null default is accepted only when the limit is a value type; the conversion
                // that follows then treats the null default as 0.
                if (DefaultValue == null)
                    if (!MinValue.GetType().IsValueType)
                        throw new ArgumentNullException(nameof(defaultValue));

                // These assignments change only the local parameters, not the stored properties;
                // they only make a failed conversion throw at this point.
                defaultValue = Convert.ToDouble(DefaultValue);
                minValue = Convert.ToDouble(MinValue);
            }

            MaxValue = maxValue;
            if (MaxValue != null)
            {
                if (DefaultValue == null)
                    if (!MaxValue.GetType().IsValueType)
                        throw new ArgumentNullException(nameof(defaultValue));

                defaultValue = Convert.ToDouble(DefaultValue);
                maxValue = Convert.ToDouble(MaxValue);
            }

            // Example: Min 0, Max 100, Default 150 throws here; Default 50 passes all three
            // checks.
            if (DefaultValue != null && MinValue != null && Convert.ToDouble(DefaultValue) < Convert.ToDouble(MinValue))
                throw new ArgumentException($"DefaultValue {DefaultValue} can not be less than MinValue {MinValue}");

            if (DefaultValue != null && MaxValue != null && Convert.ToDouble(DefaultValue) > Convert.ToDouble(MaxValue))
                throw new ArgumentException($"DefaultValue {DefaultValue} can not be greater than MaxValue {MaxValue}");

            // Equal minimum and maximum are allowed, which pins the property to a single value.
            if (MinValue != null && MaxValue != null && Convert.ToDouble(MinValue) > Convert.ToDouble(MaxValue))
                throw new ArgumentException($"MaxValue {MaxValue} must be greater than MinValue {MinValue}");

            EditorType = EditorType.Unspecified;

            PropertyInfo = null;
            Target = null;
        }

        /// <summary>
        /// Sets the property value 
        /// </summary>
        /// <param name="value">New value</param>
        public void SetValue(object value)
        {
            // Out-of-range values are clamped instead of rejected: with Min 1 and Max 10, writing
            // 0 stores 1 and writing 42 stores 10. The value must convert to double whenever a
            // limit is set.
            if (MinValue != null && Convert.ToDouble(value) < Convert.ToDouble(MinValue))
                value = MinValue;

            if (MaxValue != null && Convert.ToDouble(value) > Convert.ToDouble(MaxValue))
                value = MaxValue;

            // PropertyInfo and Target must be assigned before SetValue is called. Every setter
            // failure, including one thrown inside the target's setter, is rethrown as
            // ComposableException with the innermost available message.
            try
            {
                // this allows us to pass simple types as value type
                if (PropertyInfo.PropertyType == typeof(uint))
                    PropertyInfo.SetValue(Target, Convert.ToUInt32(value), null);
                else if (PropertyInfo.PropertyType == typeof(int))
                    PropertyInfo.SetValue(Target, Convert.ToInt32(value), null);
                else if (PropertyInfo.PropertyType == typeof(byte))
                    PropertyInfo.SetValue(Target, Convert.ToByte(value), null);
                else if (PropertyInfo.PropertyType == typeof(double))
                    PropertyInfo.SetValue(Target, Convert.ToDouble(value), null);
                else if (PropertyInfo.PropertyType.IsEnum)
                    PropertyInfo.SetValue(Target, Convert.ChangeType(value, Enum.GetUnderlyingType(PropertyInfo.PropertyType)), null); // kludge: other conversions will fail
                else
                    PropertyInfo.SetValue(Target, value, null);
            }
            catch (Exception e)
            {
                throw new ComposableException($"Can not write property '{Name}' to {Target} ({e.InnerException?.Message ?? e.Message})");
            }
        }

        /// <summary>
        /// Gets the property value 
        /// </summary>
        /// <returns>Current value</returns>
        public object GetValue()
        {
            // Requires PropertyInfo to be set; ToString depends on this too.
            return PropertyInfo.GetValue(Target, null);
        }

        /// <summary>
        /// Makes a readable string of the property name and its current value
        /// </summary>
        /// <returns>Property name and value</returns>
        public override string ToString()
        {
            return $"Property '{Name}': {GetValue()}";
        }
    }
}
