/*
 * Simulation device that creates a SimulationPositioningService and hands it to CreateChildren,
 * giving it the same positioning and digital input channels as other positioning devices.
 */
#region Usings

using CALREFEN.Driver.PositioningChannel.Simulation;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;

#endregion

namespace CALREFEN.Driver.PositioningChannel
{
    [ComposableType(ComposableKind.Device,
        "Positioning.Simulation",
        "Positioning.Traverse.Simulation")]
    public class SimPositioningDevice : PositioningDeviceBase
    {
        public override void CreateChildComponents()
        {
            var positioningService = new SimulationPositioningService();
            CreateChildren(positioningService);
        }
    }
}
