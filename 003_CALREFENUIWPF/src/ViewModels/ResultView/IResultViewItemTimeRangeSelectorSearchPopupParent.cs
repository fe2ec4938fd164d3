using CALREFEN.Math;
using CALREFEN.Toolkit.ResultView;
using System.Collections.Generic;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Owner of the time range search popup, which supplies what to search and receives the chosen
    /// entry.
    /// </summary>
    public interface IResultViewItemTimeRangeSelectorSearchPopupParent
    {
        object DataSource { get; }
        DateTimeRange SearchTimeRange { get; }

        /// <summary>
        /// If the Datasource is not a product, this may be null.
        /// </summary>
        List<SlimProductDescription> SelectedProducts { get; }
        /// <summary>
        /// Called when the user confirms an entry in the popup.
        /// </summary>
        public void OnSearchPopupOk(TimeRangeSelectorViewItemSearchPopupEntryData selectedEntry);
    }
}
