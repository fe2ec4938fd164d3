using System.ComponentModel;

namespace Tool.CenServiceTool.Commands
{
    /// <summary>
    /// A tab view model that MainWindowViewModel tells when the selected tab changes.
    /// </summary>
    public interface INotifyingTab
    {
        void OnTabChanged(PropertyChangedEventArgs e);
    }
}
