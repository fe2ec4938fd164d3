/*
 * Initializable, composable channel returning IChannelData; the generic form hides Read with a
 * covariant typed result.
 */
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Driver
{
    public interface IMeasurementChannel : IInitializable, IComposable
    {
        IChannelData Read();
    }

    public interface IMeasurementChannel<out TType> : IMeasurementChannel
        where TType : IChannelData
    {
        new TType Read();
    }

}
