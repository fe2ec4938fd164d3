/*
 * Header-only popup entry that titles a group of items; PropertyChanged is raised only when the
 * text actually changes.
 */
namespace CALREFEN.GalmeDor.ViewModels
{
  using CALREFEN.UI.Base;

  public class PopupMenuCategoryItemViewModel : ViewModelBase
  {
    private string _header;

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
