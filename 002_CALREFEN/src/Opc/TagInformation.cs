using CALREFEN.Common.Monitoring;
using System;

/// <summary>
/// OPC namespace.
/// </summary>
namespace CALREFEN.Opc
{
    /// <summary>
    /// Specifies the access type for the tag.
    /// </summary>
    [Flags]
    public enum TagAccessType
    {
        /// <summary>
        /// No access.
        /// </summary>
        None = 0b0000,

        /// <summary>
        /// Read access
        /// </summary>
        Read = 1 << 0,

        /// <summary>
        /// Write access.
        /// </summary>
        Write = 1 << 1,

        /// <summary>
        /// Read and write access
        /// </summary>
        Full = Read | Write
    }

    /// <summary>
    /// Represents information stored in a tag
    /// </summary>
    public interface ITagInformation
    {
        /// <summary>
        /// Gets the id of the TAG.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the name of the TAG.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the access type of the TAG.
        /// </summary>
        TagAccessType AccessType { get; }

        /// <summary>
        /// Gets a value indicating whether the user can select the OPC TAG only. Some TAGS are implicit.
        /// </summary>
        bool CanSelect { get; }
    }
}
