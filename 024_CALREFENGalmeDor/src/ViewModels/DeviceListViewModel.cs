/*
 * Keeps the list of device view models for a configuration pane. A private lock guards every
 * method here that reads or changes Items, so adding, removing, resetting, selecting and taking
 * snapshots run one at a time. Adding through the base list's add action does not create a device;
 * it only opens the parent pane's add menu.
 */
using System.Linq;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class DeviceListViewModel : EditableListViewModelBase<DeviceListViewModel, DeviceViewModel>
    {
        private readonly object _concurrencyLock;

        public SMCConfigurationPaneViewModel Parent { get; set; }

        public void Add(DeviceViewModel device, bool select)
        {
            lock (_concurrencyLock)
            {
                Items.Add(device);

                if (select)
                    SelectedItem = device;
            }
        }

        public void Remove(DeviceViewModel device)
        {
            lock (_concurrencyLock)
            {
                Items.Remove(device);
            }
        }

        public void Reset()
        {
            lock (_concurrencyLock)
            {
                // Reset swaps in a new empty collection instead of clearing the old one. Arrays
                // already returned by GetDevicesAsArray keep their contents.
                Items = new UI.Base.UIObservableCollection<DeviceViewModel>();
            }
        }

        public void SelectFirstOrDefault()
        {
            lock (_concurrencyLock)
            {
                // Picks the first enabled device and falls back to the first device of any kind.
                // For example, [A disabled, B enabled] selects B, [A disabled, C disabled] selects
                // A, and an empty list selects null.
                SelectedItem = Items.FirstOrDefault(x => x.IsEnabled) ?? Items.FirstOrDefault();
            }
        }

        public DeviceViewModel[] GetDevicesAsArray()
        {
            lock (_concurrencyLock)
            {
                // Returns a copy made under the lock, so callers can loop over it while other
                // threads change Items.
                return Items.ToArray();
            }
        }

        public DeviceListViewModel(SMCConfigurationPaneViewModel parent)
        {
            _concurrencyLock = new object();

            Parent = parent;
            Items = new UI.Base.UIObservableCollection<DeviceViewModel>();
        }

        protected override void AddItem()
        {
            Parent.AddMenu.IsVisible = true;
        }
    }
}
