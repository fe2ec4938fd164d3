/*
 * A chart view model base that exposes a required scene and ignores legend selection changes
 * unless overridden.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public abstract class AdtChartViewModelBase : ViewModelBase
    {
        public virtual void OnLegendSelectionChanged(ChartLegendEntryListItemViewModel item)
        {
        }

        public abstract AdtChartSceneBase Scene { get; }
    }
}
