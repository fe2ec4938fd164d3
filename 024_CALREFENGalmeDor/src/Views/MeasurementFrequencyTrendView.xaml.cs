/*
 * Keeps the trend chart's axes in step with the chart view model's HomeBounds. The view tracks
 * whichever view model becomes the chart's DataContext, hands it the chart as its Suspendable and
 * listens for HomeBounds changes. Unloading detaches the model, and loading attaches it again and
 * applies the current bounds. Each update suspends chart redraws, then on the app thread either
 * clears both axis ranges or animates them to HomeBounds. The IgnoreHomeBoundsChange flag blocks
 * these updates, and holding Ctrl when pressing the left button picks between X-only and XY
 * rubber-band zoom.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals.Axes;
using CALREFEN.GalmeDor.ViewModels;
using CALREFEN.GalmeDor.Views;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ResultView;

namespace CALREFEN.GalmeDor.Views
{
    public partial class MeasurementFrequencyTrendView :
        IIgnoreHomeBoundsChangeSupport
    {
        private MeasurementFrequencyTrendChartViewModel _model;
        
        /// <summary>
        /// While true, UpdateVisibleRange returns at once, so HomeBounds changes made during that
        /// time are dropped rather than applied later.
        /// </summary>
        public bool IgnoreHomeBoundsChange { get; set; }

        public MeasurementFrequencyTrendView() 
        {
            InitializeComponent();
            // The model is taken from the chart's DataContext, not this view's, so swapping the
            // chart's DataContext moves the subscription to the new model.
            this._chartView.DataContextChanged += OnChartViewDataContextChanged;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Releases the model's reference to the chart and stops listening, so a model that
        /// outlives the view does not keep driving it.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_model != null)
            {
                _model.Suspendable = null;
                _model.PropertyChanged -= ModelOnPropertyChanged;
            }
        }

        void OnChartViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_model != null)
            {
                _model.Suspendable = null;
                _model.PropertyChanged -= ModelOnPropertyChanged;
            }

            // A DataContext of any other type leaves _model null, which turns every later update
            // into a no-op.
            _model = e.NewValue as MeasurementFrequencyTrendChartViewModel;
            
            if (_model != null)
            {
                _model.Suspendable = this._chartView;
                _model.PropertyChanged += ModelOnPropertyChanged;
            }
        }

        void ModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a HomeBounds change moves the axes; the view ignores all other property
            // changes.
            if (e.PropertyName == "HomeBounds")
                UpdateVisibleRange();
        }

        /// <summary>
        /// Attaches the model again after an earlier unload and applies the current bounds, because
        /// changes made while unloaded were not tracked.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_model != null)
            {
                _model.Suspendable = this._chartView;
                _model.PropertyChanged += ModelOnPropertyChanged;
            } 
            
            UpdateVisibleRange();
        }

        void ChartViewOnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (_rubberBandXyZoomModifier != null)
            {
                // Pressing Ctrl when the button goes down makes the drag zoom both axes; without
                // Ctrl the zoom changes only the X range.
                _rubberBandXyZoomModifier.IsXAxisOnly =
                    !Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
            }
        }
       
        private void UpdateVisibleRange()
        {
            // Any missing piece or the ignore flag ends the update without touching the axes.
            if (_model == null || _chartView == null ||
                IgnoreHomeBoundsChange)
                return; 

            if (_xAxis == null || _yAxis == null)
                return;

            // Redraws are suspended now, before the posted work runs, and the finally block
            // disposes the suspender even if setting a range throws, so the chart is never left
            // suspended.
            var suspender = this._chartView.SuspendUpdates();
            CALREFEN.UI.WPF.ThreadingOperations.BeginInvokeInAppThread(() =>
            {
                try
                {
                    // Null bounds reset both axes to no fixed range.
                    if (this._model.HomeBounds == null)
                    {
                        this._xAxis.VisibleRange = null;
                        this._yAxis.VisibleRange = null;
                    }
                    else
                    {
                        // Index 0 holds the X range and index 1 the Y range; each axis animates
                        // over 250 ms.
                        this._xAxis.AnimateVisibleRangeTo(this._model.HomeBounds[0], TimeSpan.FromMilliseconds(250d));
                        this._yAxis.AnimateVisibleRangeTo(this._model.HomeBounds[1], TimeSpan.FromMilliseconds(250d));
                    }
                }
                finally
                {
                    suspender.Dispose();
                }
            });
        }
    }
}
