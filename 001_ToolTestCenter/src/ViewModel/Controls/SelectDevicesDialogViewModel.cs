/*
 * Builds content dialogs in which the user picks devices from a list and confirms with one or two
 * action buttons. Each static Show overload wraps a SelectDevicesDialogContentViewModel in a
 * MessageDialogViewModel, stores the dialog back on the content, and hands the dialog to the host.
 * The content view model turns the devices into selectable item view models. Its OK and
 * alternative commands are enabled only while at least one item is selected. When invoked, a
 * command closes the dialog and passes the selected devices to the caller's callback.
 * Single-device callbacks are adapted to the array form by taking the first selected device.
 */
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Driver;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Tool.TestCenter.ViewModel.Controls
{
    public static class SelectDevicesDialogViewModel
    {
        /// <summary>
        /// Delegates to the next overload with null as the cancel callback.
        /// </summary>
        public static void Show(IDevice[] devices, Action<IDevice> okAction, MessageDialogHostViewModel host, string caption, bool isProfilesList)
        {
            Show(devices, okAction, null, host, caption, isProfilesList);
        }

        public static void Show(IDevice[] devices, Action<IDevice> okAction, Action cancelAction, MessageDialogHostViewModel host, string caption, bool isProfilesList)
        {
            // Because okAction is an Action<IDevice>, this call resolves to the single-selection
            // constructor, which passes only the first selected device on.
            var content = new SelectDevicesDialogContentViewModel(devices, okAction) { IsProfilesList = isProfilesList};
            var dlg = new MessageDialogViewModel(MessageDialogStyle.ContentDialog, null, caption, null, content,
                new MessageDialogButtonViewModel("OK".Localize(), content.OkCommand, false, false),
                new MessageDialogButtonViewModel("Cancel".Localize(), cancelAction, true, true, true));
            // Must be set before the dialog can be confirmed, because Ok and AlternativeOk call
            // Dialog.Close() on this property.
            content.Dialog = dlg;
            host.ShowDialog(dlg);
        }

        public static void Show(IDevice[] devices, Action<IDevice[]> okAction, MessageDialogHostViewModel host, string caption)
        {
            // An Action<IDevice[]> selects the multi-selection constructor, so the callback
            // receives every selected device.
            var content = new SelectDevicesDialogContentViewModel(devices, okAction);
            var dlg = new MessageDialogViewModel(MessageDialogStyle.ContentDialog, null, caption, null, content,
                new MessageDialogButtonViewModel("OK".Localize(), content.OkCommand, false, false),
                new MessageDialogButtonViewModel("Cancel".Localize(), true, true));
            content.Dialog = dlg;
            host.ShowDialog(dlg);
        }

        public static void Show(IDevice[] devices, Action<IDevice> action1, Func<IDevice, bool> canExecuteAction1, string action1Label,
            Action<IDevice> action2, Func<IDevice, bool> canExecuteAction2, string action2Label,
            MessageDialogHostViewModel host, string caption)
        {
            // Both pairs of callbacks are single-device, so each command passes only the first
            // selected device and asks its can-execute function about that device alone.
            var content = new SelectDevicesDialogContentViewModel(devices, action1, canExecuteAction1, action2, canExecuteAction2);
            // The second action button is added only when action2 is given. With action2 null the
            // dialog has just the first action and Cancel, and AlternativeOkCommand is bound to no
            // button.
            var dlg = action2 != null ?
                new MessageDialogViewModel(MessageDialogStyle.ContentDialog, null, caption, null, content,
                new MessageDialogButtonViewModel(action1Label, content.OkCommand, false, false),
                new MessageDialogButtonViewModel(action2Label, content.AlternativeOkCommand, false, false),
                new MessageDialogButtonViewModel("Cancel".Localize(), true, true)) :
                new MessageDialogViewModel(MessageDialogStyle.ContentDialog, null, caption, null, content,
                new MessageDialogButtonViewModel(action1Label, content.OkCommand, false, false),
                new MessageDialogButtonViewModel("Cancel".Localize(), true, true));
            content.Dialog = dlg;

            host.ShowDialog(dlg);
        }
    }

    /// <summary>
    /// Holds the selectable device list and the two confirm commands, and stores the callbacks in
    /// array form whichever constructor was used.
    /// </summary>
    public class SelectDevicesDialogContentViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the static Show methods right after construction and before the dialog is shown;
        /// outside code cannot replace it because the setter is internal.
        /// </summary>
        public   MessageDialogViewModel                     Dialog { get; internal set; }
        public SelectDevicesDialogContentDeviceViewModel[]  Devices { get; private set; }
        public         System.Windows.Input.ICommand             OkCommand { get; private set; }
        private readonly Action<IDevice[]>                   _okAction;
        private readonly Func<IDevice[], bool>               _okCanExecute;
        public         System.Windows.Input.ICommand             AlternativeOkCommand { get; private set; }
        private readonly Action<IDevice[]>                   _alternativeOkAction;
        private readonly Func<IDevice[], bool>               _alternativeOkCanExecute;
        public           bool AllowMultiSelection { get; private set; }
        public bool IsProfilesList { get; set; }

        /// <summary>
        /// Wraps each single-device callback in a lambda that uses element 0 of the selected array.
        /// With items A and B both selected, okAction receives only A, the first in list order. A
        /// null can-execute or alternative callback leaves the matching field null, which the
        /// can-execute methods treat as no extra condition.
        /// </summary>
        public SelectDevicesDialogContentViewModel(IEnumerable<IDevice> devices, Action<IDevice> okAction, Func<IDevice, bool> okCanExecute = null,
            Action<IDevice> alternativeOkAction = null, Func<IDevice, bool> alternativeOkCanExecute = null)
        {
            Devices = devices.Select(x => new SelectDevicesDialogContentDeviceViewModel(x, this)).ToArray();
            _okAction = x =>
            {
                okAction(x[0]);
            };
            if (okCanExecute != null)
            {
                _okCanExecute = x =>
                {
                    return okCanExecute(x[0]);
                };
            }
            if (alternativeOkAction != null)
            {
                _alternativeOkAction = x =>
                {
                    alternativeOkAction(x[0]);
                };
            }
            if (alternativeOkCanExecute != null)
            {
                _alternativeOkCanExecute = x =>
                {
                    return alternativeOkCanExecute(x[0]);
                };
            }
            AllowMultiSelection = false;
            OkCommand = new RelayCommand(Ok, OkCanExecute);
            AlternativeOkCommand = new RelayCommand(AlternativeOk, AlternativeOkCanExecute);
        }

        /// <summary>
        /// Stores the array callbacks unchanged. When a can-execute function is null, the only
        /// requirement is that at least one device is selected.
        /// </summary>
        public SelectDevicesDialogContentViewModel(IEnumerable<IDevice> devices, Action<IDevice[]> okAction, Func<IDevice[], bool> okCanExecute = null, 
            Action<IDevice[]> alternativeOkAction = null, Func<IDevice[], bool> alternativeOkCanExecute = null)
        {
            Devices = devices.Select(x => new SelectDevicesDialogContentDeviceViewModel(x, this)).ToArray();
            _okAction = okAction;
            _okCanExecute = okCanExecute;
            _alternativeOkAction = alternativeOkAction;
            _alternativeOkCanExecute = alternativeOkCanExecute;
            AllowMultiSelection = true;
            OkCommand = new RelayCommand(Ok, OkCanExecute);
            AlternativeOkCommand = new RelayCommand(AlternativeOk, AlternativeOkCanExecute);
        }

        /// <summary>
        /// Closes the dialog first. It then collects the selected items' models in list order and
        /// hands them to the OK callback.
        /// </summary>
        private void Ok()
        {
            Dialog.Close();
            _okAction(Devices.Where(x => x.IsSelected).Select(x => x.Model).ToArray());
        }

        /// <summary>
        /// With nothing selected, the result is false and the custom check is not called. Otherwise
        /// the custom check, if any, decides; for example, with two of five items selected it
        /// receives a two-element array.
        /// </summary>
        private bool OkCanExecute()
        {
            if (Devices.Any(x => x.IsSelected))
            {
                if (_okCanExecute != null)
                {
                    return _okCanExecute(Devices.Where(x => x.IsSelected).Select(x => x.Model).ToArray());
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors Ok, but for the second action button and its callback.
        /// </summary>
        private void AlternativeOk()
        {
            Dialog.Close();
            _alternativeOkAction(Devices.Where(x => x.IsSelected).Select(x => x.Model).ToArray());
        }

        /// <summary>
        /// Same rule as OkCanExecute, but using the alternative check.
        /// </summary>
        private bool AlternativeOkCanExecute()
        {
            if (Devices.Any(x => x.IsSelected))
            {
                if (_alternativeOkCanExecute != null)
                {
                    return _alternativeOkCanExecute(Devices.Where(x => x.IsSelected).Select(x => x.Model).ToArray());
                }
                return true;
            }
            return false;
        }
    }
}
