/*
 * Binds five display settings from the view model to the base class's dummy properties, so each
 * change reaches the base, and supplies the plotting window from the spectrum view model.
 */
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.UI.WPF.ResultView
{
    public class SpectrumChartViewGraphsDisplay : ChartViewGraphsDisplayBase
    {
        public SpectrumChartViewGraphsDisplay() : base()
        {
            SetBinding(DummyUpdate1Property, "CurrentSpectraColor");
            SetBinding(DummyUpdate2Property, "CurrentSpectraStrokeThickness");
            SetBinding(DummyUpdate3Property, "SnapshotSpectraColor");
            SetBinding(DummyUpdate4Property, "SnapshotSpectraStrokeThickness");
            SetBinding(DummyUpdate5Property, "ResultDisplayOptions");
        }

        /// <summary>
        /// Returns null while there is no data context; a context of another type makes the cast
        /// throw. The array order is X1, X2, Y1, Y2.
        /// </summary>
        protected override double[] GetWindow()
        {
            var model = (SpectrumChartViewModelExt) DataContext;

            if (model == null) return null;

            return new []{model.X1, model.X2, model.Y1, model.Y2};
        }
    }
}
