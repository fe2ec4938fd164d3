/*
 * State requests stored as short values: each GOTO member carries the number of the PlcState it
 * targets, and -1 means none.
 */
namespace CALREFEN.Driver.PositioningChannel.Plc
{
    public enum PlcStateRequest : short
    {
        NONE                  = -1,
        GOTO_UNINITIALIZED    =  0,
        GOTO_POSITIONPROGRAMMING = 1,
        GOTO_INITIALIZED      =  2,
        GOTO_AUTOMATIC_MODE   =  3,
        GOTO_MANUAL_MODE      =  4,
        GOTO_STOPPED          =  5,
    }
}
