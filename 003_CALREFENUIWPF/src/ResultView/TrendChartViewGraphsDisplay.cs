/*
 * Trend chart display that ties redraws to view-model settings and reports the visible window from
 * its TrendChartViewModelExt. The constructor binds seventeen placeholder dependency properties to
 * trend colors, stroke settings, limit colors and trend point sizes on the DataContext. Properties
 * 6 to 17, declared here, are registered with AffectsRender, so a change in any of their bound
 * values invalidates rendering even though no code here reads the values. GetWindow supplies the
 * axis window as X1, X2, Y1, Y2.
 */
using System.Windows;
using System.Windows.Markup;
using Abt.Controls.SciChart.Charting.ViewportManagers;
using CALREFEN.UI.WPF.ViewModels.Result;
using Telerik.Windows.Controls.ChartView;

namespace CALREFEN.UI.WPF.ResultView
{
    public class TrendChartViewGraphsDisplay : ChartViewGraphsDisplayBase
    {
        /// <summary>
        /// Typed as object so a binding of any property type, such as a color, a double or a stroke
        /// style, can target them. Only the change notification matters.
        /// </summary>
        static protected readonly DependencyProperty DummyUpdate6Property = DependencyProperty.Register("DummyUpdate6", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate7Property = DependencyProperty.Register("DummyUpdate7", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate8Property = DependencyProperty.Register("DummyUpdate8", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate9Property = DependencyProperty.Register("DummyUpdate9", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate10Property = DependencyProperty.Register("DummyUpdate10", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate11Property = DependencyProperty.Register("DummyUpdate11", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate12Property = DependencyProperty.Register("DummyUpdate12", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate13Property = DependencyProperty.Register("DummyUpdate13", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate14Property = DependencyProperty.Register("DummyUpdate14", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate15Property = DependencyProperty.Register("DummyUpdate15", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate16Property = DependencyProperty.Register("DummyUpdate16", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));
        static protected readonly DependencyProperty DummyUpdate17Property = DependencyProperty.Register("DummyUpdate17", typeof(object), typeof(TrendChartViewGraphsDisplay), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.AffectsRender));

        public TrendChartViewGraphsDisplay()
        {
            // DummyUpdate1Property to DummyUpdate5Property are not declared in this class and come
            // from the base class. Binding paths are relative to DataContext, so replacing the
            // view model re-evaluates all seventeen bindings. Dotted paths such as
            // Limits.NominalColor also follow a replacement of the Limits object itself.
            SetBinding(DummyUpdate1Property, "TrendColor");
            SetBinding(DummyUpdate2Property, "TrendStrokeThickness");
            SetBinding(DummyUpdate3Property, "Limits.StrokeThickness");
            SetBinding(DummyUpdate4Property, "Limits.StrokeStyle");
            SetBinding(DummyUpdate5Property, "Limits.NominalColor");
            SetBinding(DummyUpdate6Property, "Limits.UpperErrorColor");
            SetBinding(DummyUpdate7Property, "Limits.UpperWarningColor");
            SetBinding(DummyUpdate8Property, "Limits.LowerErrorColor");
            SetBinding(DummyUpdate9Property, "Limits.LowerWarningColor");
            SetBinding(DummyUpdate10Property, "UndeterminedTrendPointColor");
            SetBinding(DummyUpdate11Property, "UndeterminedTrendPointSize");
            SetBinding(DummyUpdate12Property, "NormalTrendPointColor");
            SetBinding(DummyUpdate13Property, "NormalTrendPointSize");
            SetBinding(DummyUpdate14Property, "WarningTrendPointColor");
            SetBinding(DummyUpdate15Property, "WarningTrendPointSize");
            SetBinding(DummyUpdate16Property, "ErrorTrendPointColor");
            SetBinding(DummyUpdate17Property, "ErrorTrendPointSize");
        }

        /// <summary>
        /// Returns the window as a four-element array in the order X1, X2, Y1, Y2, or null when
        /// there is no DataContext. The direct cast throws InvalidCastException for any other
        /// DataContext type, so this display expects a TrendChartViewModelExt.
        /// </summary>
        protected override double[] GetWindow()
        {
            var viewModel = (TrendChartViewModelExt)DataContext;
            if (viewModel == null)
                return null;
            
            return new double[] { viewModel.X1, viewModel.X2, viewModel.Y1, viewModel.Y2 };
        }
    }
}
