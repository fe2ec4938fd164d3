/*
 * Delegates by which a measurement unit, passed as sender, reports channel scan data, errors and
 * initialization state changes.
 */
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver
{
    public delegate void MeasurementUnitDataEvent(IComposable sender, ChannelScan data);

    public delegate void MeasurementUnitErrorEvent(IComposable sender, DataServiceException error);

    public delegate void MeasurementUnitInitializationStateChangedEvent(IComposable sender);
}
