using System;

namespace CALREFEN.FrameworkTypes
{
    /// <summary>
    /// A Enumeration values of this type describe a set of properties for a given matrix.
    /// 
    /// The initial state for a matrix is equal to TRANSFORM_IS_IDENTITY.
    /// </summary>
    [Flags]
    enum MatrixTypes
    {
        /// <summary>
        /// Matrix is identity matrix.
        /// </summary>
        TRANSFORM_IS_IDENTITY = 0x00000000,
        /// <summary>
        /// Translation matrix.
        /// </summary>
        TRANSFORM_IS_TRANSLATION = 0x00000001,
        /// <summary>
        /// Scaling matrix (x component and y component of scaling factor maybe identical).
        /// </summary>
        TRANSFORM_IS_SCALING = 0x00000002,
        /// <summary>
        /// Unknown matrix state.
        /// </summary>
        TRANSFORM_IS_UNKNOWN = 0x00000004,
    }
}
