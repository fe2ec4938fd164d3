/*
 * A device that also exposes a collection of measurement units.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Data.PositioningSystem;

namespace CALREFEN.Driver
{
    public interface IMeasurementDevice : IDevice
    {
        IComposableCollection<IMeasurementUnit> MeasurementUnits { get; }
    }
}
