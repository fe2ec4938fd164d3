using System.Runtime.InteropServices;
using CALREFEN.Driver.PositioningChannel.Plc.TelegramMembers;

namespace CALREFEN.Driver.PositioningChannel.Plc.TelegramTypes
{
    /// <summary>
    /// Sent by the controller on the event socket on every state change and reached position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PLCStatusTelegram
    {
        public PlcStatus Status = new PlcStatus();

        public PlcPositionStatus Position = new PlcPositionStatus();

        public PLCStatusTelegram SwapByteOrder() => TelegramByteOrder.Swap(this);
    }
}
