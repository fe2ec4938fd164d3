/*
 * Carries a finished Move together with a list of actual position values.
 */
namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System.Collections.Generic;

    public class MoveFinishedEventArguments
    {
        #region Properties

        public Move Move { get; set; }

        public List<double> ActualPositions { get; set; }

        #endregion
    }
}
