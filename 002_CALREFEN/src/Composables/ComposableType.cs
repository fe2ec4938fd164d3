using System;

namespace CALREFEN.Composables
{
    /// <summary>
    /// Utility class to instantiate a composable running type loaded from the dynamic assembly.
    /// </summary>
    public class ComposableType : IComposableType, IComposableTypeDescription
    {
        /// <summary>
        /// All descriptive members forward to this description, so they reflect it rather than
        /// copying its values.
        /// </summary>
        private readonly IComposableTypeDescription _description;

        /// <summary>
        /// Constructor of the composable type element for further down-top instantiation
        /// </summary>
        /// <param name="description">Type description to be used to create a composable object.</param>
        /// <param name="type">Class type of the composable.</param>
        public ComposableType(IComposableTypeDescription description, Type type)
        {
            // The description must not be null; its name rules are checked before anything is
            // stored.
            Verify(description.Name, description.DisplayName);
            _description = description;
            Type = type;
        }

        /// <inheritdoc />
        public Type Type { get; }

        /// <inheritdoc /> 
        public ComposableKind Kind => _description.Kind;

        /// <inheritdoc /> 
        public string Name => _description.Name;
        /// <inheritdoc /> 
        public string[] CompatibleNames => _description.CompatibleNames;

        /// <inheritdoc /> 
        public bool ServiceModeOnly => _description.ServiceModeOnly;

        /// <inheritdoc /> 
        public string DisplayName => _description.DisplayName;

        /// <inheritdoc />
        public IComposable Create()
        {
            // Requires a public parameterless constructor. If Type does not implement IComposable,
            // null is returned instead of an exception.
            return Activator.CreateInstance(Type) as IComposable;
        }

        /// <summary>
        /// Static method to get verification logic for both constructor and from composable type attribute if needs be.
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="displayName">display name</param>
        internal static void Verify(string name, string displayName)
        {
            // Shared rules for every composable name. Example: "Cam" passes, " Cam" and "Cam*" are
            // rejected; the display name only has to be non-blank.
            if (string.IsNullOrWhiteSpace(name))
                throw new ComposableException($"Composable name cannot be null, empty or white space!");
            if (string.IsNullOrWhiteSpace(displayName))
                throw new ComposableException($"Composable display name cannot be null, empty or white space!");
            if (name.Length != name.Trim().Length)
                throw new ComposableException($"Composable name cannot start or end with white space!");
            if (name.StartsWith("*") || name.EndsWith("*"))
                throw new ComposableException($"Composable name cannot start or end with an asterisk!");
        }

        /// <summary>
        /// Makes a readable string of the composable type element attributes
        /// </summary>
        /// <returns>Type as ToString overridden</returns>
        public override string ToString()
        {
            return $"{Kind} | {Name}";
        }
    }
}
