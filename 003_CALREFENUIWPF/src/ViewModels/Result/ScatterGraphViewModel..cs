/*
 * Scatter graph type that adds no members to GraphViewModel.
 */
namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public class ScatterGraphViewModel : GraphViewModel
    {
    }
}
