/*
 * Holds an IP address both as typed text and as a parsed IPAddress for WPF binding, keeps the two
 * in step through their setters, and reports text errors through IDataErrorInfo.
 */
using System.ComponentModel;
using System.Net;

namespace CALREFEN.GalmeDor.Validation
{
  public class IPValidator : IDataErrorInfo, INotifyPropertyChanged
  {
    private string _textValue = "";
    /// <summary>
    /// Starts as loopback while the text starts empty, so the two agree only once either setter has
    /// run.
    /// </summary>
    private IPAddress _value = IPAddress.Parse("127.0.0.1");
    private string _error = string.Empty; 
    private bool _isRequired; 

    public IPValidator()
    {
    }

    public IPValidator(bool isRequired)
    {
      _isRequired = isRequired;
    }

    public string TextValue
    {
      get { return _textValue; }
      // Text that does not parse leaves the previous address in place, but both properties are
      // still announced.
      set
      {
        _textValue = value;
        UpdateValue();
        OnPropertyChanged("TextValue");
        OnPropertyChanged("Value");
      }
    }

    public System.Net.IPAddress Value
    {
      get { return _value; }
      set
      {
        _value = value;
        UpdateTextValue();
        OnPropertyChanged("Value");
        OnPropertyChanged("TextValue");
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
    /// Only "TextValue" is checked, and any other name clears the error. Empty text on a required
    /// field gives the required message. Any other text that IPAddress.TryParse rejects gives the
    /// invalid-address message, so empty optional text also fails.
    /// </summary>
    public string this[string columnName]
    {
      get
      {
        _error = string.Empty;
        if (columnName == "TextValue")
        {
          if (_isRequired && string.IsNullOrEmpty(_textValue))
            _error = "This _value is required";
          else
          {
            IPAddress currentValue;
            if (!IPAddress.TryParse(_textValue, out currentValue))
              _error = "This is not a valid ip address";
          }
        }
        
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

    bool UpdateValue()
    {
      IPAddress currentValue;
      if(IPAddress.TryParse(_textValue, out currentValue))
      {
        _value = currentValue;
        return true;
      }
      return false;
    }

    void UpdateTextValue()
    {
      _textValue = _value.ToString();
    }



  }
}
