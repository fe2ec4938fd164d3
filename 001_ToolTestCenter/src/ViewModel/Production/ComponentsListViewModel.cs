/*
 * The component list, which adds an enabled flag. CheckComponentsViewModel sets it to false on
 * activation and reads it to decide which row border is shown.
 */
using CALREFEN.UI.Base;

namespace Tool.TestCenter.ViewModel.Production
{
  public class ComponentsListViewModel : ListViewModelBase<ComponentsListViewModel, ComponentsListListItemViewModel>
  {
    private bool _isComponentsListEnabled;

    public bool IsComponentsListEnabled
    {
      get => _isComponentsListEnabled;
      set
      {
        if (Equals(_isComponentsListEnabled, value))
        {
          return;
        }

        _isComponentsListEnabled = value;
        OnPropertyChanged();
      }
    }
  }
}
