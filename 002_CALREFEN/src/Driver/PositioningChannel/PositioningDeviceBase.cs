/*
 * Base class for devices that own one positioning service. A subclass builds the service and
 * passes it to CreateChildren, which creates a PositioningChannel and a
 * PositioningSystemDigitalInputChannel, links the service to each of them and links both to the
 * device. CanAddLink rejects LineSpeedChannel targets and leaves all other targets to DeviceBase.
 */
#region Usings

using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data.Positioning;

#endregion

namespace CALREFEN.Driver.PositioningChannel
{
    public abstract class PositioningDeviceBase : DeviceBase
    {
        [ComposableLink(ComposableKind.PositioningSystem, 0, 1, 1)]
        public IComposableCollection<IPositioningChannel> PositioningChannels { get; set; }

        [ComposableLink(ComposableKind.DigitalInputChannel, 1, 1, 1)]
        public IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        /// <summary>
        /// Each call creates a new pair of channels, and both share the same service instance.
        /// </summary>
        protected void CreateChildren(IPositioningService positioningService)
        {
            var positioningChannel = new PositioningChannel();
            positioningChannel.AddLink(positioningService, false);
            AddLink(positioningChannel, false);

            var digitalInputChannel = new PositioningSystemDigitalInputChannel();
            digitalInputChannel.AddLink(positioningService, false);
            AddLink(digitalInputChannel, false);
        }

        public override bool CanAddLink(IComposable target)
        {
            if (target is LineSpeedChannel)
            {
                return false;
            }

            return base.CanAddLink(target);
        }
    }
}
