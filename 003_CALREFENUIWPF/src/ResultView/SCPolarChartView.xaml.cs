/*
 * Hosts the polar SciChart surface from the control template, keeps the chart's axis ranges in
 * step with the view model's home bounds, and adds the limit overlay. The view model arrives
 * through DataContextChanged, but the surface and axes exist only after Loaded resolves
 * PART_Chart. For that reason both handlers connect the model to the surface and subscribe to its
 * property changes, and Unloaded disconnects them. Each load and each HomeBounds change copies the
 * bounds into the axes while chart updates are suspended.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Axes;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.WPF.ViewModels.Result;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.ResultView;

public class SCPolarChartView : Control, IIgnoreHomeBoundsChangeSupport
{
    /// <summary>
    /// Bound two-way to the data context's property of the same name in the constructor.
    /// </summary>
    public static readonly DependencyProperty IgnoreHomeBoundsChangeProperty =
        DependencyProperty.Register(
            "IgnoreHomeBoundsChange",
            typeof(bool),
            typeof(SCPolarChartView), new PropertyMetadata(false));

    private SciChartSurface _chartView;
    /// <summary>
    /// Internal so the overlay can read their pixel sizes; they stay null until OnLoaded finds the
    /// chart.
    /// </summary>
    internal IAxis _xAxis;
    internal IAxis _yAxis;
    private SCChartViewModelBase _model;
    private ComplexEvaluationDescriptionDisplay _evalDescDisplay;

    public bool IgnoreHomeBoundsChange
    {
        get { return (bool)GetValue(IgnoreHomeBoundsChangeProperty); }
        set { SetValue(IgnoreHomeBoundsChangeProperty, value); }
    }

    public SCPolarChartView()
    {
        // Both bindings use the data context as their source, so they follow whichever view model
        // is set.
        SetBinding(CALREFEN.UI.WPF.Theming.ThemeManager2Base.ThemeProperty, "Theme.Polar");
        SetBinding(IgnoreHomeBoundsChangeProperty, new Binding("IgnoreHomeBoundsChange") { Mode = BindingMode.TwoWay });
        DataContextChanged += OnDataContextChanged;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Detaches from the model so it no longer holds or drives this surface after the control
        // is unloaded.
        if (_model != null)
        {
            _model.Suspendable = null;
            _model.PropertyChanged -= ModelOnPropertyChanged;
        }
    }

    private void OnDataContextChanged(
        object sender,
        DependencyPropertyChangedEventArgs e)
    {
        // Releases the previous view model before taking the new one, so the old model stops
        // suspending this chart and its changes no longer reach it.
        if (_model != null)
        {
            _model.Suspendable = null;
            _model.PropertyChanged -= ModelOnPropertyChanged;
        }

        _model = e.NewValue as SCChartViewModelBase;

        if (_model != null)
        {
            // _chartView is still null if this runs before Loaded; OnLoaded then sets Suspendable
            // again.
            _model.Suspendable = _chartView;
            _model.PropertyChanged += ModelOnPropertyChanged;
        }
    }

    private void ModelOnPropertyChanged(
        object sender,
        System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a HomeBounds change reapplies the axis ranges.
        if (e.PropertyName == nameof(SCChartViewModelBase.HomeBounds))
        {
            UpdateVisibleRange();
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _chartView = Template.FindName("PART_Chart", this) as SciChartSurface;

        if (_chartView != null)
        {
            _xAxis = _chartView.XAxis;
            _yAxis = _chartView.YAxis;

            if (_model != null)
            {
                _model.Suspendable = _chartView;
                // Removing before adding keeps a single subscription when OnDataContextChanged has
                // already subscribed.
                _model.PropertyChanged -= ModelOnPropertyChanged;
                _model.PropertyChanged += ModelOnPropertyChanged;
            }

            // The overlay takes its data and sizes through bindings and its pen settings through
            // theme lookups. Binding through this control's DataContext lets it follow view model
            // changes.
            _evalDescDisplay = new ComplexEvaluationDescriptionDisplay(this);
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.EvaluationDescriptionProperty, new Binding("DataContext.EvaluationDescription") { Source = this});
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.VisibleXRangeProperty, new Binding("VisibleRange") { Source = _xAxis });
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.VisibleYRangeProperty, new Binding("VisibleRange") { Source = _yAxis });
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.XAxisWidthProperty, new Binding("ActualWidth") { Source = _xAxis });
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.YAxisHeightProperty, new Binding("ActualHeight") { Source = _yAxis });
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.LineThicknessProperty, new CALREFEN.UI.WPF.Theming.ThemeLookupExtension("LimitLineThickness"));
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.LineStyleProperty, new CALREFEN.UI.WPF.Theming.ThemeLookupExtension("LimitLineStyle"));
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.NominalColorProperty, new CALREFEN.UI.WPF.Theming.ThemeLookupExtension("LimitNominalColor"));
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.WarningColorProperty, new CALREFEN.UI.WPF.Theming.ThemeLookupExtension("LimitWarningColor"));
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.ErrorColorProperty, new CALREFEN.UI.WPF.Theming.ThemeLookupExtension("LimitErrorColor"));
            BindingOperations.SetBinding(_evalDescDisplay, ComplexEvaluationDescriptionDisplay.ErrorColorProperty, new CALREFEN.UI.WPF.Theming.ThemeLookupExtension("LimitErrorColor"));
            // Index 0 puts the overlay first among the annotation children, so later annotations
            // render above it.
            _chartView.AnnotationOverlaySurface.Children.Insert(0, _evalDescDisplay);
        }

        // Applies the home bounds now that the axes exist, because a HomeBounds change before
        // loading found no chart.
        UpdateVisibleRange();
    }

    private void UpdateVisibleRange()
    {
        if (_model == null || _chartView == null)
        {
            return;
        }

        // When set, the axes keep their current ranges and ignore new home bounds.
        if (_model.IgnoreHomeBoundsChange)
        {
            return;
        }

        if (_xAxis == null ||
            _yAxis == null)
        {
            return;
        }

        // Updates stay suspended until the range assignment finishes; the finally block releases
        // the suspender even on the early returns or an exception.
        var suspender = _chartView.SuspendUpdates();

        // Axis assignments run on the application thread, either immediately or later; the model
        // is checked again because it may have been cleared by then.
        ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
        {
             try
             {
                 if (_model == null)
                 {
                     return;
                 }
     
                 if (_model.HomeBounds == null)
                 {
                     return;
                 }

                 // HomeBounds holds the x range first and the y range second. Cloning gives each
                 // axis its own range object rather than the model's instance.
                 _xAxis.VisibleRange = (IRange)_model.HomeBounds[0].Clone();
                 _yAxis.VisibleRange = (IRange)_model.HomeBounds[1].Clone();
             }
             finally
             {
                 suspender.Dispose();
             }
        });
    }
}
