using System;
using System.Collections.Generic;

namespace CALREFEN.Composables.StatusValues
{
    /// <summary>
    /// Represents a collection of strongly typed status values with information about the descending components.
    /// Provides the ability to traverse the values tree.
    /// </summary>
    public class StatusValueCollection : List<StatusValue>
    {
        /// <summary>
        /// Unique id of the sending composable
        /// </summary>
        public Guid SourceComposableId { get; }

        /// <summary>
        /// Name of the sending composable
        /// </summary>
        public string SourceComposableName { get; }

        /// <summary>
        /// Child components of the composable. All status values will be transmitted up the tree until the first status
        /// value providing component is found. Thus, as soon as a status value providing component has a child component,
        /// the child status values will be propagated to the parent's parent or the parent itself if such composable
        /// provides status values. The component does not have to directly inherit from <see cref="StatusValueProvidingComposable"/>.
        /// It is enough to find child status value providing components as child component down in the hierarchy.
        /// </summary>
        public IEnumerable<StatusValueCollection> Children { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="sourceComposableId">Id of the sending composable</param>
        /// <param name="sourceComposableName">Name of the sending composable</param>
        /// <param name="children">Child components. All status values will be transmitted up the tree until the first status
        /// value providing component is found. Thus, as soon as a status value providing component has a child component,
        /// the child status values will be propagated to the parent's parent or the parent itself if such composable
        /// provides status values. The component does not have to directly inherit from <see cref="StatusValueProvidingComposable"/>.
        /// It is enough to find child status value providing components as child component down in the hierarchy.</param>
        public StatusValueCollection(Guid sourceComposableId, string sourceComposableName, IEnumerable<StatusValueCollection> children)
        {
            // Children is stored by reference, not copied; an empty sequence means no child
            // providers.
            SourceComposableId = sourceComposableId;
            SourceComposableName = sourceComposableName;
            Children = children;
        }
    }
}
