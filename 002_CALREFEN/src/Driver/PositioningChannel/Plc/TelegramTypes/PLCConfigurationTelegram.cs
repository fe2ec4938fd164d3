using System.Runtime.InteropServices;
using CALREFEN.Driver.PositioningChannel.Plc.TelegramMembers;

namespace CALREFEN.Driver.PositioningChannel.Plc.TelegramTypes
{
    /// <summary>
    /// Reads or writes the basic configuration of the controller; the answer carries the
    /// configuration as the controller holds it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PLCConfigurationTelegram
    {
        public TelegramAccessType AccessType;

        public PlcConfiguration Configuration = new PlcConfiguration();

        public PLCConfigurationTelegram()
        {
        }

        public PLCConfigurationTelegram(TelegramAccessType accessType, PlcConfiguration configuration)
        {
            AccessType = accessType;
            Configuration = configuration;
        }

        public PLCConfigurationTelegram SwapByteOrder() => TelegramByteOrder.Swap(this);
    }
}
