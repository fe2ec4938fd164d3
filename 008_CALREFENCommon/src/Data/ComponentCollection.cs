using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Entity component collection: the base of the framework's named collections; it reports
    /// changes, as the composable collections promise.
    /// </summary>
    /// <typeparam name="T">Type of the components.</typeparam>
    public class ComponentCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public ComponentCollection()
            : base(new List<T>())
        {
        }

        /// <summary>
        /// Creates a collection holding copies of the given component references.
        /// </summary>
        /// <param name="components">The components copied into the new collection.</param>
        public ComponentCollection(IEnumerable<T> components)
            : base(new List<T>(components))
        {
        }
    }
}
