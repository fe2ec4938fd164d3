/*
 * A row for one test mode. Setting Name derives a localization key from it, and
 * DescriptionLocalized returns that key localized.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using Tool.TestCenter.Core;

namespace Tool.TestCenter.ViewModel.TestMode
{
  public class TestModeListItemViewModel : ListItemViewModelBase<TestModeListViewModel, TestModeListItemViewModel>
  {
    private string _name;
    private string _descriptionLocalized;

    public string Name
    {
      get => _name;
      set
      {
        if (_name == value) return;
        _name = value;
        OnPropertyChanged();
        // For a Name of X the key is TestMode_X, so every mode needs a matching entry in the
        // localization resources.
        DescriptionLocalized = $"TestMode_{_name}";
      }
    }

    public string DescriptionLocalized
    {
      get
      {
        // The stored key is localized again on every read rather than once when it is set.
        return _descriptionLocalized.Localize();
      }
      set 
      {
        if (_descriptionLocalized == value) return;
        _descriptionLocalized = value;
        OnPropertyChanged();
      }
    }

    public TestCenterTestMode TestMode { get; set; }
  }
}
