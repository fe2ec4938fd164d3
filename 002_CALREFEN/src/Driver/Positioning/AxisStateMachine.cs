/*
 * Lists the allowed changes between axis states, starting in NotInitialized. Each link is marked
 * one-way or two-way, so moves such as Initialized to Ready or Moving to Faulted are listed in one
 * direction only.
 */
namespace CALREFEN.Driver.Positioning
{
    using CALREFEN.Common;
    /// <summary>
    /// Axis State Machine
    /// </summary>
    public class AxisStateMachine : SimpleStateMachine<AxisState>
    {
        /// <inheritdoc/>
        public AxisStateMachine()
            : base(AxisState.NotInitialized)
        {
            this.AddLink(AxisState.NotInitialized, AxisState.Initialized, StateChange.TwoWay);
            this.AddLink(AxisState.Initialized, AxisState.Ready, StateChange.OneWay);
            // Ready links to itself, so changing to Ready while already Ready is a listed
            // transition.
            this.AddLink(AxisState.Ready, AxisState.Ready, StateChange.TwoWay);
            this.AddLink(AxisState.Ready, AxisState.NotInitialized, StateChange.OneWay);
            this.AddLink(AxisState.Faulted, AxisState.NotInitialized, StateChange.OneWay);

            this.AddLink(AxisState.Ready, AxisState.Moving, StateChange.TwoWay);
            this.AddLink(AxisState.Moving, AxisState.Faulted, StateChange.OneWay);
            this.AddLink(AxisState.Faulted, AxisState.Ready, StateChange.TwoWay);
        }
    }
}
