/*
 * Marks a telegram as a read (0) or a write (1), stored as short.
 */
namespace CALREFEN.Driver.PositioningChannel.Plc.TelegramMembers
{
    public enum TelegramAccessType : short
    {
        Read  = 0,
        Write = 1,
    }
}
