/*
 * PLC states stored as short values: -1 is error, and 0 to 5 match the target numbers in
 * PlcStateRequest.
 */
namespace CALREFEN.Driver.PositioningChannel.Plc
{
    public enum PlcState : short
    {
        ERROR                 = -1,
        UNINITIALIZED         =  0,
        POSITIONPROGRAMMING   =  1,
        INITIALIZED           =  2,
        AUTOMATIC_MODE        =  3,
        MANUAL_MODE           =  4,
        STOPPED               =  5,
    }
}
