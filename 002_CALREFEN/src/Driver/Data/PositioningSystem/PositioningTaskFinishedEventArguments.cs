/*
 * Carries a finished PositioningTask together with a single actual position value.
 */
namespace CALREFEN.Driver.Data.PositioningSystem
{
    public class PositioningTaskFinishedEventArguments
    {
        #region Properties

        public PositioningTask PositioningTask { get; set; }

        public double ActualPosition { get; set; }

        #endregion
    }
}
