/*
 * Command identifiers stored as short values and grouped by hundreds: 0 to 10 for time sync,
 * firmware and sockets, 100 for state requests, 200 to read and 300 to write a position, 400 to
 * acknowledge an axis, 500 for digital I/O, 600 for line speed and conveyor offset, and 700 for
 * axis position.
 */
namespace CALREFEN.Driver.PositioningChannel.Plc.TelegramMembers
{
    public enum PLCCommandId : short
    {
        SyncTimeStamp                       = 0,

        GetFirmwareVersion                  = 1,

        CloseSockets                        = 10,

        SetStateRequest                     = 100,

        ReadPosition                        = 200,
        WritePosition                       = 300,

        /// <summary>
        /// Pattern settings come in set/get pairs, with set on the odd number and get on the next
        /// even one, for example 303 and 304.
        /// </summary>
        SetPatternRepeatCount               = 301,
        GetPatternRepeatCount               = 302,
        SetPatternSkipAfterAirReadingCount  = 303,
        GetPatternSkipAfterAirReadingCount  = 304,

        SetPatternSkipAfterGapMm            = 305,
        GetPatternSkipAfterGapMm            = 306,

        AcknowledgeAxisPositionReached      = 400,

        ReadDigitalIn                       = 500,
        WriteDigitalOut                     = 501,
        ReadDigitalOut                      = 502,

        SetLineSpeed                        = 600,
        GetLineSpeed                        = 601,
        SetConveyorOffset                   = 602,
        GetConveyorOffset                   = 603,

        GetAxisPosition                     = 700,
    }
}
