/*
 * Sampling choices used for the X and Y axis settings of IChartViewModel.
 */
namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public enum ChartAxisSamplingMode
    {
        Average,
        KeepExtremes
    }
}
