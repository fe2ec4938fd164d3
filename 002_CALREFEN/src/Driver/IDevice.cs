/*
 * A composable, initializable device that creates sub-components and handles its address. It also
 * reports info and availability, and can import compensation or reset.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver
{
    public interface IDevice : IInitializableComposable, ISubComponentCreator, IDeviceAddressHandling
    {
        string DeviceInfo { get; }

        bool? IsAllChildsEnabled { get; set; }

        DeviceAvailableState IsAvailable { get; }

        void UpdateAvailability();

        void ImportCompensationFromDevice(IDevice device);

        void Reset();
    }
}
