/*
 * Draws a small legend glyph as a single WPF shape inside a Grid. MarkerType picks the shape:
 * plus, square, triangle, or a circle for any other value. ColorThemeEntryKey binds the stroke to
 * a themed color through ThemeLookupExtension and ColorToBrushConverter, and also binds the fill
 * while IsSelected is true. Each property callback updates the one _shape child. A MarkerType
 * change rebuilds the shape and reapplies its bindings. IsSelected switches between a fill-bound
 * shape with no stroke and an outlined one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using CALREFEN.UI.WPF.Converters;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Result;
using Path = System.Windows.Shapes.Path;
using Shape = System.Windows.Shapes.Shape;

namespace CALREFEN.UI.WPF.ResultView;

public class ChartLegendMarker : Grid
{
    /// <summary>
    /// The one child currently shown. The constructor creates it, so the callbacks use it without a
    /// null check. UpdateShape replaces it, and the bindings are then set again on the new
    /// instance.
    /// </summary>
    private Shape _shape;

    public static readonly DependencyProperty ColorThemeEntryKeyProperty =
        DependencyProperty.Register(nameof(ColorThemeEntryKey), typeof(string), typeof(ChartLegendMarker),
            new PropertyMetadata(null, OnColorThemeEntryKeyChanged));

    /// <summary>
    /// Binds the stroke to the new theme key, and the fill too when the marker is selected. A null
    /// new value leaves the earlier bindings in place.
    /// </summary>
    private static void OnColorThemeEntryKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var marker = (ChartLegendMarker) d;
        var shape = marker._shape;

        if (e.NewValue != null)
        {
            shape.SetBinding(
                Shape.StrokeProperty,
                new ThemeLookupExtension(e.NewValue.ToString())
                {
                    Converter = new ColorToBrushConverter()
                });

            // The fill follows the key only while the marker is selected, which matches
            // UpdateForIsSelected.
            if (marker.IsSelected)
            {
                shape.SetBinding(
                    Shape.FillProperty,
                    new ThemeLookupExtension( e.NewValue.ToString())
                    {
                        Converter = new ColorToBrushConverter()
                    });
            }
        }
    }

    public string ColorThemeEntryKey
    {
        get => (string) GetValue(ColorThemeEntryKeyProperty);
        set => SetValue(ColorThemeEntryKeyProperty, value);
    }

    /// <summary>
    /// Defaults to Circle, which matches the ellipse the constructor builds through UpdateShape's
    /// default branch. Because the callback fires only on a change, leaving the default needs no
    /// rebuild.
    /// </summary>
    public static readonly DependencyProperty MarkerTypeProperty =
        DependencyProperty.Register(nameof(MarkerType), typeof(SCScatterGraphMarkerType), 
            typeof(ChartLegendMarker), new PropertyMetadata(SCScatterGraphMarkerType.Circle, OnMarkerTypePropertyChangedCallback));

    private static void OnMarkerTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ChartLegendMarker) d).UpdateShape();
    }

    public SCScatterGraphMarkerType MarkerType
    {
        get => (SCScatterGraphMarkerType) GetValue(MarkerTypeProperty);
        set => SetValue(MarkerTypeProperty, value);
    }

    public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(ChartLegendMarker),
            new PropertyMetadata(false, OnIsSelectedChanged));

    private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ChartLegendMarker) d).UpdateForIsSelected();
    }

    /// <summary>
    /// Unselected markers show an outline with no fill. Selected markers get the themed fill, and a
    /// stroke thickness of 0 hides the outline.
    /// </summary>
    private void UpdateForIsSelected()
    {
        var shape = _shape;
        if (!IsSelected)
        {
            // Clearing the binding returns Fill to its default of null, leaving only the outline.
            BindingOperations.ClearBinding(shape, Shape.FillProperty);
            shape.StrokeThickness = 1;
        }
        else
        {
            // With no key the fill stays as it is, and only the stroke thickness changes.
            if (ColorThemeEntryKey != null)
            {
                shape.SetBinding(Shape.FillProperty,
                    new ThemeLookupExtension( ColorThemeEntryKey)
                    {
                        Converter = new ColorToBrushConverter()
                    });
            }

            shape.StrokeThickness = 0;
        }
    }

    public bool IsSelected
    {
        get => (bool) GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    /// <summary>
    /// Builds the default circle at once, so _shape already exists when any property callback runs.
    /// </summary>
    public ChartLegendMarker()
    {
        UpdateShape();
    }

    /// <summary>
    /// Rebuilds the shape for the current MarkerType and makes it the only child. It must run on
    /// every MarkerType change, because the kind of shape differs, not just its styling.
    /// </summary>
    private void UpdateShape()
    {
        switch (MarkerType)
        {
            case SCScatterGraphMarkerType.Plus:
                // The plus is a closed 12-point outline in a unit square, with arms spanning
                // 0.4–0.6. Stretch.Fill scales the unit coordinates to the marker's size, so a
                // 10×10 marker gets arms 2 units wide.
                _shape = new Path
                {
                    Data = new PathGeometry(new[]
                    {
                        new PathFigure(
                            new Point(0.0, 0.4),
                            new[]
                            {
                                new LineSegment(new Point(0.4, 0.4), true),
                                new LineSegment(new Point(0.4, 0.0), true),
                                new LineSegment(new Point(0.6, 0.0), true),
                                new LineSegment(new Point(0.6, 0.4), true),
                                new LineSegment(new Point(1.0, 0.4), true),
                                new LineSegment(new Point(1.0, 0.6), true),
                                new LineSegment(new Point(0.6, 0.6), true),
                                new LineSegment(new Point(0.6, 1.0), true),
                                new LineSegment(new Point(0.4, 1.0), true),
                                new LineSegment(new Point(0.4, 0.6), true),
                                new LineSegment(new Point(0.0, 0.6), true)
                            }, true)
                    }),
                    StrokeThickness = 1,
                    Stretch = Stretch.Fill
                };
                break;

            case SCScatterGraphMarkerType.Square:
                _shape = new Rectangle {StrokeThickness = 1};
                break;

            case SCScatterGraphMarkerType.Triangle:
                // A closed figure from (0.5, 1) to (0, 0) and (1, 0). In WPF y grows downward, so
                // the apex sits at the bottom and the triangle points down.
                _shape = new Path
                {
                    Data = new PathGeometry(new[]
                    {
                        new PathFigure(
                            new Point(0.5, 1.0),
                            new[]
                            {
                                new LineSegment(new Point(0.0, 0.0), true),
                                new LineSegment(new Point(1.0, 0.0), true)
                            },
                            true)
                    }),
                    StrokeThickness = 1,
                    Stretch = Stretch.Fill
                };
                break;

            // Circle and any other marker type fall back to an ellipse.
            default:
                _shape = new Ellipse {StrokeThickness = 1};
                break;
        }

        // The new shape has no bindings yet, so the stroke is bound here and the fill by
        // UpdateForIsSelected below.
        if (ColorThemeEntryKey != null)
        {
            _shape.SetBinding(Shape.StrokeProperty,
                new ThemeLookupExtension(ColorThemeEntryKey)
                {
                    Converter = new ColorToBrushConverter()
                });
        }

        // Clearing first removes the old shape, so exactly one child remains.
        Children.Clear();
        Children.Add(_shape);
        UpdateForIsSelected();
    }
}
