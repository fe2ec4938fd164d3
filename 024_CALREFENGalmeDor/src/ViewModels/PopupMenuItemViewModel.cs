/*
 * Bindable data for one clickable popup entry: its text, an emphasis flag, and a command with its
 * parameter. Each setter returns early on an unchanged value and otherwise raises PropertyChanged
 * with the property's name.
 */
namespace CALREFEN.GalmeDor.ViewModels
{
  using System.Windows.Input;
  using CALREFEN.UI.Base;

  public class PopupMenuItemViewModel : ViewModelBase
  {
    private string _header;
    private bool _emphasize;
    private ICommand _command;
    private object _commandParameter;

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

    public bool Emphasize
    {
      get
      {
        return _emphasize;
      }
      set
      {
        if (value == _emphasize)
          return;

        _emphasize = value;
        OnPropertyChanged("Emphasize");
      }
    }

    public ICommand Command
    {
      get
      {
        return _command;
      }
      set
      {
        // Command and CommandParameter compare by reference, so a distinct but equal object still
        // raises a change; Header compares string contents.
        if (value == _command)
          return;

        _command = value;
        OnPropertyChanged("Command");
      }
    }

    public object CommandParameter
    {
      get
      {
        return _commandParameter;
      }
      set
      {
        if (value == _commandParameter)
          return;

        _commandParameter = value;
        OnPropertyChanged("CommandParameter");
      }
    }
  }
}
