/*
 * Turns a list of graph view models into the chart series collection that a SciChart surface binds
 * to, rebuilt as a new collection on every conversion. Each view model is matched by runtime type:
 * line graphs become fast line series, single- and dual-color bands become band series, and
 * dual-color columns become column series. Every series gets its view model as DataContext, so the
 * string-path bindings resolve against it. Styling either follows a theme entry, when the view
 * model names a key, or binds to the view model's own property. Non-list input yields an empty
 * collection rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using CALREFEN.Common.Logging;
using CALREFEN.UI.WPF.ResultView;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Result;
using System.Collections.ObjectModel;

namespace CALREFEN.UI.WPF.Converters
{
    public class GraphViewModelsToRenderableSeriesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var renderableSeries = new ObservableCollection<IRenderableSeries>();
            // Only an IList of GraphViewModel is accepted; any other value leaves the result
            // empty.
            if (value is IList<GraphViewModel> graphViewModels)
            {
                foreach (var graphViewModel in graphViewModels)
                {
                    // View models of any type not matched below are skipped without adding a
                    // series.
                    if (graphViewModel is LineGraphViewModel lineGraphViewModel)
                    {
                        var dataSeries = new XyDataSeries<double, double>();
                        try
                        {
                            // Null Y values are plotted as 0, so a point is drawn at the baseline
                            // instead of leaving a gap.
                            dataSeries.Append(graphViewModel.Points.Select(p => p.X), graphViewModel.Points.Select(p => p.Y ?? 0));
                        }
                        catch (InvalidOperationException ex)
                        {
                            // When Append throws InvalidOperationException, the partly filled
                            // series is discarded and a new one is filled from the same points
                            // with AcceptsUnsortedData set.
                            Logger.Warning(ex);
                            dataSeries = new XyDataSeries<double, double> { AcceptsUnsortedData = true };
                            dataSeries.Append(graphViewModel.Points.Select(p => p.X), graphViewModel.Points.Select(p => p.Y ?? 0));
                        }
                        var fastLineRenderableSeries = new FastLineRenderableSeries
                        {
                            DataContext = lineGraphViewModel,
                            AntiAliasing = true,
                            DataSeries = dataSeries,
                            ResamplingMode = Abt.Controls.SciChart.Numerics.ResamplingMode.Auto,
                        };
                        // Theme and local values are alternatives: a non-empty theme key wins, and
                        // the local StrokeColor path is used only when the key is null or empty.
                        fastLineRenderableSeries.SetBinding(BaseRenderableSeries.SeriesColorProperty, !string.IsNullOrEmpty(lineGraphViewModel.StrokeColorThemeEntryKey) ? new ThemeLookupExtension(lineGraphViewModel.StrokeColorThemeEntryKey) : new Binding("StrokeColor"));
                        // Thickness arrives as a double and passes through the shared
                        // DoubleToInt32Converter in both branches before it reaches the series'
                        // StrokeThickness.
                        fastLineRenderableSeries.SetBinding(BaseRenderableSeries.StrokeThicknessProperty, string.IsNullOrEmpty(lineGraphViewModel.StrokeThicknessThemeEntryKey) ? new Binding("StrokeThickness") { Converter = DoubleToInt32Converter } : new ThemeLookupExtension(lineGraphViewModel.StrokeThicknessThemeEntryKey) { Converter = DoubleToInt32Converter });
                        // The stroke style, whether from the theme or the view model, is turned
                        // into a dash array by the shared StrokeStyleToDashArrayConverter.
                        fastLineRenderableSeries.SetBinding(FastLineRenderableSeries.StrokeDashArrayProperty, string.IsNullOrEmpty(lineGraphViewModel.StrokeStyleThemeEntryKey) ? new Binding("StrokeStyle") { Converter = StrokeStyleToDashArrayConverter } : new ThemeLookupExtension(lineGraphViewModel.StrokeStyleThemeEntryKey) { Converter = StrokeStyleToDashArrayConverter });
                        fastLineRenderableSeries.SetBinding(BaseRenderableSeries.IsVisibleProperty, "IsVisible");
                        fastLineRenderableSeries.SetBinding(UIElement.OpacityProperty, !string.IsNullOrEmpty(lineGraphViewModel.OpacityThemeEntryKey) ? new ThemeLookupExtension(lineGraphViewModel.OpacityThemeEntryKey) : new Binding("Opacity"));
                        // AxisId is copied once, not bound, so a later change on the view model
                        // does not move the series to another Y axis.
                        fastLineRenderableSeries.YAxisId = lineGraphViewModel.AxisId;
                        renderableSeries.Add(fastLineRenderableSeries);
                    }
                    else
                    {
                        // The three band and column checks below are separate ifs rather than an
                        // else-if chain, so each type test runs on its own.
                        if (graphViewModel is SingleColorBandGraphViewModel singleColorBandGraphViewModel)
                        {
                            // The band runs between Y from Points and Y from Points2, both with
                            // nulls as 0; the X values come only from Points.
                            var dataSeries = new XyyDataSeries<double, double>();
                            dataSeries.Append(
                                graphViewModel.Points.Select(p => p.X),
                                graphViewModel.Points.Select(p => p.Y ?? 0),
                                singleColorBandGraphViewModel.Points2.Select(x => x.Y ?? 0));
                            // Both outlines are transparent and the thickness is fixed, so only
                            // the band fill shows.
                            var fastBandRenderableSeries = new FastBandRenderableSeries
                            {
                                DataContext = singleColorBandGraphViewModel,
                                AntiAliasing = true,
                                DataSeries = dataSeries,
                                StrokeThickness = 1,
                                SeriesColor = Colors.Transparent,
                                Series1Color = Colors.Transparent,
                                YAxisId = graphViewModel.AxisId,
                            };
                            // One fill key colors both band directions, so the band looks the same
                            // whichever of its two lines is higher.
                            if (!string.IsNullOrEmpty(singleColorBandGraphViewModel.FillColorThemeEntryKey))
                            {
                                fastBandRenderableSeries.SetBinding(FastBandRenderableSeries.BandUpColorProperty, new ThemeLookupExtension(singleColorBandGraphViewModel.FillColorThemeEntryKey));
                                fastBandRenderableSeries.SetBinding(FastBandRenderableSeries.BandDownColorProperty, new ThemeLookupExtension(singleColorBandGraphViewModel.FillColorThemeEntryKey));
                            }
                            else
                            {
                                fastBandRenderableSeries.SetBinding(FastBandRenderableSeries.BandUpColorProperty, "FillColor");
                                fastBandRenderableSeries.SetBinding(FastBandRenderableSeries.BandDownColorProperty, "FillColor");
                            }
                            fastBandRenderableSeries.SetBinding(BaseRenderableSeries.IsVisibleProperty, "IsVisible");
                            fastBandRenderableSeries.SetBinding(UIElement.OpacityProperty, "Opacity");
                            renderableSeries.Add(fastBandRenderableSeries);
                        }
                        if (graphViewModel is DualColorBandGraphViewModel dualColorBandGraphViewModel)
                        {
                            var dataSeries = new XyyDataSeries<double, double>();
                            // The second line comes from Y2s, which is passed to Append as it is,
                            // with no null handling.
                            dataSeries.Append(graphViewModel.Points.Select(p => p.X),
                                graphViewModel.Points.Select(p => p.Y ?? 0),
                                dualColorBandGraphViewModel.Y2s);
                            var fastBandRenderableSeries = new FastBandRenderableSeries
                            {
                                DataContext = dualColorBandGraphViewModel,
                                AntiAliasing = true,
                                DataSeries = dataSeries,
                                StrokeThickness = 1,
                                SeriesColor = Colors.Transparent,
                                Series1Color = Colors.Transparent,
                                YAxisId = graphViewModel.AxisId
                            };
                            // The theme keys are used without an empty check, unlike the line
                            // branch, and the positive and negative fills use separate keys. The
                            // second line's color binding replaces the Transparent value set in
                            // the initializer.
                            fastBandRenderableSeries.SetBinding(FastBandRenderableSeries.BandUpColorProperty, new ThemeLookupExtension(dualColorBandGraphViewModel.PositiveFillColorThemeEntryKey));
                            fastBandRenderableSeries.SetBinding(FastBandRenderableSeries.BandDownColorProperty, new ThemeLookupExtension(dualColorBandGraphViewModel.NegativeFillColorThemeEntryKey));
                            fastBandRenderableSeries.SetBinding(FastBandRenderableSeries.Series1ColorProperty, new ThemeLookupExtension(dualColorBandGraphViewModel.StrokeColor2ThemeEntryKey));
                            fastBandRenderableSeries.SetBinding(BaseRenderableSeries.StrokeThicknessProperty, new ThemeLookupExtension(dualColorBandGraphViewModel.StrokeThicknessThemeEntryKey) { Converter = DoubleToInt32Converter });
                            fastBandRenderableSeries.SetBinding(BaseRenderableSeries.IsVisibleProperty, "IsVisible");
                            fastBandRenderableSeries.SetBinding(UIElement.OpacityProperty, "Opacity");
                            renderableSeries.Add(fastBandRenderableSeries);
                        }
                        if (graphViewModel is DualColorColumnGraphViewModel dualColorColumnGraphViewModel)
                        {
                            var dataSeries = new XyyDataSeries<double, double>();
                            // The second Y value is 0 for every point, so the XYY series carries
                            // one real value per column.
                            dataSeries.Append(graphViewModel.Points.Select(p => p.X),
                                graphViewModel.Points.Select(p => p.Y ?? 0),
                                graphViewModel.Points.Select(p => 0d));
                            // Columns rise from a zero line of 0 with a data point width of 1.
                            // SeriesColor and NegativeColor are transparent, so the column fills
                            // come only from the two theme bindings.
                            var fastColumnRenderableSeries = new FastColumnRenderableSeriesExt
                            {
                                DataContext = dualColorColumnGraphViewModel,
                                AntiAliasing = true,
                                DataSeries = dataSeries,
                                StrokeThickness = 1,
                                SeriesColor = Colors.Transparent,
                                NegativeColor = Colors.Transparent,
                                YAxisId = graphViewModel.AxisId,
                                ZeroLineY = 0,
                                DataPointWidth = 1,
                            };
                            // The positive fill is a brush property, so the theme color goes
                            // through ColorToBrushConverter; the negative fill takes the color
                            // directly.
                            fastColumnRenderableSeries.SetBinding(FastColumnRenderableSeriesExt.FillBrushProperty, new ThemeLookupExtension(dualColorColumnGraphViewModel.PositiveFillColorThemeEntryKey) { Converter = ColorToBrushConverter });
                            fastColumnRenderableSeries.SetBinding(FastColumnRenderableSeriesExt.NegativeFillColorProperty, new ThemeLookupExtension(dualColorColumnGraphViewModel.NegativeFillColorThemeEntryKey));
                            fastColumnRenderableSeries.SetBinding(BaseRenderableSeries.IsVisibleProperty, "IsVisible");
                            fastColumnRenderableSeries.SetBinding(UIElement.OpacityProperty, "Opacity");
                            renderableSeries.Add(fastColumnRenderableSeries);
                        }
                    }
                }
            }
            return renderableSeries;
        }

        /// <summary>
        /// These converter instances are static and shared by every binding that this converter
        /// creates.
        /// </summary>
        static readonly DoubleToInt32Converter DoubleToInt32Converter = new DoubleToInt32Converter();
        static readonly ColorToBrushConverter ColorToBrushConverter = new ColorToBrushConverter();
        static readonly StrokeStyleToDashArrayConverter StrokeStyleToDashArrayConverter = new StrokeStyleToDashArrayConverter();

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The chart series are built one way only, so converting back always throws.
            throw new NotSupportedException();
        }
    }
}
