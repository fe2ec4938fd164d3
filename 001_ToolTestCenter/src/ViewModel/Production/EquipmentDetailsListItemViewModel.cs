/*
 * A bindable row for one piece of test equipment. The row keeps its EquipmentData and
 * TestEquipment objects as plain properties without change notification. Its display strings and
 * check flag are exposed as properties that raise PropertyChanged through the list item base. The
 * rows are held by EquipmentDetailsListViewModel.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core.ProductionDatabase.Data.Production;

namespace Tool.TestCenter.ViewModel.Production
{
  public class EquipmentDetailsListItemViewModel : ListItemViewModelBase<EquipmentDetailsListViewModel, EquipmentDetailsListItemViewModel>
  {
    
    /// <summary>
    /// Backing field only; assigning EquipmentData raises no PropertyChanged, so bound views do not
    /// refresh when the object is replaced.
    /// </summary>
    private EquipmentData _equipmentData;
    private string _equipmentId;
    private string _name;
    private string _certificate;
    private string _identifier;
    private bool _successfullyChecked;
    private string _sDatFile;
    private string _dataBaseInfo;
    private bool _isBorderVisible;
    /// <summary>
    /// A plain auto-property. Replacing it does not notify bindings.
    /// </summary>
    public TestEquipment TestEquipment { get; set; }

    public EquipmentData EquipmentData
    {
      get => _equipmentData;
      // Unlike the other properties here, the setter stores the value without any check or
      // notification.
      set => _equipmentData = value;
    }

    /// <summary>
    /// The setter skips equal values, so re-assigning the same string raises no PropertyChanged.
    /// </summary>
    public string EquipmentId
    {
      get => _equipmentId;
      set
      {
        if (Equals(_equipmentId, value))
        {
          return;
        }

        _equipmentId = value;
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

    public string Certificate
    {
      get => _certificate;
      set
      {
        if (Equals(_certificate, value))
        {
          return;
        }

        _certificate = value;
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

    public string SDatFile
    {
      get => _sDatFile;
      set
      {
        if (Equals(_sDatFile)) return;

        _sDatFile = value;
        OnPropertyChanged();
      }
    }

    public string DataBaseInfo
    {
      get => _dataBaseInfo;
      set
      {
        if (Equals(_dataBaseInfo, value))
        {
          return;
        }

        _dataBaseInfo = value;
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
