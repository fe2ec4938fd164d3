/*
 * Lists the equipment's system status channels as row view models built by a composable
 * transformer, so rows follow the channel collection. It keeps a single selected row, a list-wide
 * writing switch that each row exposes as IsWritable, and an Update that refreshes every row from
 * its channel.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.Settings;

namespace CALREFEN.GalmeDor.ViewModels;
public class MeasurementSystemStatusChannelListViewModel : ViewModelBase
{
    /// <summary>
    /// Null only if the transformer is missing. The constructor always creates it, so in practice
    /// this returns the transformer's live collection.
    /// </summary>
    public ObservableCollection<MeasurementSystemStatusChannelListItemViewModel> Items
    {
        get
        {
            if (_itemsTransformer == null)
                return null;
            return _itemsTransformer.Collection;
        }
    }
    private MeasurementSystemStatusChannelListItemViewModel _selectedItem;
    public MeasurementSystemStatusChannelListItemViewModel SelectedItem
    {
        get
        {
            return _selectedItem;
        }
        // Old row first, then new, so at most one row reports IsSelected at a time.
        set
        {
            if (ReferenceEquals(value, _selectedItem))
                return;
            // deselect old selection
            if (_selectedItem != null)
                _selectedItem.IsSelected = false;
            _selectedItem = value;
            OnPropertyChanged(nameof(SelectedItem));
            // select new selection. Complete the process
            if (_selectedItem != null)
                _selectedItem.IsSelected = true;
        }
    }

    private bool _isWritingEnabled;
    public bool IsWritingEnabled
    {
        get
        {
            return _isWritingEnabled;
        }
        set
        {
            if (value == _isWritingEnabled)
                return;
            _isWritingEnabled = value;
            OnPropertyChanged(nameof(IsWritingEnabled));
            // Rows read IsWritable from this list, so each is told to raise its own change
            // notification.
            foreach (MeasurementSystemStatusChannelListItemViewModel item in Items)
                item.NotifyIsWritablePropertyChanged();
        }
    }

    /// <summary>
    /// Each row logs its own read errors. This outer catch logs anything that escapes the loop
    /// under a list-level message.
    /// </summary>
    public void Update()
    {
        try
        {
            foreach (MeasurementSystemStatusChannelListItemViewModel item in Items)
                item.Update();
        }
        catch (Exception e)
        {
            ErrorLogViewModel.Instance.AddError("SystemStatusChannelList update error.", e);
        }
    }

    private readonly ObservableComposableTransformer<MeasurementSystemStatusChannelListItemViewModel> _itemsTransformer;

    public MeasurementSystemStatusChannelListViewModel(ObservableComposable equipment)
    {
        // The factory passes this list to each row, which needs it for selection and writability.
        _itemsTransformer = new ObservableComposableTransformer<MeasurementSystemStatusChannelListItemViewModel>(
            equipment.AsEquipment.SystemStatusChannelFullCollection,
            c => new MeasurementSystemStatusChannelListItemViewModel(c, this));
    }
}
