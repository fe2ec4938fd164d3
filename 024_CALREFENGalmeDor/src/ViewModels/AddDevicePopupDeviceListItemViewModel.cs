/*
 * Represents one device entry in the add-device popup, built from a DeviceInfo. The constructor
 * uses the model's DisplayName as the localization key, so Header is filled at once. It pairs the
 * given command with the model's DeviceDescription, so activating the entry passes that
 * description to the command.
 */
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class AddDevicePopupDeviceListItemViewModel : ViewModelBase
    {
        string _header;
        string _headerKey;

        public DeviceInfo Model { get; private set; }
        
        public string Header
        {
            get { return _header; }
            set
            {
                if (value == _header)
                {
                    return;
                }
                _header = value;
                OnPropertyChanged("Header");
            }
        }
        
        public string HeaderKey
        {
            get { return _headerKey; }
            set
            {
                if (value == _headerKey)
                {
                    return;
                }
                _headerKey = value;
                OnPropertyChanged("HeaderKey");
                // Keeps Header in step with the key; an empty or null key leaves Header as it was.
                Localize();
            }
        }
        
        public ICommand Command { get; private set; }
        
        public object CommandParameter { get; private set; }

        public AddDevicePopupDeviceListItemViewModel(DeviceInfo model, ICommand command)
        {
            Model = model;
            HeaderKey = model.DisplayName;
            Command = command;
            // The parameter is fixed at construction and cannot be changed later.
            CommandParameter = model.DeviceDescription;
        }
        
        public void Localize()
        {
            if (!string.IsNullOrEmpty(HeaderKey))
            {
                Header = HeaderKey.Localize();
            }
        }
    }
}
