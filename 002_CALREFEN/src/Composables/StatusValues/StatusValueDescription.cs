using System;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;

namespace CALREFEN.Composables.StatusValues
{
    /// <summary>
    /// Describes a status value in detail
    /// </summary>
    public class StatusValueDescription
    {
        /// <summary>
        /// Source, the status value originates from
        /// </summary>
        public string Source { get; }
        /// <summary>
        /// System wide unique ID of the status value
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Human readable, localized name of the status value
        /// </summary>
        public string DisplayName { get; }
        /// <summary>
        /// Classification of the status value
        /// </summary>
        public StatusValueClass ValueClass { get; }
        /// <summary>
        /// Scope of the displayed value
        /// </summary>
        public StatusValueScope ValueScope { get; }

        /// <summary>
        /// Type of the status value
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// SI unit of the value
        /// </summary>
        public EngineeringUnitCode Unit { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="source">Source where the status value originates from</param>
        /// <param name="type">Type of the status value</param>
        /// <param name="name">System wide unique ID for the status value</param>
        /// <param name="displayName">Human readable, localizable display name of the status value</param>
        /// <param name="valueClass">Classification of the status value</param>
        /// <param name="valueScope">Scope on which the value was gathered or is displayed</param>
        /// <param name="unit">SI unit of the value; None for values without a unit</param>
        public StatusValueDescription(string source, Type type, string name, string displayName,
            StatusValueClass valueClass, StatusValueScope valueScope, EngineeringUnitCode unit = EngineeringUnitCode.None)
        {
            // Descriptions are used as dictionary keys without overriding equality, so only the
            // same instance matches, not an equal one.
            Source = source;
            Type = type;
            Name = name;
            DisplayName = displayName;
            Unit = unit;
            ValueClass = valueClass;
            ValueScope = valueScope;
        }
    }
}
