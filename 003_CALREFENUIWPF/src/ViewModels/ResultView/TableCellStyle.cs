/*
 * Table cell styles; Normal has value 0, so it is the default.
 */
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Measurement;
using CALREFEN.Toolkit.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public enum TableCellStyle
    {
        Normal,
        Header
    }
}
