/*
 * Turns a list of chart graph view models into live chart series objects for a WPF binding, one
 * series per recognised view model, in list order. Convert tests each element against a fixed
 * chain of view model types, builds the matching series, hands it to InitRenderableSeries for the
 * settings every kind shares, and then adds bindings specific to that kind. Each series takes its
 * view model as its data context, so the path-only bindings made afterwards read from that view
 * model. A style value comes from a theme entry when the view model names one, and otherwise from
 * the view model's own property. The four converter fields are shared by every series the class
 * builds, and ConvertBack is not supported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using Abt.Controls.SciChart.Visuals.PointMarkers;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using CALREFEN.UI.WPF.ResultView;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.UI.WPF.Converters
{
    /// <summary>
    /// The attribute only declares the intended source and target types to WPF tooling; Convert
    /// itself checks the input type at run time.
    /// </summary>
    [ValueConversion(typeof(List<SCGraphViewModelBase>), typeof(ObservableCollection<IRenderableSeries>))]
    public class SCGraphViewModelsToRenderableSeriesConverter : IValueConverter
    {
        /// <summary>
        /// One instance of each helper converter is created for the class and reused by every
        /// binding that every Convert call builds, rather than being allocated per binding.
        /// </summary>
        private static readonly DoubleToInt32Converter DoubleToInt32Converter = new DoubleToInt32Converter();
        private static readonly ColorToBrushConverter ColorToBrushConverter = new ColorToBrushConverter();
        private static readonly ColorAndOpacityToColorConverter ColorAndOpacityToColorConverter = new ColorAndOpacityToColorConverter();
        private static readonly StrokeStyleToDashArrayConverter StrokeStyleToDashArrayConverter = new StrokeStyleToDashArrayConverter();

        /// <summary>
        /// Returns a new collection on every call, so each re-evaluation of the source binding
        /// yields fresh series objects with fresh bindings. If the value is null or anything other
        /// than a List of SCGraphViewModelBase, including another collection type holding the same
        /// items, the result is an empty collection. Elements whose type matches none of the checks
        /// below are skipped.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ObservableCollection<IRenderableSeries> result = new ObservableCollection<IRenderableSeries>();
            // The type test must match List exactly; an array or ObservableCollection of graph
            // view models falls through to the empty result.
            if (value is List<SCGraphViewModelBase> elements)
            {
                foreach (var element in elements)
                {
                    // The checks run in this order and the first match wins, so each element
                    // produces at most one series.
                    if (element is SCLineGraphViewModel lineGraphViewModel)
                    {
                        var series = new FastLineRenderableSeriesExt();

                        // Must run before the bindings below, because it sets the data context
                        // that their path-only Binding objects resolve against.
                        InitRenderableSeries(series, element);

                        // Theme rule used throughout this method: a non-empty theme entry key
                        // binds the property to that theme entry, and a null or empty key binds it
                        // to the view model property. The key is read only once, here, so changing
                        // it later does not switch an existing series between theme and view
                        // model.
                        series.SetBinding(FastLineRenderableSeries.SeriesColorProperty, !string.IsNullOrEmpty(lineGraphViewModel.StrokeColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(lineGraphViewModel.StrokeColorThemeEntryKey)
                            : new Binding(nameof(lineGraphViewModel.StrokeColor)));
                        // The ternary tests the opposite way round from the colour line above, but
                        // it applies the same rule. In both branches the double value passes
                        // through DoubleToInt32Converter before it reaches the series property.
                        series.SetBinding(FastLineRenderableSeries.StrokeThicknessProperty, string.IsNullOrEmpty(lineGraphViewModel.StrokeThicknessThemeEntryKey)
                            ? new Binding(nameof(lineGraphViewModel.StrokeThickness)) { Converter = DoubleToInt32Converter }
                            : new Theming.ThemeLookupExtension(lineGraphViewModel.StrokeThicknessThemeEntryKey) { Converter = DoubleToInt32Converter });
                        // The view model's stroke style, or the theme entry, is turned into a dash
                        // array by StrokeStyleToDashArrayConverter.
                        series.SetBinding(FastLineRenderableSeries.StrokeDashArrayProperty, string.IsNullOrEmpty(lineGraphViewModel.StrokeStyleThemeEntryKey)
                            ? new Binding(nameof(lineGraphViewModel.StrokeStyle)) { Converter = StrokeStyleToDashArrayConverter }
                            : new Theming.ThemeLookupExtension(lineGraphViewModel.StrokeStyleThemeEntryKey) { Converter = StrokeStyleToDashArrayConverter });
                        // ExtendToInfinity has no theme alternative and always comes from the view
                        // model.
                        series.SetBinding(FastLineRenderableSeriesExt.ExtendToInfinityProperty, nameof(lineGraphViewModel.ExtendToInfinity));

                        result.Add(series);
                    }
                    else if (element is SCScatterGraphViewModel scatterGraphViewModel)
                    {
                        BasePointMarker pointMarker;
                        // Plus, Square and Triangle map to their own marker shapes. Every other
                        // value, including any enum value added later, falls to the ellipse
                        // marker.
                        switch (scatterGraphViewModel.MarkerType)
                        {
                            case SCScatterGraphMarkerType.Plus:
                                pointMarker = new CrossPointMarker();
                                break;
                            case SCScatterGraphMarkerType.Square:
                                pointMarker = new SquarePointMarker();
                                break;
                            case SCScatterGraphMarkerType.Triangle:
                                pointMarker = new TrianglePointMarker();
                                break;
                            default:
                                pointMarker = new EllipsePointMarker();
                                break;
                        }
                        // The marker is attached before InitRenderableSeries runs, so it is
                        // already in place when the shared bindings are applied.
                        var series = new XyScatterRenderableSeries
                        {
                            PointMarker = pointMarker,
                        };

                        InitRenderableSeries(series, element);

                        series.SetBinding(XyScatterRenderableSeries.SeriesColorProperty, !string.IsNullOrEmpty(scatterGraphViewModel.MarkerColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(scatterGraphViewModel.MarkerColorThemeEntryKey)
                            : new Binding(nameof(scatterGraphViewModel.MarkerColor)));
                        // The series StrokeThickness here carries the marker size from the view
                        // model or theme, truncated to an integer by DoubleToInt32Converter.
                        series.SetBinding(XyScatterRenderableSeries.StrokeThicknessProperty, string.IsNullOrEmpty(scatterGraphViewModel.MarkerSizeThemeEntryKey)
                            ? new Binding(nameof(scatterGraphViewModel.MarkerSize)) { Converter = DoubleToInt32Converter }
                            : new Theming.ThemeLookupExtension(scatterGraphViewModel.MarkerSizeThemeEntryKey) { Converter = DoubleToInt32Converter });
                        // The fill is built from two paths, SeriesColor and Opacity, which
                        // ColorAndOpacityToColorConverter merges into one colour. No Source is
                        // set, so both paths resolve against whatever data context the marker has.
                        pointMarker.SetBinding(BasePointMarker.FillProperty, new MultiBinding()
                        {
                            Bindings =
                            {
                                new Binding(nameof(BaseRenderableSeries.SeriesColor)),
                                new Binding(nameof(UIElement.Opacity))
                            },
                            Converter = ColorAndOpacityToColorConverter
                        });
                        // Plus markers get a stroke thickness of 1 and all other shapes get 0.
                        pointMarker.StrokeThickness = scatterGraphViewModel.MarkerType == SCScatterGraphMarkerType.Plus ? 1 : 0;
                        // Width and Height bind to the same StrokeThickness path, so the marker's
                        // two dimensions always take the same value.
                        pointMarker.SetBinding(FrameworkElement.WidthProperty, nameof(BasePointMarker.StrokeThickness));
                        pointMarker.SetBinding(FrameworkElement.HeightProperty, nameof(BasePointMarker.StrokeThickness));

                        result.Add(series);
                    }
                    else if (element is SCStemGraphViewModel stemGraphViewModel)
                    {
                        // PointMarker is set to null, so this series has no marker object at all.
                        var series = new FastImpulseRenderableSeriesExt
                        {
                            PointMarker = null,
                        };

                        // Stem series share the stroke colour and thickness rules with line
                        // series. They also take a separate colour for negative values.
                        InitRenderableSeries(series, element);
                        series.SetBinding(FastImpulseRenderableSeries.SeriesColorProperty, !string.IsNullOrEmpty(stemGraphViewModel.StrokeColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(stemGraphViewModel.StrokeColorThemeEntryKey)
                            : new Binding(nameof(stemGraphViewModel.StrokeColor)));
                        series.SetBinding(FastImpulseRenderableSeries.StrokeThicknessProperty, string.IsNullOrEmpty(stemGraphViewModel.StrokeThicknessThemeEntryKey)
                            ? new Binding(nameof(stemGraphViewModel.StrokeThickness)) { Converter = DoubleToInt32Converter }
                            : new Theming.ThemeLookupExtension(stemGraphViewModel.StrokeThicknessThemeEntryKey) { Converter = DoubleToInt32Converter });
                        // NegativeColor follows the same theme-or-view-model rule as the main
                        // stroke colour.
                        series.SetBinding(FastImpulseRenderableSeriesExt.NegativeColorProperty, !string.IsNullOrEmpty(stemGraphViewModel.NegativeColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(stemGraphViewModel.NegativeColorThemeEntryKey)
                            : new Binding(nameof(stemGraphViewModel.NegativeColor)));

                        result.Add(series);
                    }
                    else if (element is SCColumnGraphViewModel columnGraphViewModel)
                    {
                        // Column series bind both outline and fill. The fill colours pass through
                        // ColorToBrushConverter because the target properties take brushes, not
                        // colours.
                        var series = new FastColumnRenderableSeriesExt();

                        InitRenderableSeries(series, element);
                        series.SetBinding(FastColumnRenderableSeries.SeriesColorProperty, !string.IsNullOrEmpty(columnGraphViewModel.StrokeColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(columnGraphViewModel.StrokeColorThemeEntryKey)
                            : new Binding(nameof(columnGraphViewModel.StrokeColor)));
                        series.SetBinding(FastColumnRenderableSeries.StrokeThicknessProperty, string.IsNullOrEmpty(columnGraphViewModel.StrokeThicknessThemeEntryKey)
                            ? new Binding(nameof(columnGraphViewModel.StrokeThickness)) { Converter = DoubleToInt32Converter }
                            : new Theming.ThemeLookupExtension(columnGraphViewModel.StrokeThicknessThemeEntryKey) { Converter = DoubleToInt32Converter });
                        series.SetBinding(FastColumnRenderableSeries.FillBrushProperty, string.IsNullOrEmpty(columnGraphViewModel.FillColorThemeEntryKey)
                            ? new Binding(nameof(columnGraphViewModel.FillColor)) { Converter = ColorToBrushConverter }
                            : new Theming.ThemeLookupExtension(columnGraphViewModel.FillColorThemeEntryKey) { Converter = ColorToBrushConverter });
                        // Column width and the uniform-width flag are always read from the view
                        // model and have no theme entry.
                        series.SetBinding(FastColumnRenderableSeriesExt.DataPointWidthProperty, nameof(columnGraphViewModel.ColumnWidth));
                        series.SetBinding(FastColumnRenderableSeriesExt.UniformWidthProperty, nameof(columnGraphViewModel.UniformColumnWidth));
                        // The fill for negative columns and the outline for negative columns are
                        // bound independently, and each has its own theme key.
                        series.SetBinding(FastColumnRenderableSeriesExt.NegativeFillColorProperty, !string.IsNullOrEmpty(columnGraphViewModel.NegativeFillColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(columnGraphViewModel.NegativeFillColorThemeEntryKey)
                            : new Binding(nameof(columnGraphViewModel.NegativeFillColor)));
                        series.SetBinding(FastColumnRenderableSeriesExt.NegativeColorProperty, !string.IsNullOrEmpty(columnGraphViewModel.NegativeColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(columnGraphViewModel.NegativeColorThemeEntryKey)
                            : new Binding(nameof(columnGraphViewModel.NegativeColor)));

                        result.Add(series);
                    }
                    else if (element is SCBandGraphViewModel bandGraphViewModel)
                    {
                        // Band series have two boundary lines: the Series0 properties describe the
                        // first and the Series1 properties the second. BandUp and BandDown colour
                        // the area between them.
                        var series = new FastBandRenderableSeries();

                        InitRenderableSeries(series, element);
                        series.SetBinding(FastBandRenderableSeries.SeriesColorProperty, nameof(bandGraphViewModel.StrokeColor));
                        // This second SetBinding on SeriesColorProperty replaces the binding made
                        // on the line above, so only the theme-or-view-model choice stays in
                        // effect.
                        series.SetBinding(FastBandRenderableSeries.SeriesColorProperty, !string.IsNullOrEmpty(bandGraphViewModel.StrokeColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(bandGraphViewModel.StrokeColorThemeEntryKey)
                            : new Binding(nameof(bandGraphViewModel.StrokeColor)));
                        // Dash patterns for both band lines always come from the view model, with
                        // no theme alternative.
                        series.SetBinding(FastBandRenderableSeries.Series0StrokeDashArrayProperty, new Binding(nameof(bandGraphViewModel.StrokeStyle))
                        {
                            Converter = StrokeStyleToDashArrayConverter
                        });
                        // The second line's colour uses StrokeColor2ThemeEntryKey when that key is
                        // set, and otherwise binds the Stroke2Color property.
                        series.SetBinding(FastBandRenderableSeries.Series1ColorProperty, !string.IsNullOrEmpty(bandGraphViewModel.StrokeColor2ThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(bandGraphViewModel.StrokeColor2ThemeEntryKey)
                            : new Binding(nameof(bandGraphViewModel.Stroke2Color)));
                        series.SetBinding(FastBandRenderableSeries.Series1StrokeDashArrayProperty, new Binding(nameof(bandGraphViewModel.Stroke2Style))
                        {
                            Converter = StrokeStyleToDashArrayConverter
                        });
                        series.SetBinding(FastBandRenderableSeries.StrokeThicknessProperty, string.IsNullOrEmpty(bandGraphViewModel.StrokeThicknessThemeEntryKey)
                            ? new Binding(nameof(bandGraphViewModel.StrokeThickness)) { Converter = DoubleToInt32Converter }
                            : new Theming.ThemeLookupExtension(bandGraphViewModel.StrokeThicknessThemeEntryKey) { Converter = DoubleToInt32Converter });
                        // The up and down fill colours follow the theme rule separately, so a
                        // theme can set one while the view model supplies the other.
                        series.SetBinding(FastBandRenderableSeries.BandUpColorProperty, !string.IsNullOrEmpty(bandGraphViewModel.PositiveFillColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(bandGraphViewModel.PositiveFillColorThemeEntryKey)
                            : new Binding(nameof(bandGraphViewModel.PositiveFillColor)));
                        series.SetBinding(FastBandRenderableSeries.BandDownColorProperty, !string.IsNullOrEmpty(bandGraphViewModel.NegativeFillColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(bandGraphViewModel.NegativeFillColorThemeEntryKey)
                            : new Binding(nameof(bandGraphViewModel.NegativeFillColor)));

                        result.Add(series);
                    }
                    else if (element is SCOhlcGraphViewModel ohlc)
                    {
                        // Candlestick series have no single series colour. The wick colours bind
                        // directly as colours, while the body colours are converted to brushes.
                        var series = new FastCandlestickRenderableSeries();

                        InitRenderableSeries(series, element);
                        series.SetBinding(FastCandlestickRenderableSeries.StrokeThicknessProperty, string.IsNullOrEmpty(ohlc.StrokeThicknessThemeEntryKey)
                            ? new Binding(nameof(ohlc.StrokeThickness)) { Converter = DoubleToInt32Converter }
                            : new Theming.ThemeLookupExtension(ohlc.StrokeThicknessThemeEntryKey) { Converter = DoubleToInt32Converter });
                        series.SetBinding(FastCandlestickRenderableSeries.UpWickColorProperty, !string.IsNullOrEmpty(ohlc.UpWickColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(ohlc.UpWickColorThemeEntryKey)
                            : new Binding(nameof(ohlc.UpWickColor)));
                        // The up-body colour is wrapped in a brush by ColorToBrushConverter
                        // whether it comes from the view model or from the theme.
                        series.SetBinding(FastCandlestickRenderableSeries.UpBodyBrushProperty, string.IsNullOrEmpty(ohlc.UpBodyColorThemeEntryKey)
                            ? new Binding(nameof(ohlc.UpBodyColor)) { Converter = ColorToBrushConverter }
                            : new Theming.ThemeLookupExtension(ohlc.UpBodyColorThemeEntryKey) { Converter = ColorToBrushConverter });
                        series.SetBinding(FastCandlestickRenderableSeries.DownWickColorProperty, !string.IsNullOrEmpty(ohlc.DownWickColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(ohlc.DownWickColorThemeEntryKey)
                            : new Binding(nameof(ohlc.DownWickColor)));
                        series.SetBinding(FastCandlestickRenderableSeries.DownBodyBrushProperty, string.IsNullOrEmpty(ohlc.DownBodyColorThemeEntryKey)
                            ? new Binding(nameof(ohlc.DownBodyColor)) { Converter = ColorToBrushConverter }
                            : new Theming.ThemeLookupExtension(ohlc.DownBodyColorThemeEntryKey) { Converter = ColorToBrushConverter });

                        result.Add(series);
                    }
                    else if (element is SCVerticalLinesGraphViewModel verticalLinesGraphViewModel)
                    {
                        // The vertical-lines series is given the same colour, thickness and dash
                        // rules as a line series, using the FastLineRenderableSeries property
                        // identifiers.
                        var series = new VerticalLinesRenderableSeries();

                        InitRenderableSeries(series, element);
                        series.SetBinding(FastLineRenderableSeries.SeriesColorProperty, !string.IsNullOrEmpty(verticalLinesGraphViewModel.StrokeColorThemeEntryKey)
                            ? new Theming.ThemeLookupExtension(verticalLinesGraphViewModel.StrokeColorThemeEntryKey)
                            : new Binding(nameof(verticalLinesGraphViewModel.StrokeColor)));
                        series.SetBinding(FastLineRenderableSeries.StrokeThicknessProperty, string.IsNullOrEmpty(verticalLinesGraphViewModel.StrokeThicknessThemeEntryKey)
                            ? new Binding(nameof(verticalLinesGraphViewModel.StrokeThickness)) { Converter = DoubleToInt32Converter }
                            : new Theming.ThemeLookupExtension(verticalLinesGraphViewModel.StrokeThicknessThemeEntryKey) { Converter = DoubleToInt32Converter });
                        series.SetBinding(FastLineRenderableSeries.StrokeDashArrayProperty, string.IsNullOrEmpty(verticalLinesGraphViewModel.StrokeStyleThemeEntryKey)
                            ? new Binding(nameof(verticalLinesGraphViewModel.StrokeStyle)) { Converter = StrokeStyleToDashArrayConverter }
                            : new Theming.ThemeLookupExtension(verticalLinesGraphViewModel.StrokeStyleThemeEntryKey) { Converter = StrokeStyleToDashArrayConverter });
                        // Y1 and Y2 bind plainly to the view model, with no converter and no theme
                        // entry.
                        series.SetBinding(VerticalLinesRenderableSeries.Y1Property, new Binding(nameof(verticalLinesGraphViewModel.Y1)));
                        series.SetBinding(VerticalLinesRenderableSeries.Y2Property, new Binding(nameof(verticalLinesGraphViewModel.Y2)));

                        result.Add(series);
                    }
                }
            }
            // A list that is empty, or that holds only unrecognised elements, still returns an
            // empty collection rather than null.
            return result;
        }

        /// <summary>
        /// Applies the settings every series kind shares and returns the same series instance it
        /// was given. It sets the data context first, because the later bindings here, and those in
        /// Convert, give only a path and read from the graph view model. The opacity binding goes
        /// on UIElement.OpacityProperty, which is also the Opacity path that a scatter marker's
        /// fill binding names.
        /// </summary>
        private static BaseRenderableSeries InitRenderableSeries(BaseRenderableSeries series, SCGraphViewModelBase graph)
        {
            series.DataContext = graph;
            // The chart data is bound rather than copied, so when the view model's Data property
            // changes and raises a change notification, the series follows it.
            series.SetBinding(BaseRenderableSeries.DataSeriesProperty, nameof(graph.Data));
            
            // The axis id is copied once, not bound. A null or empty id leaves the series' own
            // default axis id in place, and later changes to the view model's YAxisId are not
            // picked up.
            if (!string.IsNullOrEmpty(graph.YAxisId))
            {
                series.YAxisId = graph.YAxisId;
            }

            // Antialiasing, visibility and resampling mode are always read from the view model.
            // Only opacity has a theme alternative.
            series.SetBinding(BaseRenderableSeries.AntiAliasingProperty, nameof(graph.Antialiasing));
            series.SetBinding(BaseRenderableSeries.IsVisibleProperty, nameof(graph.IsVisible));
            series.SetBinding(BaseRenderableSeries.ResamplingModeProperty, nameof(graph.ResamplingMode));
            series.SetBinding(UIElement.OpacityProperty, !string.IsNullOrEmpty(graph.OpacityThemeEntryKey)
                ? new Theming.ThemeLookupExtension(graph.OpacityThemeEntryKey)
                : new Binding(nameof(graph.Opacity)));

            return series;
        }

        /// <summary>
        /// The conversion works only in one direction: any binding that tries to write a series
        /// collection back to the source gets a NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
