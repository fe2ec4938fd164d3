/*
 * Popup in which the user picks the unit whose history the page shows. Showing it loads all
 * history overview entries with the page's current unit preselected. Choosing an entry, by a
 * selection change or by an item click, calls the page's SelectUnit.
 */
namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory {
  public class ReferenceHistoryUnitSelectorPopupViewModel : PopupViewModelBase {
    public ReferenceHistoryUnitSelectorPopupViewModel(ReferenceHistoryPageViewModel parent) {
      Parent = parent;

      Entries = new ReferenceHistoryUnitEntryListViewModel(parent.SelectUnit);
      Entries.SelectedItemChanged += Entries_SelectedItemChanged;
    }

    /// <summary>
    /// A null selection is ignored, for example after an update finds no item with the current key.
    /// </summary>
    private void Entries_SelectedItemChanged(object sender, System.EventArgs e) {
      var entry = Entries.SelectedItem?.Model;
      if(entry != null) {
        Parent.SelectUnit(entry);
      }
    }

    public ReferenceHistoryPageViewModel Parent { get; }

    public ReferenceHistoryUnitEntryListViewModel Entries { get; }

    public ModelCheckResultViewModel ModelCheckResultViewModel => null;

    protected override void OnShow() => Entries.Update(Parent.ReferencingControl.GetHistoryOverview(), Parent.UnitKey);

    /// <summary>
    /// Only the age texts are refreshed here; the entries are reloaded only when the popup is
    /// shown.
    /// </summary>
    internal void Update() => Entries.UpdateAgeDisplays();
  }
}
