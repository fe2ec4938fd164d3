/*
 * Collection of system events that only passes construction through to its base component
 * collection.
 */
using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Collection of system events.
    /// </summary>
    public class SystemEventCollection
        : ComponentCollection<SystemEvent>
    {
        public SystemEventCollection() : base() { }
        /// <summary>
        /// Starts filled from the given sequence.
        /// </summary>
        public SystemEventCollection(IEnumerable<SystemEvent> components) : base(components) { }
    }
}
