/*
 * Serializable holder of a single digital input channel state.
 */
namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;

    [Serializable]
    public class MoveStartCondition
    {
        #region Properties

        public DigitalInputChannelState Condition { get; set; }

        #endregion
    }
}
