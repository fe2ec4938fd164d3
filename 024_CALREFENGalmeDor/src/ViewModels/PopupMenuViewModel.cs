/*
 * Base for the popup menus, holding the item list and a header with change notification. Derived
 * menus assign a new Items collection in OnOpen, and because the setter compares by reference, a
 * new collection always notifies.
 */
namespace CALREFEN.GalmeDor.ViewModels
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using CALREFEN.GalmeDor.Base;
  using CALREFEN.Toolkit;
  using CALREFEN.UI.Base;
  using CALREFEN.UI.WPF.ViewModels;

  public class PopupMenuViewModel : PopupViewModelBase
  {
    private UIObservableCollection<ViewModelBase> _items;
    private string _header;

    public UIObservableCollection<ViewModelBase> Items
    {
      get
      {
        return _items;
      }
      set
      {
        if (value == _items)
          return;

        _items = value;
        OnPropertyChanged("Items");
      }
    }

    public string Header
    {
      get
      {
        return _header;
      }
      set
      {
        if (value == _header)
          return;

        _header = value;
        OnPropertyChanged("Header");
      }
    }
  }
}
