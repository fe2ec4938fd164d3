/*
 * Hosts a templated chart control and keeps its axis ranges in step with the view model's
 * HomeBounds. The model is attached on DataContextChanged and detached on Unloaded. Axes and the
 * chart part are only found on Loaded, so Loaded re-attaches the model to the now-known chart. Any
 * HomeBounds change, and each load, resets the visible ranges unless the model asks to ignore the
 * change. Shift at mouse-down switches rubber-band zoom from X-only to XY.
 */
namespace CALREFEN.UI.WPF.ResultView;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Axes;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Result;

[ThemeAwareControlAttribute("Chart.Control")]
public partial class SCClusteredTrendChartView
  : Control
  , IIgnoreHomeBoundsChangeSupport
{
  public static readonly DependencyProperty IgnoreHomeBoundsChangeProperty = DependencyProperty.Register(
    nameof(IgnoreHomeBoundsChange)
    , typeof(bool)
    , typeof(SCClusteredTrendChartView)
    , new PropertyMetadata(false)
  );

  public bool IgnoreHomeBoundsChange {
    get => (bool)GetValue(IgnoreHomeBoundsChangeProperty);
    set => SetValue(IgnoreHomeBoundsChangeProperty, value);
  }

  private SciChartSurface? _chartView;
  private IAxis? _xAxis;
  private IAxis? _yAxis;
  private RubberBandXyZoomModifier? _rubberBandXyZoomModifier;
  private SCClusteredTrendChartViewModel? _model;

  public SCClusteredTrendChartView() {
    this.SetBinding(ThemeManager2Base.ThemeProperty, "Theme.ClusteredTrend");
    // The binding is two-way, so the view's property and the data context's property of the same
    // name follow each other.
    this.SetBinding(IgnoreHomeBoundsChangeProperty, new Binding(nameof(IgnoreHomeBoundsChange)) { Mode = BindingMode.TwoWay });

    this.DataContextChanged += this.SCClusteredTrendChartViewDataContextChanged;
    this.Loaded += this.SCClusteredTrendChartViewLoaded;
    this.Unloaded += this.SCClusteredTrendChartViewUnloaded;
  }

  /// <summary>
  /// The model reference is kept, so a later Loaded can re-attach it.
  /// </summary>
  private void SCClusteredTrendChartViewUnloaded(object sender, RoutedEventArgs e) {
    if( null != this._model ) {
      this._model.Suspendable = null;
      this._model.PropertyChanged -= ModelOnPropertyChanged;
    }
  }

  private void SCClusteredTrendChartViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
    if( null != this._model ) {
      this._model.Suspendable = null;
      this._model.PropertyChanged -= this.ModelOnPropertyChanged;
    }

    this._model = e.NewValue as SCClusteredTrendChartViewModel;

    if( null != this._model ) {
      // Before the first Loaded, _chartView is still null, so Suspendable stays null until Loaded
      // sets it.
      this._model.Suspendable = this._chartView;
      this._model.PropertyChanged += this.ModelOnPropertyChanged;
    }
  }

  private void ModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e) {
    if( e.PropertyName == nameof(SCClusteredTrendChartViewModel.HomeBounds) ) {
      this.UpdateVisibleRange();
    }
  }

  private void SCClusteredTrendChartViewLoaded(object sender, RoutedEventArgs e) {
    // PART_Chart is looked up by name in the applied template. If it is absent, the axes stay null
    // and UpdateVisibleRange does nothing.
    this._chartView = this.Template.FindName("PART_Chart", this) as SciChartSurface;

    if( this._chartView is not null ) {
      this._chartView.MouseLeftButtonDown += ChartViewOnMouseLeftButtonDown;
      this._xAxis = this._chartView.XAxis;
      this._yAxis = this._chartView.YAxis;
      if( this._model is not null ) {
        this._model.Suspendable = this._chartView;
        // Unsubscribing before subscribing keeps a single handler when DataContextChanged already
        // attached this model.
        this._model.PropertyChanged -= this.ModelOnPropertyChanged;
        this._model.PropertyChanged += this.ModelOnPropertyChanged;
      }
    }

    this.UpdateVisibleRange();

    // The zoom modifier is looked up only after the range update. Until it is found, mouse-down
    // leaves zoom mode unchanged.
    this._rubberBandXyZoomModifier = this.Template.FindName("PART_RubberBandXyZoomModifier", this) as RubberBandXyZoomModifier;
  }

  private void ChartViewOnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs) {
    if( this._rubberBandXyZoomModifier is not null ) {
      // Set at each press so the drag that follows uses that moment's key state. Without Shift the
      // zoom is X-only, and with Shift it spans X and Y.
      this._rubberBandXyZoomModifier.IsXAxisOnly = !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
    }
  }

  private void UpdateVisibleRange() {
    // This checks the model's IgnoreHomeBoundsChange, not this control's property, and the two
    // only agree through the two-way binding.
    if( this._model is null || this._chartView is null || this._model.IgnoreHomeBoundsChange ) {
      return;
    }
    if( this._xAxis is null | this._yAxis is null ) {
      return;
    }

    // Chart redraws are suspended before the work is queued, so both axis changes show up as one
    // redraw.
    IUpdateSuspender suspender = this._chartView.SuspendUpdates();

    ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() => {
      try {
        if( this._model is null ) {
          return;
        }

        if( this._model.HomeBounds is null ) {
          return;
        }

        // HomeBounds[0] is the X range and [1] the Y range. Clones are assigned so later axis
        // zooming does not alter the model's stored ranges.
        this._xAxis.VisibleRange = (IRange)this._model.HomeBounds[0]!.Clone();
        this._yAxis.VisibleRange = (IRange)this._model.HomeBounds[1]!.Clone();
      }
      finally {
        // Disposing the suspender in finally resumes drawing even when the early returns above
        // skip the update.
        suspender.Dispose();
      }
    });
  }
}
