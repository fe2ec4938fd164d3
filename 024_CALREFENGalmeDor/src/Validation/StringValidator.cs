/*
 * Wraps one string for WPF binding and flags it through IDataErrorInfo when it is required but
 * null or empty; no format check is made.
 */
using System.ComponentModel;

namespace CALREFEN.GalmeDor.Validation
{
  public class StringValidator : IDataErrorInfo, INotifyPropertyChanged
  {
    private string _value = string.Empty;
    private string _error = string.Empty;

    private bool _isRequired; 

    public StringValidator()
    {
    }

    public StringValidator(bool isRequired)
    {
      _isRequired = isRequired;
    }

    public string Value
    {
      get { return _value; }
      set
      {
        _value = value;
        OnPropertyChanged("Value");
      }
    }
    
    public string Error
    {
      get { return _error; }
    }

    public bool IsRequired
    {
      get { return _isRequired; }
      set
      {
        _isRequired = value;
        OnPropertyChanged("IsRequired");
      }
    }

    public bool HasError
    {
      get { return !string.IsNullOrEmpty(_error); }
    }

    /// <summary>
    /// Each lookup resets the error first, so any column other than "Value" reports none, and a
    /// validator that is not required never reports one.
    /// </summary>
    public string this[string columnName]
    {
      get
      {
        _error = string.Empty;
        if (columnName == "Value")
        {
          if (_isRequired && string.IsNullOrEmpty(_value))
            _error = "This value is required";
        }
        
        // Raised from inside the getter so bindings on HasError and Error refresh after every
        // check.
        OnPropertyChanged("HasError");
        OnPropertyChanged("Error");
        return _error;
      }
    }

    void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;

  }
}
