/*
 * Holds the unit selector's items, which are rebuilt wholesale from overview entries, and hands
 * the same click callback to every item.
 */
using System.Linq;
using CALREFEN.Referencing;
using CALREFEN.UI.Base;
using ReferenceHistoryUnitEntryListItemViewModel = CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory.ReferenceHistoryUnitEntryListItemViewModel;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory {
  public class ReferenceHistoryUnitEntryListViewModel : ListViewModelBase<ReferenceHistoryUnitEntryListViewModel, ReferenceHistoryUnitEntryListItemViewModel> {
    private readonly System.Action<ReferenceMeasurementsInfo> _onClick;

    public ReferenceHistoryUnitEntryListViewModel(System.Action<ReferenceMeasurementsInfo> onClick) {
      Items = new UIObservableCollection<ReferenceHistoryUnitEntryListItemViewModel>();
      _onClick = onClick;
    }

    /// <summary>
    /// Replaces the whole collection instead of editing it, then selects the item whose UnitKey
    /// matches; if none matches, nothing is selected.
    /// </summary>
    internal void Update(ReferenceMeasurementsInfo[] entries, string selectedUnitKey) {
      Items = new UIObservableCollection<ReferenceHistoryUnitEntryListItemViewModel>(entries.Select(x => new ReferenceHistoryUnitEntryListItemViewModel(x, _onClick)));
      SelectedItem = Items.FirstOrDefault(x => x.Model.UnitKey == selectedUnitKey);
    }

    /// <summary>
    /// Refreshes only the sub-headers; the items and the selection stay as they are.
    /// </summary>
    internal void UpdateAgeDisplays() {
      foreach(var item in Items) {
        item.UpdateSubHeader();
      }
    }
  }
}
