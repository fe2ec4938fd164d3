using System;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;

namespace CALREFEN.Composables.StatusValues
{
    /// <summary>
    /// Describes a status value property as attribute of a class
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StatusValuePropertyAttribute : Attribute
    {
        /// <summary>
        /// Status value ID
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Readable name
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Unit of the measure
        /// </summary>
        public EngineeringUnitCode Unit { get; set; }
        /// <summary>
        /// Status value classification
        /// </summary>
        public StatusValueClass ValueClass { get; }
        /// <summary>
        /// Status value scope
        /// </summary>
        public StatusValueScope ValueScope { get; }
        /// <summary>
        /// Type of the view
        /// </summary>
        public Type Type { get; set; } // propertyinfo returns wrong types if the type is an enum

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Status value ID</param>
        /// <param name="valueClass">Status value classification</param>
        /// <param name="valueScope">Status value scope; by default the whole application</param>
        public StatusValuePropertyAttribute(string name, StatusValueClass valueClass, StatusValueScope valueScope = StatusValueScope.Application)
        {
            // DisplayName defaults to the ID until the named property is set.
            Name = name;
            DisplayName = name;
            ValueClass = valueClass;
            ValueScope = valueScope;
        }

        /// <summary>
        /// Converts the custom attribute representation to a sinle status value description
        /// </summary>
        /// <param name="source">Source the status value describes</param>
        /// <param name="type">Type of the status value</param>
        /// <returns>Status value description</returns>
        public StatusValueDescription ToDescription(string source, Type type)
        {
            // An explicit Type on the attribute wins over the property's own type.
            var descriptionType = Type == null ? type : Type;
            return new StatusValueDescription(source,descriptionType, Name, DisplayName, ValueClass, ValueScope, Unit);
        }
    }
}
