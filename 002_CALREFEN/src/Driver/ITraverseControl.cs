/*
 * Declares control of a traverse whose axes are addressed by index, driven one at a time or from a
 * positions array, stopped and queried.
 */
using CALREFEN.Common.Constants;

namespace CALREFEN.Driver
{
    public interface ITraverseControl
    {
        int GetNumberOfAxis();
        void DriveToPosition(int axisIndex, double position);
        void DriveToPosition(int axisIndex, double position, double acceleration, double velocity);
        void DriveToPosition(double[] positions);
        void Stop(int axisIndex);
        double GetCurrentPosition(int axisIndex);
        double[] GetCurrentPositions();
        bool IsReady { get; }
    }
}
