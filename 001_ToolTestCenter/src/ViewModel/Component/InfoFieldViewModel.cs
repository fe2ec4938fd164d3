/*
 * Bindable holder for the header values that page view models push in through their own property
 * setters. Each setter raises a change notification only when the text differs, except that a null
 * current value always counts as a change.
 */
using CALREFEN.UI.Base;

namespace Tool.TestCenter.ViewModel.Component
{
    public class InfoFieldViewModel : ViewModelBase
    {
        #region Fields
        private string _materialNumber, _deviceSerial, _currentTestBlock, _productionOrderId;
        #endregion

        #region Properties
        public string MaterialNumber
        {
            get => _materialNumber;
            set
            {
                // Compared by value; assigning null to a null field still notifies.
                if (_materialNumber != null && _materialNumber.Equals(value)) { return; }
                _materialNumber = value;
                OnPropertyChanged(nameof(MaterialNumber));
            }
        }

        public string DeviceSerial
        {
            get => _deviceSerial;
            set
            {
                if (_deviceSerial != null && _deviceSerial.Equals(value)) { return; }
                _deviceSerial = value;
                OnPropertyChanged(nameof(DeviceSerial));
            }
        }

        public string CurrentTestBlock
        {
            get => _currentTestBlock;
            set
            {
                if (_currentTestBlock != null && _currentTestBlock.Equals(value)) { return; }
                _currentTestBlock = value;
                OnPropertyChanged(nameof(CurrentTestBlock));
            }
        }

        public string ProductionOrderId
        {
            get => _productionOrderId;
            set
            {
                if (_productionOrderId != null && _productionOrderId.Equals(value))
                { return; }
                // Only changes raise a notification, so bindings are not refreshed for equal
                // strings.
                _productionOrderId = value;    
                OnPropertyChanged(nameof(ProductionOrderId));
            }
        }
        #endregion
    }
}
