using CALREFEN.Babel;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Transfer modes.
    /// Order of the bits must be kept to avoid incompatibilities with embedded code.
    /// </summary>
    [ReflectionKnownType]
    public enum Transfer
    {
        /// <summary>
        /// Floating point mode 32 bits.
        /// </summary>
        [LocalizedDescription("Real number (Float)")]
        ModeFloat,

        /// <summary>
        /// Byte mode 8 bits.
        /// </summary>
        [LocalizedDescription("Boolean (U8)")]
        ModeU8,

        /// <summary>
        /// Word mode 32bits.
        /// </summary>
        [LocalizedDescription("Unsigned integer (U32)")]
        ModeU32,
    }
}
