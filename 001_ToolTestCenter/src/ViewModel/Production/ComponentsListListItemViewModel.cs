/*
 * A bindable row for one component. It holds the SAP and display material numbers, the short text
 * from the database, the localized name, the identifier used when saving, the result of the scan
 * check and the scanned serial number. Its setters raise PropertyChanged through the list item
 * base.
 */
using CALREFEN.UI.Base;

namespace Tool.TestCenter.ViewModel.Production
{
  public class ComponentsListListItemViewModel : ListItemViewModelBase<ComponentsListViewModel, ComponentsListListItemViewModel>
  {
    /// <summary>
    /// Holds the configuration's formatted material number, which is shown in the list.
    /// </summary>
    private string _materialNumberDisplay;
    /// <summary>
    /// Holds the plain SAP number of the component.
    /// </summary>
    private string _materialNumber;
    /// <summary>
    /// Is empty when the database returned no record for the material number.
    /// </summary>
    private string _materialShortText;
    private string _name;
    /// <summary>
    /// The key CheckComponentsViewModel passes to SaveSerialNumberOfComponent.
    /// </summary>
    private string _identifier;
    /// <summary>
    /// Every row must have this set for the step's IsSuccess to become true.
    /// </summary>
    private bool _successfullyChecked;
    /// <summary>
    /// Is set only after a material number match, and is empty after a mismatch.
    /// </summary>
    private string _serialNumber;
    /// <summary>
    /// Is true when created. After that it is driven by the selection and whether the list is
    /// enabled.
    /// </summary>
    private bool _isBorderVisible;

    public string MaterialNumberDisplay
    {
      get => _materialNumberDisplay;
      set
      {
        if (Equals(_materialNumberDisplay, value))
        {
          return;
        }

        _materialNumberDisplay = value;
        OnPropertyChanged();
      }
    }

    public string MaterialNumber
    {
      get => _materialNumber;
      set
      {
        if (Equals(_materialNumber, value))
        {
          return;
        }

        _materialNumber = value;
        OnPropertyChanged();
      }
    }

    public string MaterialShortText
    {
      get => _materialShortText;
      set
      {
        if (Equals(_materialShortText, value))
        {
          return;
        }

        _materialShortText = value;
        OnPropertyChanged();
      }
    }

    public string Name
    {
      get => _name;
      set
      {
        if (Equals(_name, value))
        {
          return;
        }

        _name = value;
        OnPropertyChanged();
      }
    }

    public string Identifier
    {
      get => _identifier;
      set
      {
        if (Equals(_identifier)) return;

        _identifier = value;
        OnPropertyChanged();
      }
    }

    public bool SuccessfullyChecked
    {
      get => _successfullyChecked;
      set
      {
        if (Equals(_successfullyChecked)) return;

        _successfullyChecked = value;
        OnPropertyChanged();
      }
    }

    public string SerialNumber
    {
      get => _serialNumber;
      set 
      {
        if (Equals(_serialNumber)) return;

        _serialNumber = value;
        OnPropertyChanged();
      }
    }

    public bool IsBorderVisible
    {
      get => _isBorderVisible;
      set
      {
        if (Equals(_isBorderVisible, value)) return;

        _isBorderVisible = value;
        OnPropertyChanged();
      }
    }
  }
}
