/*
 * Backs the add-device popup by turning the parent pane's available device names into DeviceInfo
 * models grouped by display category. Update builds a map from category items to device items,
 * Localize re-translates both and re-sorts them, and selecting a category fills Devices through
 * the SelectedItemChanged handler. The three popup commands hide the popup and forward to the
 * matching main commands. Update hands AddDeviceCommand to every device item, so it must run after
 * the constructor has created that command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class AddDevicePopupViewModel : PopupViewModelBase, IWeakEventListener
    {
        AddDevicePopupDeviceListItemViewModel[] _devices;
        /// <summary>
        /// The keys are the same objects placed in Categories.Items, which is what lets the
        /// selection handler look up the selected category's devices.
        /// </summary>
        Dictionary<AddDevicePopupCategoryListItemViewModel, AddDevicePopupDeviceListItemViewModel[]> _categoryToDevices;

        public MainViewModel Main { get; private set; }
        
        public SMCConfigurationPaneViewModel Parent { get; private set; }
        
        public AddDevicePopupCategoryListViewModel Categories { get; private set; }
        
        public AddDevicePopupDeviceListItemViewModel[] Devices
        {
            get { return _devices; }
            set
            {
                if (value == _devices)
                {
                    return;
                }
                _devices = value;
                OnPropertyChanged("Devices");
            }
        }
        
        public ICommand AddDeviceCommand { get; private set; }
        
        public ICommand ImportDeviceCommand { get; private set; }
        
        public ICommand ScanForDevicesCommand { get; private set; }

        public void Update()
        {
            // Names equal to "Spectrometer.Customized" are left out; each remaining name becomes a
            // DeviceInfo built with the parent's builder.
            var devices = from x in Parent.AvailableDevices.ToArray().Where(x => x != "Spectrometer.Customized")
                          select new DeviceInfo(x, Parent.Utilities.Builder);
            var categoryToDevices = devices.GroupBy(x => x.DisplayCategory);
            // Each group gets a new category item whose HeaderKey setter localizes its Header at
            // once, so the OrderBy below sorts by translated text rather than by key.
            _categoryToDevices = categoryToDevices.ToDictionary(x => new AddDevicePopupCategoryListItemViewModel { HeaderKey = x.Key }, 
                                                                x => x.Select(y => new AddDevicePopupDeviceListItemViewModel(y, AddDeviceCommand)).ToArray());
            Categories.Items = _categoryToDevices.Keys.OrderBy(x => x.Header).ToArray();
        }
        
        public void Localize()
        {
            if (_categoryToDevices != null)
            {
                foreach (var pair in _categoryToDevices)
                {
                    pair.Key.Localize();
                    foreach (AddDevicePopupDeviceListItemViewModel item in pair.Value)
                    {
                        item.Localize();
                    }
                }
                // New translations can change the sort order, so the list is rebuilt and the
                // handler is called directly to re-sort the selected category's devices.
                Categories.Items = _categoryToDevices.Keys.OrderBy(x => x.Header).ToArray();
                CategoriesSelectedItemChanged(null, null);
            }
        }

        public AddDevicePopupViewModel(MainViewModel main, SMCConfigurationPaneViewModel parent)
        {
            Main = main;
            Parent = parent;
            Categories = new AddDevicePopupCategoryListViewModel();
            Categories.SelectedItemChanged += CategoriesSelectedItemChanged;
            // Hides the popup, then runs the main command with the same parameter; availability
            // follows the main command's CanExecute.
            AddDeviceCommand = new RelayCommand(p =>
                                                {
                                                    IsVisible = false;
                                                    Main.AddDeviceCommand.Execute(p);
                                                }, Main.AddDeviceCommand.CanExecute);
            ImportDeviceCommand = new RelayCommand(p =>
                                                   {
                                                       IsVisible = false;
                                                       Main.ImportDeviceCommand.Execute(p);
                                                   }, Main.ImportDeviceCommand.CanExecute);
            ScanForDevicesCommand = new RelayCommand(p =>
                                                     {
                                                         IsVisible = false;
                                                         Main.ScanForDevicesCommand.Execute(p);
                                                     }, Main.ScanForDevicesCommand.CanExecute);
            // Subscribes through the WPF weak-event manager; each notification is passed on to
            // ReceiveWeakEvent.
            CanExecuteChangedEventManager.AddHandler(Main.AddDeviceCommand, (s, e) => ReceiveWeakEvent(typeof(CanExecuteChangedEventManager), s, e));
            CanExecuteChangedEventManager.AddHandler(Main.ImportDeviceCommand, (s, e) => ReceiveWeakEvent(typeof(CanExecuteChangedEventManager), s, e));
            CanExecuteChangedEventManager.AddHandler(Main.ScanForDevicesCommand, (s, e) => ReceiveWeakEvent(typeof(CanExecuteChangedEventManager), s, e));
        }
        
        void CategoriesSelectedItemChanged(object sender, EventArgs e)
        {
            AddDevicePopupDeviceListItemViewModel[] categoryDevices;
            // With no selection, or a selected item missing from the map, Devices becomes null;
            // otherwise it is a copy of the category's devices sorted by Header.
            Devices = (Categories.SelectedItem != null && _categoryToDevices.TryGetValue(Categories.SelectedItem, out categoryDevices)) ? categoryDevices.OrderBy(x => x.Header).ToArray() : null;
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only the add and import commands lead to a refresh of the wrappers; a notification
            // from the scan command is accepted without action.
            if (sender == Main.AddDeviceCommand || sender == Main.ImportDeviceCommand)
            {
                this.UpdateCommands(AddDeviceCommand, ImportDeviceCommand);
            }
            return true;
        }
    }
}
