/*
 * Drives a multiplexer to a position synchronously or asynchronously, reads it, and marks
 * positions undefined, stable or switching.
 */
namespace CALREFEN.Driver
{
    public interface IMultiplexerPosition
    {
        void DriveToPositionSync(uint position);
        void DriveToPositionAsync(uint position);
        uint GetCurrentPosition();
        void MarkPositionAsUndefined();
        void MarkPositionAsStable(uint position);
        void MarkPositionAsSwitching(uint position);
    }
}
