/*
 * Backs the entry list of a chart legend. Each item stands for one result ID, and selecting or
 * deselecting it shows or hides the graphs with that ID on whichever chart kind the owning legend
 * wraps, then notifies that chart and raises the legend's LegendSelectionChanged event. The list
 * uses multiple selection and keeps HasVisibleEntries in step with its items' IsVisible flags
 * whenever the items change or an item's IsVisible changes.
 */
using System;
using System.Linq;
using System.Windows.Media;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public class ChartLegendEntryListItemViewModel : ListItemViewModelBase<ChartLegendEntryListViewModel, ChartLegendEntryListItemViewModel>
    {
        private LazyLocalizationString _label;
        private Color _color;
        private SCScatterGraphMarkerType _markerType;
        private bool _isVisible = true;
        private string _colorThemeEntryKey;

        /// <summary>
        /// Plain charts match graphs by ResultId and SC charts by LegendId; each attached chart is
        /// notified even when its Graphs collection is null, and the legend-wide event fires last,
        /// after all charts have been updated.
        /// </summary>
        protected sealed override void OnIsSelectedChanged()
        {
            if (Legend.Chart != null)
            {
                if (Legend.Chart.Graphs != null)
                {
                    foreach (var graph in Legend.Chart.Graphs.Where(x => x.ResultId == ResultId))
                    {
                        graph.IsVisible = IsSelected;
                    }
                }

                Legend.Chart.OnGraphsChanged();
            }

            if (Legend.SCChart != null)
            {
                if (Legend.SCChart.Graphs != null)
                {
                    foreach (var graph in Legend.SCChart.Graphs.Where(x => ResultId.Equals(x.LegendId)))
                    {
                        graph.IsVisible = IsSelected;
                    }
                }
                
                Legend.SCChart.OnLegendSelectionChanged(this);
            }

            // The Adt chart only receives the notification; no graph visibility is set for it
            // here.
            Legend.AdtChart?.OnLegendSelectionChanged(this);

            Legend.InvokeLegendSelectionChanged();
        }

        public ChartLegendViewModel Legend { get; }

        public Guid ResultId { get; }

        public LazyLocalizationString Label
        {
            get => _label;
            set
            {
                if (value == _label)
                {
                    return;
                }

                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        public Color Color
        {
            get => _color;
            set
            {
                if (value == _color)
                {
                    return;
                }

                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        public SCScatterGraphMarkerType MarkerType
        {
            get => _markerType;
            set
            {
                if (value == _markerType)
                {
                    return;
                }

                _markerType = value;
                OnPropertyChanged(nameof(MarkerType));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                {
                    return;
                }

                _isVisible = value;
                // The owning list recomputes HasVisibleEntries before this change is announced.
                List?.UpdateHasVisibleEntries();

                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public string ColorThemeEntryKey
        {
            get => _colorThemeEntryKey;
            set
            {
                if (value == _colorThemeEntryKey)
                {
                    return;
                }

                _colorThemeEntryKey = value;
                OnPropertyChanged(nameof(ColorThemeEntryKey));
            }
        }

        public ChartLegendEntryListItemViewModel(ChartLegendViewModel legend, Guid resultId)
        {
            Legend = legend;
            ResultId = resultId;
            // The entry starts selected when any graph for this result is already visible on the
            // plain or SC chart, so an entry of a legend that only wraps an Adt chart starts
            // unselected.
            IsSelected = Legend.Chart?.Graphs != null && Legend.Chart.Graphs.Any(x => x.ResultId == ResultId && x.IsVisible) ||
                         Legend.SCChart?.Graphs != null && Legend.SCChart.Graphs.Any(x => ResultId.Equals(x.LegendId) && x.IsVisible);
        }
    }

    public class ChartLegendEntryListViewModel : ListViewModelBase<ChartLegendEntryListViewModel, ChartLegendEntryListItemViewModel>
    {
        private bool _hasVisibleEntries;

        public ChartLegendEntryListViewModel()
        {
            Items = new UIObservableCollection<ChartLegendEntryListItemViewModel>();
            SelectionMode = ListSelectionMode.Multiple;
        }

        public bool HasVisibleEntries
        {
            get => _hasVisibleEntries;
            set
            {
                if (value == _hasVisibleEntries)
                {
                    return;
                }

                _hasVisibleEntries = value;
                OnPropertyChanged(nameof(HasVisibleEntries)); ;
            }
        }

        protected override void OnItemsChanged()
        {
            UpdateHasVisibleEntries();
        }

        internal void UpdateHasVisibleEntries()
        {
            // True when at least one item is visible, and false for an empty list.
            HasVisibleEntries = Items.Any(x => x.IsVisible);
        }
    }

}
