using System.Runtime.InteropServices;

namespace CALREFEN.Driver.PositioningChannel.Plc.TelegramMembers
{
    /// <summary>
    /// State of the controller as sent in every status telegram: the event that caused it, the
    /// state, the last error and the current axis positions.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class PlcStatus
    {
        /// <summary>Controller time in ms.</summary>
        public uint TimeStamp;

        public PlcEventId EventId;

        public PlcState CECXState;

        [MarshalAs(UnmanagedType.I1)]
        public bool IsInitialized;

        public short ErrorCount;

        public int LastErrorCode;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string LastErrorString;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Version;

        /// <summary>One position per axis slot of the configuration.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PlcConfiguration.AxisCount)]
        public int[] Positions = new int[PlcConfiguration.AxisCount];
    }

    /// <summary>
    /// The position part of a status telegram: where and when an axis or action position of the
    /// path was reached.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PlcPositionStatus
    {
        public uint TimeStamp;

        public short MoveIndex;

        public short ActionPositionIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PlcConfiguration.AxisCount)]
        public int[] PositionValuesStart = new int[PlcConfiguration.AxisCount];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PlcConfiguration.AxisCount)]
        public int[] PositionValuesHalfTime = new int[PlcConfiguration.AxisCount];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PlcConfiguration.AxisCount)]
        public int[] PositionValuesEnd = new int[PlcConfiguration.AxisCount];

        /// <summary>Digital inputs at the begin and the end of the action.</summary>
        public uint DigInBegin;

        public uint DigInEnd;

        [MarshalAs(UnmanagedType.I1)]
        public bool IsHandled;
    }
}
