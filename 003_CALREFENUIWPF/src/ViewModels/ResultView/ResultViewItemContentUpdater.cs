/*
 * Builds the content view model for a result view cell from the model's result type and installs
 * it on the item. UpdateContent picks the type, using the shared empty-cell instance for a missing
 * model or an unknown type. ApplyContent then pushes the model into result-based content, sets
 * whether context commands are enabled, loads data-sourced content and finally assigns
 * item.Content.
 */
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultViewItemContentUpdater
    {
        public virtual void UpdateContent(ResultViewItemViewModel item, bool contextCommandsEnabled)
        {
            ViewModelBase content;

            if (item.Model == null)
            {
                // The empty cell is one shared instance, not a new object per item.
                content = ResultViewItemEmptyCellViewModel.Instance;
            }
            else
            {
                switch (item.Model.ResultType)
                {
                    case ResultViewType.Double:
                    case ResultViewType.DoubleTrend:
                        // Double and DoubleTrend share one view model and differ only in the trend
                        // flag, e.g. DoubleTrend sets ShowTrend to true.
                        content = new ResultViewItemDoubleViewModel(item)
                        {
                            ShowTrend = item.Model.ResultType == ResultViewType.DoubleTrend,
                        };
                        break;
                    case ResultViewType.MultiResultTrend:
                        content = new ResultViewItemMultiTrendViewModel(item);
                        break;
                    case ResultViewType.Spectrum:
                        content = new ResultViewItemSpectrumViewModel(item);
                        break;
                    case ResultViewType.String:
                        content = new ResultViewItemStringViewModel(item);
                        break;
                    case ResultViewType.Status:
                        content = new ResultViewItemStatusViewModel(item);
                        break;
                    case ResultViewType.Table:
                        content = new ResultViewItemTableViewModel(item);
                        break;
                    case ResultViewType.XY:
                        content = new ResultViewItemXYViewModel(item);
                        break;
                    case ResultViewType.Polar:
                        content = new ResultViewItemPolarViewModel(item);
                        break;
                    case ResultViewType.ClusteredTrend:
                        content = new ResultViewItemClusteredTrendViewModel(item);
                        break;
                    case ResultViewType.StatisticsTable:
                        content = new ResultViewItemStatisticsTableViewModel(item);
                        break;
                    case ResultViewType.TimeRangeSelector:
                        content = new ResultViewItemTimeRangeSelectorViewModel(item);
                        break;
                    case ResultViewType.ResultSelector:
                        content = new ResultViewItemResultSelectorViewModel(item);
                        break;
                    case ResultViewType.ProductSelector:
                        content = new ResultViewItemProductSelectorViewModel(item);
                        break;
                    default:
                        // An unknown type falls back to the empty cell, just like a missing model.
                        content = ResultViewItemEmptyCellViewModel.Instance;
                        break;
                }
            }

            ApplyContent(content, item, contextCommandsEnabled);
        }

        protected void ApplyContent(ViewModelBase content, ResultViewItemViewModel item, bool contextCommandsEnabled)
        {
            // Content that does not derive from the result base skips both the model update and
            // the context-command setting.
            if (content is ResultViewItemResultViewModelBase resultContent)
            {
                // Update runs before Load, so data-sourced content loads with the model already
                // applied.
                resultContent.Update(item.Model);
                resultContent.ContextCommandsEnabled = contextCommandsEnabled;
            }

            (content as ResultViewItemDataSourcedResultViewModelBase)?.Load();

            // Assigned last, so the item only exposes content that has already been updated and
            // loaded.
            item.Content = content;
        }
    }
}
