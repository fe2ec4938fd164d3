using System.Runtime.InteropServices;
using CALREFEN.Driver.PositioningChannel.Plc.TelegramMembers;

namespace CALREFEN.Driver.PositioningChannel.Plc.TelegramTypes
{
    /// <summary>
    /// One position of a path (Index of Count), with a target per axis slot; Index -1 ends the
    /// position list. The controller does not answer it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PLCPositionTelegram
    {
        public short Count;

        public short Index;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PlcConfiguration.AxisCount)]
        public PlcPositionValue[] Value = new PlcPositionValue[PlcConfiguration.AxisCount];

        public PLCPositionTelegram SwapByteOrder() => TelegramByteOrder.Swap(this);
    }
}
