/*
 * Immutable record of one hardware error entry: index, code, status, checksum, an already
 * formatted timestamp and message text, which ToString renders as a single log line.
 */
namespace RalsaRo.CAN.Core
{
    public class HardwareError
    {
        public HardwareError(ushort index, ushort errorCode, byte errorStatus, uint checksum, string timestamp, string errorText)
        {
            Index = index;
            ErrorCode = errorCode;
            ErrorStatus = errorStatus;
            Checksum = checksum;
            Timestamp = timestamp;
            ErrorText = errorText;
        }

        public ushort Index { get; private set; }

        public ushort ErrorCode { get; private set; }

        public byte ErrorStatus { get; private set; }

        public uint Checksum { get; private set; }

        public string Timestamp { get; private set; }

        public string ErrorText { get; private set; }

        public override string ToString()
        {
            // Placeholders are used out of argument order; e.g. code 0x12, status 5, index 3,
            // checksum 0 gives "[ts] text (Index: 3 | Status: 0x05 | Code: 0x0012 | Checksum:
            // 0x00000000)".
            return string.Format("[{0}] {1} (Index: {4} | Status: 0x{3:X2} | Code: 0x{2:X4} | Checksum: 0x{5:X8})", Timestamp, ErrorText,
                                 ErrorCode, ErrorStatus, Index, Checksum);
        }
    }
}
