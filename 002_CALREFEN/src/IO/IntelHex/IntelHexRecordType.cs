/*
 * Intel HEX record types; only Data is set explicitly to 0, so the others follow in declaration
 * order as 1 to 5.
 */
namespace CALREFEN.IO.IntelHex
{
    /// <summary>
    ///     IntelHex
    /// </summary>
    /// <remarks>
    ///     *.ihx
    /// </remarks>
    public enum IntelHexRecordType
    {
        Data = 0x00,
        EndOfFile,
        ExtendedSegmentAddress,
        StartSegmentAddress,
        ExtendedLinearAddress,
        StartLinearAddress
    }
}
