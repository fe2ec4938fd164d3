using System.Runtime.InteropServices;
using CALREFEN.Driver.PositioningChannel.Plc.TelegramMembers;

namespace CALREFEN.Driver.PositioningChannel.Plc.TelegramTypes
{
    /// <summary>
    /// A command to the controller and its acknowledged answer, on the control and watchdog
    /// sockets. The parameter carries the value of the command or of its answer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PLCCommandTelegram
    {
        public PLCCommandId CommandId;

        public int CommandParameter;

        [MarshalAs(UnmanagedType.I1)]
        public bool IsAcknowledged;

        public PLCCommandTelegram()
        {
        }

        public PLCCommandTelegram(PLCCommandId commandId, int commandParameter)
        {
            CommandId = commandId;
            CommandParameter = commandParameter;
        }

        public PLCCommandTelegram SwapByteOrder() => TelegramByteOrder.Swap(this);
    }
}
