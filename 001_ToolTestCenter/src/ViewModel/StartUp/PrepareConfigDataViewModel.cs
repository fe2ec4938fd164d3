/*
 * Feeds a startup progress page. It holds a message, a progress value and an error flag, each of
 * which notifies only when its value changes. NextPageCommand runs the action supplied by the
 * caller.
 */
using CALREFEN.UI.Base;
using System;
using System.Windows.Input;
 
namespace Tool.TestCenter.ViewModel.StartUp
{
  public class PrepareConfigDataViewModel : ViewModelBase
  {
    string _message;
    int _progressValue;
    bool _isError;

    public ICommand NextPageCommand { get; }

    public PrepareConfigDataViewModel(Action nextPage)
    {
      _message = "TestMessage";
      // Wraps the caller's action, so the page has no navigation logic of its own.
      NextPageCommand = new RelayCommand(nextPage);
    }

    public string Message 
    {
      get => _message;
      set
      {
        if (Equals(_message, value))
          return;
        _message = value;
        OnPropertyChanged();
      }
    }

    public int ProgressValue
    {
      get => _progressValue;
      set
      {
        if (_progressValue == value)
          return;
        _progressValue = value;
        OnPropertyChanged();
      }
    }

    public bool IsError
    {
      get => _isError;
      set
      {
        if (_isError == value)
          return;
        _isError = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Sets the three values in order. Because isError defaults to false, a plain progress update
    /// clears an error shown earlier.
    /// </summary>
    public void SetProgressInfo(string message, int progressValue, bool isError = false)
    {
      this.Message = message;
      this.ProgressValue = progressValue;
      this.IsError = isError;
    }

    /// <summary>
    /// Changes only the error flag and leaves the message and progress as they are.
    /// </summary>
    public void ShowErrorInfo(bool show)
    {
      IsError = show;
    }    
  }
}
