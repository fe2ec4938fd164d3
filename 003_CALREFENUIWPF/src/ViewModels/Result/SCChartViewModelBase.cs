/*
 * Base state for chart view models: home axis ranges with a flag to ignore their changes, the list
 * of graphs, an optional context popup, and a legend hook for subclasses. Each property setter
 * compares the new value by reference or by value and notifies only on a change. SuspendUpdates
 * hands out a suspender from Suspendable when one is set.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals;
using CALREFEN.UI.Base;
using System.Collections.Generic;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public abstract class SCChartViewModelBase : ViewModelBase
    {
        private IRange[] _homeBounds;
        public IRange[] HomeBounds
        {
            get => _homeBounds;
            set
            {
                if (value == _homeBounds)
                {
                    return;
                }

                _homeBounds = value;
                OnPropertyChanged(nameof(HomeBounds));
            }
        }

        private bool _ignoreHomeBoundsChange;

        public bool IgnoreHomeBoundsChange
        {
            get => _ignoreHomeBoundsChange;
            set
            {
                if (value == _ignoreHomeBoundsChange)
                {
                    return;
                }

                _ignoreHomeBoundsChange = value;
                OnPropertyChanged(nameof(IgnoreHomeBoundsChange));
            }
        }

        #region Graphs

        private List<SCGraphViewModelBase> _graphs = new();
        public List<SCGraphViewModelBase> Graphs
        {
            get => _graphs;
            set
            {
                if (value == _graphs)
                {
                    return;
                }

                _graphs = value;
                OnPropertyChanged(nameof(Graphs));
                // Runs after the notification, so an override sees the new list already published;
                // changing the list's items in place triggers neither.
                OnGraphsChanged();
            }
        }

        protected virtual void OnGraphsChanged()
        {
        }

        #endregion

        #region ContextPopup

        private PopupViewModelBase? _contextPopup;

        public PopupViewModelBase? ContextPopup
        {
            get => _contextPopup;
            set
            {
                if (value == _contextPopup)
                {
                    return;
                }

                _contextPopup = value;
                OnPropertyChanged(nameof(ContextPopup));
            }
        }

        #endregion

        public ISuspendable Suspendable { get; set; }

        protected IUpdateSuspender SuspendUpdates()
        {
            // Without a Suspendable, a DummyUpdateSuspender is returned instead of null, so
            // callers can use the result the same way in both cases.
            if (Suspendable == null)
            {
                return new DummyUpdateSuspender();
            }

            return Suspendable.SuspendUpdates();
        }

        /// <summary>
        ///     This method is called in response to user actions when the legend selection is toggled.
        /// </summary>
        public virtual void OnLegendSelectionChanged(ChartLegendEntryListItemViewModel item)
        {
        }

        /// <summary>
        /// A lock object for derived classes to lock on; because it is readonly, every lock on one
        /// instance uses the same object.
        /// </summary>
        protected readonly object UpdateLock = new();
    }
}
