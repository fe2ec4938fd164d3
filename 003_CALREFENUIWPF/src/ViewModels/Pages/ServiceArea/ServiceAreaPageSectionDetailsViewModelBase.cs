/*
 * The base for service-area page sections: each one supplies header command items and implements
 * refresh hooks for activation and for timer ticks.
 */
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea
{
    public abstract class ServiceAreaPageSectionDetailsViewModelBase : ViewModelBase
    {
        public UIObservableCollection<PageHeaderCommandBarItemViewModel> GlobalCommands { get; protected set; }
        public abstract void UpdateOnActivate();
        public abstract void UpdateOnTimerElapsed();
    }
}
