namespace CALREFEN.Common
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interface for unique objects.
    /// </summary>
    [ComVisible(true)]
    public interface IUnique
    {
        /// <summary>
        /// Gets the unique ID.
        /// </summary>
        /// <value>Unique ID.</value>
        Guid UniqueID { get; }
    }
}
