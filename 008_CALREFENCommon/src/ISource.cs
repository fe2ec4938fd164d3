using System;

namespace CALREFEN.Common
{
    /// <summary>
    /// Interface for types with a source.
    /// </summary>
    public interface ISource
    {
        /// <summary>
        /// Gets the source unique ID.
        /// </summary>
        /// <value>The source unique ID.</value>
        Guid SourceID { get; }
    }
}
