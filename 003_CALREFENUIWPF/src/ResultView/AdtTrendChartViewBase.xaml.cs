/*
 * A chart control base that keeps a set of styling values in dependency properties, each bound to
 * a theme lookup, and pushes every change into the Scene of the AdtTrendChartViewModel found in
 * DataContext. It also turns mouse and key input into zoom, pan, home and context-menu actions on
 * that view model. Left-button drags draw a rubberband and zoom to it. Other buttons pan once
 * dragged far enough, or open the item's context menu when released without dragging. Two nullable
 * anchor fields and a flag carry the gesture from press through move to release or Escape, and at
 * most one gesture is active at a time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.Theming;

namespace CALREFEN.UI.WPF.ResultView
{
  using Math = System.Math;

  public partial class AdtTrendChartViewBase : System.Windows.Controls.UserControl
  {
    #region Dependency properties
    /// <summary>
    /// Every styling property in this region is registered with OnSceneStylingPropertyChanged, so
    /// any change reaches the scene. The DeepPink default is what the property reports when no
    /// other value source, such as the theme binding set in the constructor, supplies one.
    /// </summary>
    public static readonly DependencyProperty UnknownPointColorProperty = DependencyProperty.Register("UnknownPointColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color UnknownPointColor
    {
      get { return (Color) GetValue(UnknownPointColorProperty); }
      set { SetValue(UnknownPointColorProperty, value); }
    }


    /// <summary>
    /// The default is cast to double because a dependency property's default must match its
    /// registered type; a plain int 10 would make registration throw.
    /// </summary>
    public static readonly DependencyProperty UnknownPointSizeProperty = DependencyProperty.Register("UnknownPointSize", typeof(double), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata((double) 10, OnSceneStylingPropertyChanged));

    public double UnknownPointSize
    {
      get { return (double) GetValue(UnknownPointSizeProperty); }
      set { SetValue(UnknownPointSizeProperty, value); }
    }


    public static readonly DependencyProperty InvalidPointColorProperty = DependencyProperty.Register("InvalidPointColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color InvalidPointColor
    {
      get { return (Color) GetValue(InvalidPointColorProperty); }
      set { SetValue(InvalidPointColorProperty, value); }
    }


    public static readonly DependencyProperty InvalidPointSizeProperty = DependencyProperty.Register("InvalidPointSize", typeof(double), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata((double) 10, OnSceneStylingPropertyChanged));

    public double InvalidPointSize
    {
      get { return (double) GetValue(InvalidPointSizeProperty); }
      set { SetValue(InvalidPointSizeProperty, value); }
    }


    public static readonly DependencyProperty NormalPointColorProperty = DependencyProperty.Register("NormalPointColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color NormalPointColor
    {
      get { return (Color) GetValue(NormalPointColorProperty); }
      set { SetValue(NormalPointColorProperty, value); }
    }


    public static readonly DependencyProperty NormalPointSizeProperty = DependencyProperty.Register("NormalPointSize", typeof(double), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata((double) 10, OnSceneStylingPropertyChanged));

    public double NormalPointSize
    {
      get { return (double) GetValue(NormalPointSizeProperty); }
      set { SetValue(NormalPointSizeProperty, value); }
    }


    public static readonly DependencyProperty WarningPointColorProperty = DependencyProperty.Register("WarningPointColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color WarningPointColor
    {
      get { return (Color) GetValue(WarningPointColorProperty); }
      set { SetValue(WarningPointColorProperty, value); }
    }


    public static readonly DependencyProperty WarningPointSizeProperty = DependencyProperty.Register("WarningPointSize", typeof(double), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata((double) 10, OnSceneStylingPropertyChanged));

    public double WarningPointSize
    {
      get { return (double) GetValue(WarningPointSizeProperty); }
      set { SetValue(WarningPointSizeProperty, value); }
    }


    public static readonly DependencyProperty ErrorPointColorProperty = DependencyProperty.Register("ErrorPointColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color ErrorPointColor
    {
      get { return (Color) GetValue(ErrorPointColorProperty); }
      set { SetValue(ErrorPointColorProperty, value); }
    }


    public static readonly DependencyProperty ErrorPointSizeProperty = DependencyProperty.Register("ErrorPointSize", typeof(double), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata((double) 10, OnSceneStylingPropertyChanged));

    public double ErrorPointSize
    {
      get { return (double) GetValue(ErrorPointSizeProperty); }
      set { SetValue(ErrorPointSizeProperty, value); }
    }


    public static readonly DependencyProperty LimitNominalColorProperty = DependencyProperty.Register("LimitNominalColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color LimitNominalColor
    {
      get { return (Color) GetValue(LimitNominalColorProperty); }
      set { SetValue(LimitNominalColorProperty, value); }
    }


    public static readonly DependencyProperty LimitWarningColorProperty = DependencyProperty.Register("LimitWarningColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color LimitWarningColor
    {
      get { return (Color) GetValue(LimitWarningColorProperty); }
      set { SetValue(LimitWarningColorProperty, value); }
    }


    public static readonly DependencyProperty LimitErrorColorProperty = DependencyProperty.Register("LimitErrorColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color LimitErrorColor
    {
      get { return (Color) GetValue(LimitErrorColorProperty); }
      set { SetValue(LimitErrorColorProperty, value); }
    }


    /// <summary>
    /// Line thicknesses default to 1, while point sizes and font size default to 10.
    /// </summary>
    public static readonly DependencyProperty LimitLineThicknessProperty = DependencyProperty.Register("LimitLineThickness", typeof(double), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata((double) 1, OnSceneStylingPropertyChanged));

    public double LimitLineThickness
    {
      get { return (double) GetValue(LimitLineThicknessProperty); }
      set { SetValue(LimitLineThicknessProperty, value); }
    }


    /// <summary>
    /// StrokeStyle properties default to StrokeStyle.Solid and are passed to the scene unchanged,
    /// like every other styling value.
    /// </summary>
    public static readonly DependencyProperty LimitLineStyleProperty = DependencyProperty.Register("LimitLineStyle", typeof(StrokeStyle), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(StrokeStyle.Solid, OnSceneStylingPropertyChanged));

    public StrokeStyle LimitLineStyle
    {
      get { return (StrokeStyle) GetValue(LimitLineStyleProperty); }
      set { SetValue(LimitLineStyleProperty, value); }
    }


    public static readonly DependencyProperty InvalidMarkerLineColorProperty = DependencyProperty.Register("InvalidMarkerLineColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color InvalidMarkerLineColor
    {
      get { return (Color) GetValue(InvalidMarkerLineColorProperty); }
      set { SetValue(InvalidMarkerLineColorProperty, value); }
    }


    public static readonly DependencyProperty InvalidMarkerLineThicknessProperty = DependencyProperty.Register("InvalidMarkerLineThickness", typeof(double), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata((double) 1, OnSceneStylingPropertyChanged));

    public double InvalidMarkerLineThickness
    {
      get { return (double) GetValue(InvalidMarkerLineThicknessProperty); }
      set { SetValue(InvalidMarkerLineThicknessProperty, value); }
    }


    public static readonly DependencyProperty InvalidMarkerLineStyleProperty = DependencyProperty.Register("InvalidMarkerLineStyle", typeof(StrokeStyle), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(StrokeStyle.Solid, OnSceneStylingPropertyChanged));

    public StrokeStyle InvalidMarkerLineStyle
    {
      get { return (StrokeStyle) GetValue(InvalidMarkerLineStyleProperty); }
      set { SetValue(InvalidMarkerLineStyleProperty, value); }
    }


    public static readonly DependencyProperty UnsafeMarkerLineColorProperty = DependencyProperty.Register("UnsafeMarkerLineColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color UnsafeMarkerLineColor
    {
      get { return (Color) GetValue(UnsafeMarkerLineColorProperty); }
      set { SetValue(UnsafeMarkerLineColorProperty, value); }
    }


    public static readonly DependencyProperty UnsafeMarkerLineThicknessProperty = DependencyProperty.Register("UnsafeMarkerLineThickness", typeof(double), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata((double) 1, OnSceneStylingPropertyChanged));

    public double UnsafeMarkerLineThickness
    {
      get { return (double) GetValue(UnsafeMarkerLineThicknessProperty); }
      set { SetValue(UnsafeMarkerLineThicknessProperty, value); }
    }


    public static readonly DependencyProperty UnsafeMarkerLineStyleProperty = DependencyProperty.Register("UnsafeMarkerLineStyle", typeof(StrokeStyle), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(StrokeStyle.Solid, OnSceneStylingPropertyChanged));

    public StrokeStyle UnsafeMarkerLineStyle
    {
      get { return (StrokeStyle) GetValue(UnsafeMarkerLineStyleProperty); }
      set { SetValue(UnsafeMarkerLineStyleProperty, value); }
    }


    public static readonly DependencyProperty AxisColorProperty = DependencyProperty.Register("AxisColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color AxisColor
    {
      get { return (Color) GetValue(AxisColorProperty); }
      set { SetValue(AxisColorProperty, value); }
    }


    public static readonly DependencyProperty GridLineColorProperty = DependencyProperty.Register("GridLineColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color GridLineColor
    {
      get { return (Color) GetValue(GridLineColorProperty); }
      set { SetValue(GridLineColorProperty, value); }
    }


    public static readonly DependencyProperty LabelColorProperty = DependencyProperty.Register("LabelColor", typeof(Color), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

    public Color LabelColor
    {
      get { return (Color) GetValue(LabelColorProperty); }
      set { SetValue(LabelColorProperty, value); }
    }


    public static readonly DependencyProperty LabelFontSizeProperty = DependencyProperty.Register("LabelFontSize", typeof(double), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata((double) 10, OnSceneStylingPropertyChanged));

    public double LabelFontSize
    {
      get { return (double) GetValue(LabelFontSizeProperty); }
      set { SetValue(LabelFontSizeProperty, value); }
    }


    /// <summary>
    /// Like every property here, this is forwarded to the scene under its registered name,
    /// "YAxisMinWidth".
    /// </summary>
    public static readonly DependencyProperty YAxisMinWidthProperty = DependencyProperty.Register("YAxisMinWidth", typeof(double), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata((double) 10, OnSceneStylingPropertyChanged));

    public double YAxisMinWidth
    {
      get { return (double) GetValue(YAxisMinWidthProperty); }
      set { SetValue(YAxisMinWidthProperty, value); }
    }


    /// <summary>
    /// An empty Thickness initializer gives zero on all four sides, so the graphs have no margin
    /// until the theme supplies one.
    /// </summary>
    public static readonly DependencyProperty GraphsMarginProperty = DependencyProperty.Register("GraphsMargin", typeof(Thickness), typeof(AdtTrendChartViewBase), new FrameworkPropertyMetadata(new Thickness() { }, OnSceneStylingPropertyChanged));

    public Thickness GraphsMargin
    {
      get { return (Thickness) GetValue(GraphsMarginProperty); }
      set { SetValue(GraphsMarginProperty, value); }
    }


    /// <summary>
    /// Sends the changed value to the scene under the property's registered name, so the style keys
    /// equal the property names. When DataContext is not the chart view model or Scene is null, the
    /// change is dropped and nothing is kept for later. FontFamily and FlowDirection are not
    /// registered with this callback, so both are resent with every styling change.
    /// </summary>
    protected static void OnSceneStylingPropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
    {
      var control = (AdtTrendChartViewBase) s;
      var viewModel = control.DataContext as ViewModels.Result.AdtTrendChartViewModel;
      viewModel?.Scene?.SetStyle(e.Property.Name, e.NewValue);
      viewModel?.Scene?.SetStyle("FontFamily", control.FontFamily);
      viewModel?.Scene?.SetStyle("FlowDirection", control.FlowDirection);
    }

    #endregion

    #region Mouse handling

    /// <summary>
    /// Anchor of a left-button rubberband zoom in Grid coordinates; non-null only while that drag
    /// is in progress.
    /// </summary>
    private Point? _zoomClickMousePos;
    /// <summary>
    /// Anchor of a non-left-button press. It is non-null from press until release or Escape,
    /// whether or not the press turns into a pan.
    /// </summary>
    private Point? _panClickMousePos;
    /// <summary>
    /// Snapshot of the model's VisibleXRange at the pan press. Every PanTo call starts from this
    /// snapshot, and Escape uses it to restore the original range.
    /// </summary>
    private object _panClickVisibleRange;
    /// <summary>
    /// Becomes true once the pointer has moved the system minimum horizontal drag distance from the
    /// pan anchor. It then stays true until release or Escape, and it separates a drag from a click
    /// that opens the context menu.
    /// </summary>
    private bool _panning;

    /// <summary>
    /// Running zoom or home animations stop on any press, before the checks below. A press with
    /// ClickCount above 1 returns early, so the second click of a double click starts no gesture
    /// and is left to OnMouseDoubleClick. Presses on a button inside the chart also return early,
    /// so those buttons receive their clicks.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      Model?.StopZoomOrHomeAnimations();

      if (e.ClickCount > 1 || (e.OriginalSource as DependencyObject)?.EnumerateAncestors().OfType<System.Windows.Controls.Primitives.ButtonBase>().Any() == true)
        return;

      var mousePos = e.GetPosition(Grid);
      // Each gesture starts only when the other is not active. A second button pressed during a
      // gesture therefore changes no state and only re-captures the mouse.
      if (e.ChangedButton == MouseButton.Left && _panClickMousePos == null)
      {
        // Zoom
        _zoomClickMousePos = mousePos;
      }
      else if (e.ChangedButton != MouseButton.Left && _zoomClickMousePos == null)
      {
        // Pan
        if ((_panClickVisibleRange = Model?.VisibleXRange) != null)
        {
          _panClickMousePos = mousePos;
          // Marking the preview event handled stops both this press and its bubbling MouseDown
          // from being processed further by other elements.
          e.Handled = true;
        }
      }

      // Capture makes the move and release events arrive here even when the pointer leaves the
      // control, which lets the rubberband and pan follow a drag outside the grid.
      CaptureMouse();
    }

    /// <summary>
    /// Releasing any button ends whichever gesture is active, whichever button was pressed.
    /// </summary>
    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
      if (_zoomClickMousePos != null)
      {
        // Zoom
        var clickPos = e.GetPosition(Grid);
        // The zoom needs at least the system minimum horizontal drag distance. With a minimum of
        // 4, a press at X=100 and release at X=102 zooms nothing, but the rubberband is still
        // hidden and the anchor cleared.
        if (Math.Abs(_zoomClickMousePos.Value.X - clickPos.X) >= SystemParameters.MinimumHorizontalDragDistance)
          Model?.ZoomToRect(_zoomClickMousePos.Value, clickPos, true);
        HideRubberband();
        _zoomClickMousePos = null;
      }
      else if (_panClickMousePos != null)
      {
        // Pan
        if (!_panning)
        {
          // open context menu
          var itemViewModel = this.EnumerateAncestors().OfType<FrameworkElement>().Select(x => x.DataContext).OfType<ViewModels.ResultView.ResultViewItemResultViewModelBase>().FirstOrDefault();
          if (itemViewModel?.ContextCommandsEnabled == true)
            itemViewModel.ContextCommands.Open(null);
        }

        _panning = false;
        _panClickMousePos = null;
        _panClickVisibleRange = null;
      }

      ReleaseMouseCapture();
    }

    /// <summary>
    /// A double click outside any inner button resets the view through Home. Its first click has
    /// already been handled as an ordinary press and release.
    /// </summary>
    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
      if ((e.OriginalSource as DependencyObject)?.EnumerateAncestors().OfType<System.Windows.Controls.Primitives.ButtonBase>().Any() == true)
        return;

      Model?.Home(true);
    }

    /// <summary>
    /// Wheel input over inner buttons is ignored, as it is for presses.
    /// </summary>
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      if ((e.OriginalSource as DependencyObject)?.EnumerateAncestors().OfType<System.Windows.Controls.Primitives.ButtonBase>().Any() == true)
        return;

      // The factor is 1.00215 raised to minus the wheel delta. One notch with Delta=120 gives
      // about 0.773, and Delta=-120 gives about 1.294. The two are reciprocals, so one notch each
      // way returns to the same scale, and ZoomByAt uses the pointer position in Grid as the fixed
      // point.
      var delta = Math.Pow(1.00215, -e.Delta);
      Model?.ZoomByAt(delta, e.GetPosition(Grid), true);
    }

    /// <summary>
    /// Without an active gesture, moves do nothing.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      var mousePos = e.GetPosition(Grid);
      if (_zoomClickMousePos != null)
      {
        // Zoom
        UpdateRubberband(_zoomClickMousePos.Value, e.GetPosition(Grid));
      }
      else if (_panClickMousePos != null)
      {
        // Pan
        if (Math.Abs(_panClickMousePos.Value.X - mousePos.X) >= SystemParameters.MinimumHorizontalDragDistance)
          _panning = true;

        // PanTo always receives the original press position and range snapshot together with the
        // current position. Each move is computed from the press state instead of adding small
        // steps, so moving back to the anchor restores the starting range.
        if (_panning)
          Model.PanTo(_panClickMousePos.Value, _panClickVisibleRange, e.GetPosition(Grid));
      }
    }

    /// <summary>
    /// Escape cancels any gesture and stops animations. Home resets the view the same way a double
    /// click does.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Escape:
          Model?.StopZoomOrHomeAnimations();
          // A zoom drag is cancelled without zooming: the rubberband is hidden and the anchor
          // cleared.
          if (_zoomClickMousePos != null)
          {
            HideRubberband();
            _zoomClickMousePos = null;
          }
          else if (_panClickMousePos != null)
          {
            // A pan is undone by panning from the anchor to the anchor over the saved range, which
            // puts back the range seen at the press. A press that never became a pan is just
            // cleared, so its release will not open the context menu.
            if (_panning)
              Model?.PanTo(_panClickMousePos.Value, _panClickVisibleRange, _panClickMousePos.Value);

            _panning = false;
            _panClickMousePos = null;
            _panClickVisibleRange = null;
          }

          // Capture is released here because the release after Escape finds no active gesture.
          ReleaseMouseCapture();
          break;

        case Key.Home:
          Model?.Home(true);
          break;
      }
    }

    /// <summary>
    /// Shows a full-height band between the two X positions, in either order. A band narrower than
    /// the system minimum horizontal drag distance is hidden, the same threshold the release uses,
    /// so a visible band means the release will zoom.
    /// </summary>
    private void UpdateRubberband(Point fromMousePos, Point toMousePos)
    {
      var left = Math.Min(fromMousePos.X, toMousePos.X);
      var right = Math.Max(fromMousePos.X, toMousePos.X);
      if (right - left < SystemParameters.MinimumHorizontalDragDistance)
      {
        HideRubberband();
      }
      else
      {
        // Both margins are clamped at zero so the band stays inside the grid while a captured drag
        // goes past its edges. With ActualWidth 500 and a drag from 100 to 300, the margins are
        // left 100 and right 199; the extra 1 is taken off the right margin.
        Rubberband.Margin = new Thickness(Math.Max(0.0, left), 0.0, Math.Max(0.0, Grid.ActualWidth - right - 1.0), 0.0);
        Rubberband.Visibility = Visibility.Visible;
      }
    }

    private void HideRubberband()
    {
      Rubberband.Visibility = Visibility.Collapsed;
    }
    #endregion

    #region Misc
    /// <summary>
    /// Null when DataContext is not the chart view model. The handlers call it with
    /// null-conditional access, except the pan move, which runs only after a pan press found a
    /// non-null visible range.
    /// </summary>
    private ViewModels.Result.AdtTrendChartViewModel Model => DataContext as ViewModels.Result.AdtTrendChartViewModel;

    /// <summary>
    /// Only subclasses can construct this control, and each passes the name of its theme. A name
    /// "X" binds ThemeProperty to the path "Theme.X" on the data context. Each styling property
    /// then gets a theme lookup keyed by its own registered name. Every dependency property
    /// registered above gets such a binding, while FontFamily and FlowDirection get none.
    /// </summary>
    protected AdtTrendChartViewBase(string themeName)
    {
      SetBinding(ThemeManager2Base.ThemeProperty, "Theme." + themeName);

      // Color settings
      SetBinding(LimitNominalColorProperty, new ThemeLookupExtension("LimitNominalColor"));
      SetBinding(LimitWarningColorProperty, new ThemeLookupExtension("LimitWarningColor"));
      SetBinding(LimitErrorColorProperty, new ThemeLookupExtension("LimitErrorColor"));
      SetBinding(LimitLineThicknessProperty, new ThemeLookupExtension("LimitLineThickness"));
      SetBinding(LimitLineStyleProperty, new ThemeLookupExtension("LimitLineStyle"));
      SetBinding(InvalidMarkerLineColorProperty, new ThemeLookupExtension("InvalidMarkerLineColor"));
      SetBinding(InvalidMarkerLineThicknessProperty, new ThemeLookupExtension("InvalidMarkerLineThickness"));
      SetBinding(InvalidMarkerLineStyleProperty, new ThemeLookupExtension("InvalidMarkerLineStyle"));
      SetBinding(UnsafeMarkerLineColorProperty, new ThemeLookupExtension("UnsafeMarkerLineColor"));
      SetBinding(UnsafeMarkerLineThicknessProperty, new ThemeLookupExtension("UnsafeMarkerLineThickness"));
      SetBinding(UnsafeMarkerLineStyleProperty, new ThemeLookupExtension("UnsafeMarkerLineStyle"));
      SetBinding(UnknownPointColorProperty, new ThemeLookupExtension("UnknownPointColor"));
      SetBinding(UnknownPointSizeProperty, new ThemeLookupExtension("UnknownPointSize"));
      SetBinding(InvalidPointColorProperty, new ThemeLookupExtension("InvalidPointColor"));
      SetBinding(InvalidPointSizeProperty, new ThemeLookupExtension("InvalidPointSize"));
      SetBinding(NormalPointColorProperty, new ThemeLookupExtension("NormalPointColor"));
      SetBinding(NormalPointSizeProperty, new ThemeLookupExtension("NormalPointSize"));
      SetBinding(WarningPointColorProperty, new ThemeLookupExtension("WarningPointColor"));
      SetBinding(WarningPointSizeProperty, new ThemeLookupExtension("WarningPointSize"));
      SetBinding(ErrorPointColorProperty, new ThemeLookupExtension("ErrorPointColor"));
      SetBinding(ErrorPointSizeProperty, new ThemeLookupExtension("ErrorPointSize"));
      SetBinding(AxisColorProperty, new ThemeLookupExtension("AxisColor"));
      SetBinding(GridLineColorProperty, new ThemeLookupExtension("GridLineColor"));
      SetBinding(LabelColorProperty, new ThemeLookupExtension("LabelColor"));
      SetBinding(LabelFontSizeProperty, new ThemeLookupExtension("LabelFontSize"));
      SetBinding(YAxisMinWidthProperty, new ThemeLookupExtension("YAxisMinWidth"));
      SetBinding(GraphsMarginProperty, new ThemeLookupExtension("GraphsMargin"));
      // Builds the XAML content, including the Grid and Rubberband elements used by the input
      // handlers, after all theme bindings are in place.
      InitializeComponent();
    }
    #endregion
  }
}
