/*
 * Base for device settings detail panes: subclasses raise Modified through InvokeModified after
 * edits, and take each periodic equipment parameter refresh.
 */
using System;

using CALREFEN.Toolkit;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings;

public abstract class DeviceSettingsDetailsViewModelBase : ViewModelBase
{
    public event EventHandler Modified;

    public void InvokeModified()
    {
        Modified?.Invoke(this, EventArgs.Empty);
    }

    public abstract void OnUpdateTimerElapsed(SystemEquipmentParameter equipmentParameter);
}
