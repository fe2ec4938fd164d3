/*
 * A WPF control that hosts one or two SciChart surfaces from its template and keeps their axis
 * ranges and annotations in step with its data context. The constructor binds dependency
 * properties to the data context for the home bounds, the region of interest, the annotation list
 * and the ignore flag. Their change callbacks call UpdateVisibleRange,
 * UpdateRegionOfInterestAnnotation or UpdateAnnotations, which do nothing until OnApplyTemplate
 * has found the "PART_Chart" surface; OnApplyTemplate then runs them once. Visible ranges are read
 * from the raw bounds on SpectrumChartViewModelExt, and annotation descriptions become SciChart
 * line, point and box annotations on the main surface. A left mouse press sets the rubber-band
 * zoom to X-only, or to X and Y when Ctrl is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Result;
using DoubleRange = Abt.Controls.SciChart.DoubleRange;

namespace CALREFEN.UI.WPF.ResultView
{
    public class SpectrumChartView : Control, IIgnoreHomeBoundsChangeSupport
    {
        /// <summary>
        /// Main surface from "PART_Chart", null until OnApplyTemplate finds it; the X and Y ranges
        /// and every annotation go here, all on the Y axis "A0".
        /// </summary>
        private SciChartSurface _chartView;
        /// <summary>
        /// Optional second surface from "PART_Chart2"; only its Y axis is set, from the delta
        /// bounds.
        /// </summary>
        private SciChartSurface _chartView2;
        /// <summary>
        /// Zoom modifiers looked up in the template; their IsXAxisOnly flag is set on each left
        /// mouse press.
        /// </summary>
        private RubberBandXyZoomModifier _rubberBandXyZoomModifier;
        private RubberBandXyZoomModifier _rubberBandXyZoomModifier2;

        public static readonly DependencyProperty IgnoreHomeBoundsChangeProperty = DependencyProperty.Register(
            "IgnoreHomeBoundsChange", typeof(bool), typeof(SpectrumChartView),
            new PropertyMetadata(false, OnIgnoreHomeBoundsPropertyChanged));

        /// <summary>
        /// Only a change to false re-applies the ranges at once, so bounds held back while ignoring
        /// take effect; setting it to true does nothing here. UpdateVisibleRange checks the view
        /// model's own flag rather than this property, so the two agree only through the one-way
        /// binding made in the constructor.
        /// </summary>
        private static void OnIgnoreHomeBoundsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpectrumChartView view = (SpectrumChartView) d;
            if (!view.IgnoreHomeBoundsChange)
                view.UpdateVisibleRange(TimeSpan.Zero);
        }

        public bool IgnoreHomeBoundsChange
        {
            get { return (bool) GetValue(IgnoreHomeBoundsChangeProperty); }
            set { SetValue(IgnoreHomeBoundsChangeProperty, value); }
        }

        /// <summary>
        /// Range in X data units for the shaded box; null removes the box.
        /// </summary>
        public static readonly DependencyProperty AbsoluteRegionOfInterestProperty = DependencyProperty.Register(
            "AbsoluteRegionOfInterest", typeof(DoubleRange), typeof(SpectrumChartView),
            new PropertyMetadata(null, RegionOfInterestChanged));

        /// <summary>
        /// One shared converter, used by every instance, turns theme and annotation colors into
        /// brushes.
        /// </summary>
        private static readonly ColorToBrushConverter ColorToBrushConverter = new ColorToBrushConverter();
        

        /// <summary>
        /// A change that arrives before the template is applied is ignored here; OnApplyTemplate
        /// draws the box later.
        /// </summary>
        private static void RegionOfInterestChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpectrumChartView view = (SpectrumChartView) d;
            if (view._chartView == null) return;

            view.UpdateRegionOfInterestAnnotation();
        }


        /// <summary>
        /// The box is found by its Name, so the old one is removed before a new one is added and
        /// repeated changes do not stack boxes.
        /// </summary>
        private void UpdateRegionOfInterestAnnotation()
        {
            if (_chartView == null) return;

            var oldAnnotation = _chartView.Annotations.OfType<BoxAnnotation>().FirstOrDefault(x => x.Name == "AbsoluteRegionOfInterest");
            if (oldAnnotation != null) 
                _chartView.Annotations.Remove(oldAnnotation);

            var regionOfInterest = AbsoluteRegionOfInterest;

            if (regionOfInterest != null)
            {
                // RelativeY with Y1 = 0 and Y2 = 1 spans the full plot height while X1 and X2 stay
                // in data units; a region of 400..700 shades from x = 400 to x = 700, top to
                // bottom.
                var boxAnnotation = new BoxAnnotation()
                {
                    CoordinateMode = AnnotationCoordinateMode.RelativeY,
                    X1 = regionOfInterest.Min, X2 = regionOfInterest.Max, Y1 = 0d, Y2 = 1d, YAxisId = "A0",
                    Name = "AbsoluteRegionOfInterest",
                    
                };
                
                // Border and fill are bound through theme lookups rather than set once, and colors
                // pass through the converter to become brushes.
                boxAnnotation.SetBinding(BorderBrushProperty, new ThemeLookupExtension("RegionOfInterestBorderColor") {Converter = ColorToBrushConverter});
                boxAnnotation.SetBinding(BorderThicknessProperty, new ThemeLookupExtension("RegionOfInterestBorderThickness"));

                boxAnnotation.SetBinding(BackgroundProperty, new ThemeLookupExtension("RegionOfInterestFillColor") {Converter = ColorToBrushConverter});


                // Drawn below the chart so the series stay visible over the fill.
                boxAnnotation.AnnotationCanvas = AnnotationCanvas.BelowChart;

                _chartView.Annotations.Add(boxAnnotation);
            }
        }

        public DoubleRange AbsoluteRegionOfInterest
        {
            get { return (DoubleRange) GetValue(AbsoluteRegionOfInterestProperty); }
            set { SetValue(AbsoluteRegionOfInterestProperty, value); }
        }

        /// <summary>
        /// Callbacks fire only when a different list instance is assigned; items added to or
        /// removed from the same List raise no change here.
        /// </summary>
        public static readonly DependencyProperty AnnotationsProperty = DependencyProperty.Register("Annotations", typeof(List<ChartAnnotationBase>), typeof(SpectrumChartView), new PropertyMetadata(null, AnnotationsChanged));

        private static void AnnotationsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpectrumChartView view = (SpectrumChartView)d;
            if (view._chartView == null) return;

            view.UpdateAnnotations();
        }


        /// <summary>
        /// Clears every annotation on the main surface, including the region box, redraws that box
        /// first and then translates each entry; entries of other types are skipped. Callers check
        /// that _chartView is set, as this method does not. SuspendUpdates holds redrawing until
        /// the using block ends.
        /// </summary>
        private void UpdateAnnotations()
        {
            using (_chartView.SuspendUpdates())
            {
                _chartView.Annotations.Clear();
                UpdateRegionOfInterestAnnotation();

                var annotations = Annotations;
                // A null or empty list leaves only the region box.
                if (annotations == null || !annotations.Any())
                    return;

                foreach (var annotation in annotations)
                {
                    AxisAnnotationBase axisAnnotation = annotation as AxisAnnotationBase;
                    if (axisAnnotation != null)
                    {
                        LineAnnotationWithLabelsBase newAnnotation;

                        // An X-axis entry becomes a vertical line at Position in X data units,
                        // spanning the full height; any other axis entry becomes a horizontal line
                        // at Position on axis "A0", spanning the full width.
                        if (axisAnnotation is XAxisAnnotation)
                            newAnnotation = new VerticalLineAnnotation()
                            {
                                CoordinateMode = AnnotationCoordinateMode.RelativeY, X1 = axisAnnotation.Position, Y1 = 0d, Y2 = 1d, YAxisId = "A0",
                            };
                        else
                            newAnnotation = new HorizontalLineAnnotation()
                            {
                                CoordinateMode = AnnotationCoordinateMode.RelativeX, X1 = 0d, X2 = 1d,  Y1 = axisAnnotation.Position, YAxisId = "A0",
                                HorizontalAlignment = HorizontalAlignment.Stretch
                            };

                        // The label text comes from ToString; LabelInside places it at the bottom
                        // left of the line, otherwise at the bottom right.
                        if (axisAnnotation.Label != null)
                        {
                            var labelItem = new AnnotationLabel()
                            {
                                BorderThickness = new Thickness(0), 
                                Text = axisAnnotation.Label.ToString(),
                                LabelPlacement = axisAnnotation.LabelInside ? LabelPlacement.BottomLeft : LabelPlacement.BottomRight,
                            };

                            // A theme key, when given, takes precedence over the fixed
                            // LabelBackgroundColor; the stroke below follows the same rule.
                            if (axisAnnotation.LabelBackgroundColorThemeKey != null)
                            {
                                labelItem.SetBinding(BackgroundProperty, new ThemeLookupExtension(axisAnnotation.LabelBackgroundColorThemeKey)
                                {
                                    Converter = ColorToBrushConverter
                                });
                            }
                            else
                            {
                                labelItem.Background = ColorToBrushConverter.Convert(axisAnnotation.LabelBackgroundColor, null, null, null) as Brush;
                            }

                            // Foreground and font size always come from theme keys, with no
                            // fixed-value fallback.
                            labelItem.SetBinding(ForegroundProperty, new ThemeLookupExtension(axisAnnotation.LabelColorThemeKey) {Converter = ColorToBrushConverter});
                            labelItem.SetBinding(FontSizeProperty, new ThemeLookupExtension(axisAnnotation.FontSizeThemeKey));

                            newAnnotation.AnnotationLabels.Add(labelItem);
                        }

                        if (axisAnnotation.LineColorThemeKey != null)
                        {
                            newAnnotation.SetBinding(LineAnnotationBase.StrokeProperty, new ThemeLookupExtension(axisAnnotation.LineColorThemeKey)
                            {
                                Converter = ColorToBrushConverter
                            });
                        }
                        else
                        {
                            newAnnotation.Stroke = ColorToBrushConverter.Convert(axisAnnotation.LineColor, null, null, null) as Brush;
                        }

                        newAnnotation.SetBinding(LineAnnotationBase.StrokeThicknessProperty, new ThemeLookupExtension(axisAnnotation.LineThicknessThemeKey));


                        // Each entry chooses its own layer, below or above the series.
                        newAnnotation.AnnotationCanvas = axisAnnotation.BelowChart ? AnnotationCanvas.BelowChart : AnnotationCanvas.AboveChart;
                        _chartView.Annotations.Add(newAnnotation);


                    }
                    else
                    {
                        // A point becomes a 7×7 circle. The left anchor plus a −3.5 margin moves
                        // it back by half its width, so it is centered horizontally on (X, Y); the
                        // center anchor centers it vertically.
                        PointAnnotation point = annotation as PointAnnotation;
                        if (point != null)
                        {
                            var newAnnotation = new CustomAnnotation()
                            {
                                X1 = point.X, X2 = point.X, Y1 = point.Y, Y2 = point.Y,
                                CoordinateMode = AnnotationCoordinateMode.Absolute,
                                HorizontalAnchorPoint = HorizontalAnchorPoint.Left,
                                VerticalAnchorPoint = VerticalAnchorPoint.Center, YAxisId = "A0",
                                AnnotationCanvas = point.BelowChart ? AnnotationCanvas.BelowChart : AnnotationCanvas.AboveChart,

                                Content = new Ellipse() {Width = 7, Height = 7, Margin = new Thickness(-3.5, 0, 0, 0), Fill = ColorToBrushConverter.Convert(point.Color, null, null, null) as Brush, UseLayoutRounding = false},
                            };
                            
                                newAnnotation.AnnotationCanvas = AnnotationCanvas.AboveChart;
                            
                            _chartView.Annotations.Add(newAnnotation);
                        }
                        else
                        {
                            AreaAnnotation area = annotation as AreaAnnotation;
                            if (area != null)
                            {
                                // An area becomes a box. Both flags relative give Relative, X only
                                // gives RelativeX, Y only gives RelativeY, and neither gives
                                // Absolute. For example, XRelative true and YRelative false give
                                // RelativeX: X1 and X2 are fractions 0..1 of the width, while Y1
                                // and Y2 are data values.
                                var newAnnotation = new BoxAnnotation()
                                {
                                    X1 = area.X1,
                                    Y1 = area.Y1,
                                    X2 = area.X2,
                                    Y2 = area.Y2,
                                    Background = ColorToBrushConverter.Convert(area.Color, null, null, null) as Brush,
                                    CoordinateMode = area.XRelative ? area.YRelative ? AnnotationCoordinateMode.Relative : AnnotationCoordinateMode.RelativeX : area.YRelative ? AnnotationCoordinateMode.RelativeY : AnnotationCoordinateMode.Absolute,
                                    AnnotationCanvas = area.BelowChart ? AnnotationCanvas.BelowChart : AnnotationCanvas.AboveChart,
                                    YAxisId = "A0"
                                };

                                // The theme binding replaces the fixed Background set in the
                                // initializer.
                                if (area.ColorThemeKey != null)
                                    newAnnotation.SetBinding(BackgroundProperty, new ThemeLookupExtension(area.ColorThemeKey) {Converter = ColorToBrushConverter});

                                _chartView.Annotations.Add(newAnnotation);
                            }
                        }
                    }
                }
            }
        }

        public List<ChartAnnotationBase> Annotations
        {
            get { return (List<ChartAnnotationBase>)GetValue(AnnotationsProperty); }
            set { SetValue(AnnotationsProperty, value); }
        }


        /// <summary>
        /// The Rect value is not read here; a change to it only triggers a fresh read of the raw
        /// bounds from the view model.
        /// </summary>
        static readonly DependencyProperty HomeBoundsProperty = DependencyProperty.Register(
            "HomeBounds", typeof(System.Windows.Rect), typeof(SpectrumChartView), new PropertyMetadata(OnRawScalePropertyChanged));

        /// <summary>
        /// Bound only in OnApplyTemplate, and only when the second surface exists.
        /// </summary>
        static readonly DependencyProperty DeltaHomeBoundsProperty = DependencyProperty.Register(
            "DeltaHomeBounds", typeof(System.Windows.Rect), typeof(SpectrumChartView), new PropertyMetadata(OnRawScalePropertyChanged));

        
        private static void OnRawScalePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpectrumChartView view = (SpectrumChartView) d;
            view.UpdateVisibleRange(TimeSpan.Zero);
        }

        /// <summary>
        /// Takes the view model from the main surface's DataContext. It returns without change when
        /// there is no surface, when the context is not SpectrumChartViewModelExt, when the model
        /// is ignoring home bounds, or when an axis is not numeric. Each Y axis also gets a
        /// VisibleRangeLimit equal to its range, which caps the Y range to those bounds; the X axis
        /// is left without a limit.
        /// </summary>
        private void UpdateVisibleRange(TimeSpan animationDuration)
        {
            if (((FrameworkElement) _chartView)?.DataContext is not SpectrumChartViewModelExt model) return;

            if (model.IgnoreHomeBoundsChange) 
                return;

            if (_chartView.XAxis is not NumericAxis xAxis) return;
            if (_chartView.YAxis is not NumericAxis yAxis) return;

            xAxis.VisibleRange = new DoubleRange(model.X1Raw, model.X2Raw);
            yAxis.VisibleRange = new DoubleRange(model.Y1Raw, model.Y2Raw);
            yAxis.VisibleRangeLimit = new DoubleRange(model.Y1Raw, model.Y2Raw);

            if (_chartView2 != null)
            {
                if (_chartView2.YAxis is not NumericAxis yAxis2) return;

                yAxis2.VisibleRange = new DoubleRange(model.DeltaY1Raw, model.DeltaY2Raw);
                yAxis2.VisibleRangeLimit = new DoubleRange(model.DeltaY1Raw, model.DeltaY2Raw);
            }
        }

        /// <summary>
        /// Paths resolve against the inherited DataContext. IgnoreHomeBoundsChange is one-way, so
        /// the view never writes the flag back to the model.
        /// </summary>
        public SpectrumChartView()
        {
            SetBinding(ThemeManager2Base.ThemeProperty, "Theme.Spectrum");

            SetBinding(IgnoreHomeBoundsChangeProperty, new Binding("IgnoreHomeBoundsChange") {Mode = BindingMode.OneWay});
            SetBinding(HomeBoundsProperty, "HomeBounds");
            SetBinding(AbsoluteRegionOfInterestProperty, "AbsoluteRegionOfInterest");
            SetBinding(AnnotationsProperty, "Annotations");
        }

        /// <summary>
        /// Parts are looked up on each template application, and the fields are replaced each time.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _chartView = Template.FindName("PART_Chart", this) as SciChartSurface;
            if (_chartView != null)
            {
                _chartView.MouseLeftButtonDown += ChartViewOnMouseLeftButtonDown;
            }

            _chartView2 = Template.FindName("PART_Chart2", this) as SciChartSurface;
            if (_chartView2 != null)
            {
                SetBinding(DeltaHomeBoundsProperty, "DeltaHomeBounds");
                _chartView2.MouseLeftButtonDown += ChartView2OnMouseLeftButtonDown;
            }

            // The bound properties may have changed before the parts existed, so the range, the
            // region and the annotations are synced once here.
            UpdateVisibleRange(TimeSpan.Zero);
            if (_chartView != null)
                UpdateAnnotations();
            else
                UpdateRegionOfInterestAnnotation();

            // Until these are found, the mouse handlers skip their null modifier.
            _rubberBandXyZoomModifier = Template.FindName("PART_RubberBandXyZoomModifier", this) as RubberBandXyZoomModifier;
            _rubberBandXyZoomModifier2 = Template.FindName("PART_RubberBandXyZoomModifier2", this) as RubberBandXyZoomModifier;
        }

        /// <summary>
        /// Without Ctrl the rubber band zooms along X only; with Ctrl it zooms X and Y.
        /// </summary>
        private void ChartViewOnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (_rubberBandXyZoomModifier != null)
                _rubberBandXyZoomModifier.IsXAxisOnly = !Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        }

        /// <summary>
        /// Same Ctrl rule for the zoom modifier of the second surface.
        /// </summary>
        private void ChartView2OnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (_rubberBandXyZoomModifier2 != null)
                _rubberBandXyZoomModifier2.IsXAxisOnly = !Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        }
    }
}
