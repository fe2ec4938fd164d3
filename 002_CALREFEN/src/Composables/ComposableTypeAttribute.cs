using System;
using JetBrains.Annotations;
using CALREFEN.Common;

namespace CALREFEN.Composables
{
    /// <summary>
    /// Typing attribute for composable requirement.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ComposableTypeAttribute : Attribute, IComposableTypeDescription
    {
        /// <summary>
        /// Constructor using the name as display name
        /// </summary>
        /// <param name="kind">Kind of the composable component to be flagged.</param>
        /// <param name="name">Identifier name of the composable component to be flagged.</param>
        public ComposableTypeAttribute(ComposableKind kind, string name) : this(kind, name, name)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="kind">Kind of the composable component to be flagged.</param>
        /// <param name="name">Identifier name of the composable component to be flagged.</param>
        /// <param name="displayName">Readable name of the composable component to be flagged.</param>
        public ComposableTypeAttribute(ComposableKind kind, string name, string displayName)
        {
            // Validation runs when the attribute is instantiated through reflection, so an invalid
            // name fails whenever the attribute is read.
            ComposableType.Verify(name, displayName);
            Kind = kind;
            Name = name;
            DisplayName = displayName;
        }

        /// <summary>
        /// Constructor for callers that name their arguments; the display name stands in for a missing identifier and the
        /// identifier for a missing display name.
        /// </summary>
        /// <param name="kind">Kind of the composable component to be flagged.</param>
        /// <param name="uniqueId">Identifier name of the composable component to be flagged.</param>
        /// <param name="displayName">Readable name of the composable component to be flagged.</param>
        /// <param name="description">Description of the composable component; nothing here reads it.</param>
        public ComposableTypeAttribute(ComposableKind kind, string uniqueId = null, string displayName = null, string description = null)
            : this(kind, uniqueId ?? displayName, displayName ?? uniqueId)
        { }

        /// <summary>
        /// Component kind
        /// </summary>
        public ComposableKind Kind { get; }

        /// <summary>
        /// Component unique name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Minimum specification-defined list of compatible component names
        /// </summary>
        [CanBeNull]
        public string[] CompatibleNames { get; set; }

        /// <summary>
        /// True when component is suitable for service mode only (e.g. synthetic observer-console creation)
        /// </summary>
        public bool ServiceModeOnly { get; set; }

        /// <summary>
        /// Component display name
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Makes a readable string from the composable identifier
        /// </summary>
        /// <returns>type ToString overridden</returns>
        public override string ToString()
        {
            return $"{Kind}|{Name} ({DisplayName})";
        }
    }
}
