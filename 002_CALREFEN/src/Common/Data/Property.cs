using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Property
    /// </summary>
    [Serializable]
    [XmlRoot("Property")]
    [XmlInclude(typeof(TimeSpan))]
    [XmlInclude(typeof(string[]))]
    [XmlInclude(typeof(NamedByteDataCollection))]
    [DataContract]
    public class Property : IProperty, INotifyPropertyChanged
    {
        /// <summary>Value of the item</summary>
        private object _value;

        /// <summary>Type of this item</summary>
        [XmlIgnore]
        [IgnoreDataMember]
        private Type _type;

        /// <summary>Type of the item for serialization</summary>
        [DataMember]
        private string _typeAssemblyQualifiedName;

        [IgnoreDataMember]
        private object[] _availableValues;

        /// <summary>Visible</summary>
        private bool _isVisible = true;

        /// <summary>Read Only</summary>
        private bool _isReadOnly = true;

        /// <summary>
        /// Initializes a new instance of the Property class.
        /// </summary>
        public Property()
        {
            IsReadOnly = false;
            Type = null;
        }

        /// <summary>
        /// Initializes a new instance of the Property class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value">Item value</param>
        public Property(string name, object value)
            : this(name, value?.GetType(), value)
        {

        }

        /// <summary>
        /// Initializes a new instance of the Property class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type">Item value type</param>
        /// <param name="value">Item value</param>
        public Property(string name, Type type, object value)
            :this()
        {
            // Name must be non-blank. A non-null value needs an explicit type; a null value may
            // come with a null type.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("name");

            if ((type == null) && (value != null))
                throw new ArgumentException("type");

            // The value is converted to the declared type here. It is stored directly, so
            // MinValue/MaxValue do not clamp it, and no change event is raised.
            if (value != null)
                value = CheckTypeAndCastIfPossible(type, value);

            Name = name;
            Type = type;
            _value = value;
        }
        /// <summary>
        /// Item value, any object when it is not a primitive type (like int16, string, etc)
        /// </summary>
        [XmlElement("Value")]
        [DataMember]
        public object Value
        {
            get
            {
                return _value;
            }

            // Order matters. Equal values are skipped without an event, null clears the value
            // without any type check, and anything else is converted, clamped and converted back.
            set
            {
                if (_value != null && _value.Equals(value))
                {
                    return;
                }

                if (value is null)
                {
                    _value = null;
                    OnPropertyChanged(nameof(Value));
                    return;
                }

                value = CheckTypeAndCastIfPossible(Type, value);

                // The first non-null value fixes the type of a property that was created without
                // one.
                if (Type == null)
                {
                    Type = value.GetType();
                }

                // The clamp can return MinValue or MaxValue as a boxed double, so it is converted
                // back to Type. Example: Type int, MinValue 0, value -5 gives 0.0, which is stored
                // as int 0.
                _value = CheckTypeAndCastIfPossible(Type, (CheckMinMaxConstraints(value)));
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Returns the value unchanged when no type is given or the value already fits. Enums
        /// accept their underlying numbers, and nullable types convert to their underlying type. A
        /// failed conversion is logged and gives null instead of throwing.
        /// </summary>
        private static object CheckTypeAndCastIfPossible(Type type, object value)
        {
            if (type == null)
                return value;

            if (value == null)
                return null;

            if (type.IsInstanceOfType(value))
                return value;

            object converted;
            try
            {
                if (type.IsEnum)
                    converted = Enum.ToObject(type, value);
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    converted = Convert.ChangeType(value, Nullable.GetUnderlyingType(type));
                else
                    converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }

            return converted;
        }

        /// <summary>
        /// Item name
        /// </summary>
        [XmlAttribute("Name")]
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Item type
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public Type Type
        {
            // _type is not serialized, so after deserialization it is resolved lazily from the
            // assembly-qualified name. It stays null when that type cannot be loaded.
            get
            {
                if (_type != null)
                    return _type;

                if (String.IsNullOrEmpty((_typeAssemblyQualifiedName)))
                    return null;

                return _type = Type.GetType(_typeAssemblyQualifiedName, false);
            }
            // Keeps the serialized type name in step with _type. Changing the type raises no
            // PropertyChanged.
            private set
            {
                if (value == _type)
                    return;

                _type = value;

                _typeAssemblyQualifiedName = (_type != null) ? _type.AssemblyQualifiedName : null;
            }
        }

        /// <summary>
        /// Default value
        /// </summary>
        [DataMember]
        public object DefaultValue { get; set; }

        /// <summary>
        /// Category
        /// </summary>
        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Display name
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Should localize the display name of this item
        /// </summary>
        [DataMember]
        public bool IsLocalized { get; set; }

        /// <summary>
        /// Read only
        /// </summary>
        [DataMember]
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (value == _isReadOnly)
                    return;
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Visible
        /// </summary>
        [DataMember]
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Minimum value. Only important for the numeric types (int, double, etc.)
        /// </summary>
        [DataMember]
        public double? MinValue { get; set; }

        [DataMember]
        public uint SortOrder { get; set; }

        /// <summary>
        /// Maximum value. Only important for the numeric types (int, double, etc.)
        /// </summary>
        [DataMember]
        public double? MaxValue { get; set; }

        [XmlIgnore]
        [DataMember]
        public bool IsOptional { get; set; }

        [XmlIgnore]
        [DataMember]
        public EditorType EditorType { get; set; }

        [XmlIgnore]
        [DataMember]
        public object EditorHint { get; set; }

        /// <summary>
        /// Possible values
        /// </summary>
        [DataMember]
        public object[] AvailableValues
        {
            get => _availableValues;
            set
            {
                // Assigning an array with the same elements, compared by element Equals, keeps the
                // old array and raises no event.
                if (value == _availableValues || value != null && _availableValues != null && value.SequenceEqual(_availableValues))
                {
                    return;
                }

                _availableValues = value;
                OnPropertyChanged("AvailableValues");
            }
        }

        /// <summary>
        /// File extensions for file name/file path properties.
        /// </summary>
        [DataMember]
        public string[] FileExtensions { get; set; }

        #region Methods
        /// <summary>
        /// Change the type of the item value
        /// </summary>
        /// <param name="newType">new type</param>
        public void ChangeType(Type newType)
        {
            // The type is replaced before the value assignment, and the type change itself raises
            // no event.
            Type = newType;
            Value = CheckTypeAndCastIfPossible(newType, Value);
        }

        /// <summary>
        /// Returns a string representation of the item.
        /// For array types the length of the array is shown instead of the value.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string s;
            if (Type == null)
            {
                s = string.Format("{0} : {1} [{2}]", Name, _value, "unknown");
            }
            else if (Type.IsArray)// if type is array show the array length
            {
                // An array-typed property with a null value gives an empty name part. The
                // read-only suffix is still appended.
                s = _value != null ? string.Format("{0} : array[{1}] [{2}]", Name, ((Array)_value).Length, Type) : "";
            }
            else
            {
                s = string.Format("{0} : {1} [{2}]", Name, _value, Type);
            }
            if (IsReadOnly)
                s += " (read-only)";
            return s;
        }
        #endregion

        #region IEquatable<Property> members

        /// <summary>
        /// Identity is the Name only, so two properties with different values or types are equal
        /// when their names match. GetHashCode follows the same rule.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            return Equals(obj as Property);
        }


        /// <summary>
        /// Indicates whether the current instance has the same name as another property.
        /// </summary>
        /// <param name="other"> A property to compare with this instance.</param>
        /// <returns></returns>
        public bool Equals(Property other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Name.Equals(other.Name);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Creates a copy of the item.
        /// </summary>
        /// <returns></returns>
        public Property Clone()
        {
            // Only ICloneable values get their own copy; other reference values are shared with
            // the original. The copy goes through the constructor, so its value is not clamped,
            // and it starts with no PropertyChanged subscribers.
            object v = (_value is ICloneable cloneable) ? cloneable.Clone() : _value;
            return new Property(
                Name,
                Type,
                v)
            {
                Category = Category,
                MaxValue = MaxValue,
                MinValue = MinValue,
                DisplayName = DisplayName,
                Description = Description,
                IsReadOnly = IsReadOnly,
                IsVisible = IsVisible,
                FileExtensions = FileExtensions != null ? FileExtensions.ToArray() : null,
                AvailableValues = AvailableValues != null ? AvailableValues.ToArray() : null,
                SortOrder = SortOrder,
                DefaultValue = DefaultValue,
                IsOptional = IsOptional,
                EditorType = EditorType,
                IsLocalized = IsLocalized
            };
        }

        /// <summary>
        /// Attributes are merged first. The value then goes through the Value setter, so
        /// conversion, clamping and the change event apply.
        /// </summary>
        public void Merge(Property property)
        {
            MergeAttributes(property);

            Value = property.Value;
        }

        /// <summary>
        /// Blank text attributes never overwrite existing ones. The visibility and read-only flags
        /// and AvailableValues always do, and AvailableValues is overwritten even with null.
        /// </summary>
        public void MergeAttributes(Property property)
        {
            IsReadOnly = property.IsReadOnly;
            if (!string.IsNullOrWhiteSpace(property.Description))
                Description = property.Description;
            IsVisible = property.IsVisible;
            if (!string.IsNullOrWhiteSpace(property.Category))
                Category = property.Category;
            if (!string.IsNullOrWhiteSpace(property.DisplayName))
            {
                DisplayName = property.DisplayName;
            }
            AvailableValues = property.AvailableValues;

        }
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Subscribers are left out of binary serialization, so listeners are never carried into a
        /// copy.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region private methods
        private object CheckMinMaxConstraints(object value)
        {
            return CheckMinMaxConstraints(value, MinValue, MaxValue);
        }
        #endregion

        #region public static methods
        /// <summary>
        /// A numeric value below minValue gives minValue, above maxValue gives maxValue; any other
        /// value (dates, times, non-numeric values) is returned as it is.
        /// </summary>
        public static object CheckMinMaxConstraints(object value, double? minValue, double? maxValue)
        {
            if (value is ValueType)
            {
                if (value is DateTime || value is TimeSpan)
                    return value;

                var doubleValueOfVariant = 0.0;
                try
                {
                    doubleValueOfVariant = Convert.ToDouble(value, CultureInfo.CurrentCulture);
                }
                catch (InvalidCastException)
                {
                    return value;
                }

                if (minValue != null && (doubleValueOfVariant < minValue))
                {
                    return minValue;
                }

                if (maxValue != null && (doubleValueOfVariant > maxValue))
                {
                    return maxValue;
                }
            }

            return value;
        }
        #endregion
    }
}
