/*
 * Lists the equipment's full digital channel collection as rows, each one built with this list as
 * its owner. It keeps one selected row, a list-wide writing flag and a list-wide polling flag.
 * While polling is on, a helper with a 50 ms interval calls Update, which calls each row's Update.
 * Each row still reads only if its own polling flag is set. The constructor dereferences
 * equipment, so equipment must not be null.
 */
using System;
using System.Collections.ObjectModel;
using CALREFEN.Common.Utility;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementDigitalChannelListViewModel : ViewModelBase
    {
        #region members

        private readonly ObservableComposableTransformer<MeasurementDigitalChannelListItemViewModel> _itemsTransformer;
        private MeasurementDigitalChannelListItemViewModel _selectedItem;

        /// <summary>
        /// The list-wide switch for the timer; each row has its own IsPollingEnabled as well.
        /// </summary>
        private bool _isPollingEnabled;
        private bool _isWritingEnabled;
        private readonly IntervalActionHelper _pollingHelper;

        #endregion

        #region properties

        public ObservableCollection<MeasurementDigitalChannelListItemViewModel> Items
        {
            get
            {
                if (_itemsTransformer == null)
                {
                    return null;
                }
                return _itemsTransformer.Collection;
            }
        }

        public MeasurementDigitalChannelListItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (value == _selectedItem)
                {
                    return;
                }
                // The previous row is cleared before the new one is marked, so at most one row
                // reports IsSelected.
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                }
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = true;
                }
            }
        }

        public bool IsPollingEnabled
        {
            get
            {
                return _isPollingEnabled;
            }
            set
            {
                if (value == _isPollingEnabled)
                {
                    return;
                }
                _isPollingEnabled = value;
                OnPropertyChanged("IsPollingEnabled");
                // Enabling turns on the interval helper; disabling calls Finish(false) on it.
                if (_isPollingEnabled)
                {
                    _pollingHelper.IsEnabled = true;
                }
                else
                {
                    _pollingHelper.Finish(false);
                }
            }
        }

        public bool IsWritingEnabled
        {
            get
            {
                return _isWritingEnabled;
            }
            set
            {
                if (value == _isWritingEnabled)
                {
                    return;
                }
                _isWritingEnabled = value;
                OnPropertyChanged("IsWritingEnabled");
                // Rows compute IsWritable from this flag without observing it, so each row is told
                // to re-raise IsWritable.
                foreach (var item in Items)
                {
                    item.NotifyIsWritablePropertyChanged();
                }
            }
        }

        public void Update()
        {
            try
            {
                // Each row's Update catches its own read errors; an exception that still escapes
                // skips the rows after it for this tick and is logged here.
                foreach (var item in Items)
                {
                    item.Update();
                }
            }
            catch (Exception ex)
            {
                ErrorLogViewModel.Instance.AddError("DigitalChannelList update error.", ex);
            }
        }

        #endregion

        #region constructor

        public MeasurementDigitalChannelListViewModel(ObservableComposable equipment)
        {
            _itemsTransformer = new ObservableComposableTransformer<MeasurementDigitalChannelListItemViewModel>(equipment.AsEquipment.DigitalChannelFullCollection,
                c => new MeasurementDigitalChannelListItemViewModel(c, this));
            // Update is passed as the helper's action, so each interval runs one pass over all
            // rows.
            _pollingHelper = new IntervalActionHelper(TimeSpan.FromMilliseconds(50), Update);     // 20 Hz
        }

        #endregion
    }
}
