/*
 * Builds the rows for one equipment object and drives their polling and writing. A transformer
 * creates one row for each channel in the equipment's full numerical channel collection and gives
 * each row this list as its owner. An interval helper built with a 50 ms period runs Update while
 * polling is enabled, and Update asks each row to refresh. The list also keeps a single selected
 * row and pushes the list-wide writing switch down to the rows.
 */
using System;
using System.Collections.ObjectModel;

using CALREFEN.Common.Utility;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

using CALREFEN.GalmeDor.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementNumericalChannelListViewModel : ViewModelBase
    {
        #region Closure

        private readonly ObservableComposableTransformer<MeasurementNumericalChannelListItemViewModel> _itemsTransformer;
        private MeasurementNumericalChannelListItemViewModel _selectedItem;
        private bool _isPollingEnabled;
        private bool _isWritingEnabled;
        
        private readonly IntervalActionHelper _pollingHelper;
        #endregion // Closure

        #region Properties

        public ObservableCollection<MeasurementNumericalChannelListItemViewModel> Items
        {
            get { return _itemsTransformer == null ? null : _itemsTransformer.Collection; }
        }

        public MeasurementNumericalChannelListItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            // The old row is cleared before the change is announced and the new row is marked
            // after it, so at most one row has IsSelected true. Assigning null clears the
            // selection.
            set
            {
                if (value == _selectedItem)
                {
                    return;
                }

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
            get { return _isPollingEnabled; }
            // Turning polling on enables the helper that runs Update every 50 ms. Turning it off
            // calls Finish(false) on the helper rather than resetting its IsEnabled.
            set
            {
                if (value == _isPollingEnabled)
                {
                    return;
                }

                _isPollingEnabled = value;
                OnPropertyChanged("IsPollingEnabled");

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
            get { return _isWritingEnabled; }
            set
            {
                if (value == _isWritingEnabled)
                {
                    return;
                }

                _isWritingEnabled = value;
                OnPropertyChanged("IsWritingEnabled");

                // Each row's IsWritable depends on this flag, so every row is told to raise its
                // own change.
                foreach (var viewModel in Items)
                {
                    viewModel.NotifyIsWritablePropertyChanged();
                }
            }
        }
        
        #endregion // Properties

        #region Methods

        /// <summary>
        /// Errors while reading are caught inside each row. Anything that still escapes, whether
        /// from a row or from enumerating Items, ends this pass for the remaining rows and is
        /// logged once.
        /// </summary>
        public void Update()
        {
            try
            {
                foreach (var viewModel in Items)
                {
                    viewModel.Update();
                }
            }
            catch (Exception ex)
            {
                ErrorLogViewModel.Instance.AddError("NumericalChannelList update error.", ex);
            }
        }

        public MeasurementNumericalChannelListViewModel(ObservableComposable equipment)
        {
            // The factory passes this list to every row, which lets rows set SelectedItem and read
            // IsWritingEnabled.
            _itemsTransformer = new ObservableComposableTransformer<MeasurementNumericalChannelListItemViewModel>(
                equipment.AsEquipment.NumericalOutputChannelFullCollection,
                (c) => { return new MeasurementNumericalChannelListItemViewModel(c, this); }, null);

            // Update is the action the helper runs at the 50 ms interval once IsPollingEnabled
            // switches it on.
            _pollingHelper = new IntervalActionHelper(TimeSpan.FromMilliseconds(50), Update);
        }

        #endregion // Methods
    }
}
