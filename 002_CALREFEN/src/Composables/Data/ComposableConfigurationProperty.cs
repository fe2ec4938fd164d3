/*
 * Holds one named configuration value of any type; the XmlInclude attributes list the array types
 * and the references type the serializer may meet in the object-typed Value element.
 */
using System;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Composables.Data
{
    [XmlRoot(ElementName = "ComposableConfigurationProperty")]
    [XmlInclude(typeof(object[]))]
    [XmlInclude(typeof(bool[]))]
    [XmlInclude(typeof(ushort[]))]
    [XmlInclude(typeof(uint[]))]
    [XmlInclude(typeof(double[]))]
    [XmlInclude(typeof(string[]))]
    [XmlInclude(typeof(ComposableConfigurationReferences))]
    public class ComposableConfigurationProperty : ICloneable<ComposableConfigurationProperty>
    {
        private object _value;

        [Obsolete("Default constructor for XML serialization only!")]
        public ComposableConfigurationProperty()
        {
        }

        public ComposableConfigurationProperty(string name,
                                               object value)
        {
            Name = name;
            Value = value;
        }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Value")]
        public object Value
        {
            get
            {
                // Enums are read back as their underlying integer, e.g. a stored int-backed enum
                // member with value 2 comes out as boxed int 2.
                if (_value is Enum)
                    return Convert.ChangeType(_value, Enum.GetUnderlyingType(_value.GetType()));

                return _value;
            }
            set => _value = value;
        }

        public ComposableConfigurationProperty Clone()
        {
            // Values implementing ICloneable, such as arrays, are cloned (an array clone is
            // shallow); strings and boxed numbers are reused, and an enum is cloned as its
            // integer.
            return new ComposableConfigurationProperty(Name, Value is ICloneable cloneable ? cloneable.Clone() : Value);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public override string ToString()
        {
            return $"{Name} ({Value})";
        }
    }
}
