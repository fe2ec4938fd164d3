/*
 * Holds the collection of result list items and the one selected spectrum across all of them. A
 * weak collection-change listener clears that selection when the items it belongs to leave the
 * list. A one-second timer started in the constructor adds a measurement frequency sample to every
 * item. It then rebuilds the trend chart's line graphs and home bounds from the union of the
 * items' data ranges.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Common.Extensions;
using CALREFEN.Babel;
using CALREFEN.Common.Utility;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using CALREFEN.UI.UIRequirements;
using CALREFEN.UI.WPF.ViewModels.Result;
using Float32 = System.Single;
using TypeConverter = System.ComponentModel.TypeConverter;

namespace CALREFEN.GalmeDor.ViewModels;
public class MeasurementResultListViewModel : ViewModelBase, IWeakEventListener
{
    #region Properties

    private ObservableCollection<MeasurementResultListItemViewModel> _items;
    public ObservableCollection<MeasurementResultListItemViewModel> Items
    {
        get
        {
            return _items;
        }
        // Swapping the collection moves the weak listener from the old instance to the new one and
        // clears the selection, because the selected spectrum may belong to an item that is no
        // longer listed.
        set
        {
            if (ReferenceEquals(value, _items))
                return;
            
            if (_items != null)
                CollectionChangedEventManager.RemoveListener(_items, this);
            _items = value;
            OnPropertyChanged(nameof(Items));
            SelectedSpectrum = null;
            if (_items != null)
                CollectionChangedEventManager.AddListener(_items, this);
        }
    }

    private MeasurementResultListSpectrumViewModel _selectedSpectrum;
    public MeasurementResultListSpectrumViewModel SelectedSpectrum
    {
        get
        {
            return _selectedSpectrum;
        }
        // The old row is deselected before the field changes. The new row's IsSelected setter
        // writes back into this property, and that call returns at once because the field already
        // holds it.
        set
        {
            if (ReferenceEquals(value, _selectedSpectrum))
                return;
            // deselect old selection
            if (_selectedSpectrum != null)
                _selectedSpectrum.IsSelected = false;
            _selectedSpectrum = value;
            OnPropertyChanged(nameof(SelectedSpectrum));
            // select new selection. Complete the process
            if (_selectedSpectrum != null)
                _selectedSpectrum.IsSelected = true;
        }
    }

    /// <summary>
    /// Returns true for every event, so the weak event manager always treats it as handled. Add and
    /// Move leave the selection alone.
    /// </summary>
    public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
        if (SelectedSpectrum == null)
            return true;
        if (managerType == typeof(CollectionChangedEventManager) && ReferenceEquals(sender, _items))
        {
            NotifyCollectionChangedEventArgs ne = (NotifyCollectionChangedEventArgs)e;
            switch (ne.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    // Clear selection if the composable of the selected item is removed
                    if (ne.OldItems.Cast<MeasurementResultListItemViewModel>().Any(item => ReferenceEquals(SelectedSpectrum.Composable, item.Composable)))
                        SelectedSpectrum = null;
                    break;
                case NotifyCollectionChangedAction.Reset:
                    SelectedSpectrum = null;
                    break;
            }
        }
        return true;
    }

    public MeasurementFrequencyTrendChartViewModel Chart { get; private set; }

    public RelayCommand ResetFrequencyTrendCommand { get; private set; }

    private void ResetFrequencyTrend()
    {
        if (Items != null)
            foreach(MeasurementResultListItemViewModel item in Items)
            {
                item.Details.ResetMeasurementFrequencyData();
            }
    }
    
    public IntervalActionHelper MeasurementFrequencyTrendUpdateTimer { get; private set; }

    /// <summary>
    /// Each tick takes one timestamp and passes it to every item's AddMeasurementFrequencyEntry, so
    /// all series get an entry at the same instant. The graph list is rebuilt on each tick and
    /// copies each item's visibility and colour as they are at that tick.
    /// </summary>
    private void UpdateMeasurementFrequencyTrend()
    {
        DateTime now = CalrefenDateTime.Now;

        List<SCGraphViewModelBase> graphs = new();
        List<IRange> xRanges = new();
        List<IRange> yRanges = new();

        if (Items != null)
        {
            foreach (MeasurementResultListItemViewModel item in Items)
            {
                item.Details.AddMeasurementFrequencyEntry(now);
                xRanges.Add(item.Details.MeasurementFrequencyData.XRange);
                yRanges.Add(item.Details.MeasurementFrequencyData.YRange);
                graphs.Add(new SCLineGraphViewModel()
                {
                    Data = item.Details.MeasurementFrequencyData,
                    IsVisible = item.IsVisible,
                    StrokeColor = item.Color
                });
            }
        }

        IRange totalXRange = null;
        // Ranges that are not yet defined, such as those of series with no samples, are left out
        // of the union. If none is defined, the matching bound stays null.
        IRange? firstXRange = xRanges.FirstOrDefault(x => x.IsDefined);
        if (firstXRange != null)
            totalXRange = xRanges.Where(x => x.IsDefined).Aggregate(firstXRange, (x, y) => x.Union(y));

        IRange? totalYRange = null;
        IRange? firstYRange = yRanges.FirstOrDefault(x => x.IsDefined);
        if (firstYRange != null)
        {
            totalYRange = yRanges.Where(x => x.IsDefined).Aggregate(firstYRange, (x, y) => x.Union(y));
            // A range flagged IsZero, for example Min 3 and Max 3, is widened by 1.0 on each side
            // to 2 and 4, so the chart gets a non-empty Y span. The cast assumes the Y range holds
            // doubles.
            if (totalYRange.IsZero)
            {
                IRange<double> range = (IRange<double>)totalYRange;
                range.Min -= 1.0;
                range.Max += 1.0;
            }
        }

        Chart.Graphs = graphs;
        // Home bounds are set only when both axes have a defined union. Otherwise they are null.
        Chart.HomeBounds = totalXRange != null && totalYRange != null ? new[] { totalXRange, totalYRange } : null;
    }
    
    #endregion

    public MeasurementResultListViewModel()
    {
        Chart = new MeasurementFrequencyTrendChartViewModel();
        ResetFrequencyTrendCommand = new RelayCommand(ResetFrequencyTrend);
        // The timer is enabled as it is created, so sampling begins as soon as the view model
        // exists, even before Items is assigned.
        MeasurementFrequencyTrendUpdateTimer = new IntervalActionHelper(TimeSpan.FromSeconds(1.0), UpdateMeasurementFrequencyTrend) { IsEnabled = true };
    }
}

public class MeasurementFrequencyTrendChartViewModel : SCChartViewModelBase
{
}
