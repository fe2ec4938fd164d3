/*
 * Event identifiers stored as short values: 0 means no event, and 1 to 5 are run and position
 * events.
 */
namespace CALREFEN.Driver.PositioningChannel.Plc.TelegramMembers
{
    public enum PlcEventId : short
    {
        None                    =  0,
        RunStarted              =  1,
        RunFinished             =  2,
        RunAborted              =  3,
        ActionPositionReached   =  4,
        AxisPositionReached     =  5,
    }
}
