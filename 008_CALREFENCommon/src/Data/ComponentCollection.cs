using System.Collections.Generic;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Entity component collection: the list base of the framework's named collections.
    /// </summary>
    /// <typeparam name="T">Type of the components.</typeparam>
    public class ComponentCollection<T> : List<T>
    {
        /// <summary>
        /// Creates an empty collection with the default initial capacity.
        /// </summary>
        public ComponentCollection()
        {
        }

        /// <summary>
        /// Creates a collection holding the given components.
        /// </summary>
        /// <param name="components">The components copied into the new collection.</param>
        public ComponentCollection(IEnumerable<T> components)
            : base(components)
        {
        }
    }
}
