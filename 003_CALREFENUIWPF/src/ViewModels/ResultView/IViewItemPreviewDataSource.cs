using CALREFEN.Toolkit.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// A data source that makes up sample data for each view item type instead of reading stored
    /// results (the product editor's preview); the result view asks it for data also outside history.
    /// </summary>
    public interface IViewItemPreviewDataSource : IClusteredTrendViewItemDataSource, IDoubleViewItemDataSource, IMultiTrendViewItemDataSource,
        IPolarViewItemDataSource, IProductSelectorViewItemDataSource, IResultSelectorViewItemDataSource, ISpectrumViewItemDataSource,
        IStatusViewItemDataSource, IStringViewItemDataSource, ITimeRangeSelectorViewItemDataSource, ITrendViewItemDataSource
    {
    }
}
