/*
 * Shows a list of devices in a dialog and hands the user's selection to caller-supplied actions.
 * Each Show overload builds a SelectDevicesDialogContentViewModel, wraps it in a
 * MessageDialogViewModel whose buttons bind to the content's OkCommand and AlternativeOkCommand,
 * assigns content.Dialog, then shows it. Dialog has to be set before a command runs because Ok and
 * AlternativeOk close it first. Single-device overloads adapt their actions to the array form by
 * using the first selected device and turn multi-selection off. Each row view model reports
 * selection changes back to its parent, which refreshes both commands' enabled state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels
{
    public static class SelectDevicesDialogViewModel
    {
        public static void Show(IDevice[] devices, Action<IDevice> okAction, MessageDialogHostViewModel host, string caption, bool multiSelect)
        {
            // Same dialog with no action behind Cancel.
            Show(devices, okAction, null, host, caption, multiSelect);
        }

        public static void Show(IDevice[] devices, Action<IDevice> okAction, Action cancelAction, MessageDialogHostViewModel host, string caption, bool multiSelect)
        {
            // Uses the single-device constructor, so AllowMultiSelection is false even when
            // multiSelect is true. The flag only switches rows to profile-list naming.
            SelectDevicesDialogContentViewModel content = new SelectDevicesDialogContentViewModel(devices, okAction) { IsProfilesList = multiSelect };
            MessageDialogViewModel              dialog  = new MessageDialogViewModel(MessageDialogStyle.Primary
                                                                                   , null
                                                                                   , caption
                                                                                   , null
                                                                                   , content
                                                                                   , new MessageDialogButtonViewModel("OK".Localize(), content.OkCommand)
                                                                                   , new MessageDialogButtonViewModel("Cancel".Localize(), cancelAction, true));
            // Must precede showing, since confirming calls Dialog.Close before the action.
            content.Dialog = dialog;
            host.ShowDialog(dialog);
        }

        /// <summary>
        /// Array overload: rows toggle independently and okAction receives every selected device in
        /// list order.
        /// </summary>
        public static void Show(IDevice[] devices, Action<IDevice[]> okAction, MessageDialogHostViewModel host, string caption)
        {
            SelectDevicesDialogContentViewModel content = new SelectDevicesDialogContentViewModel(devices, okAction);
            MessageDialogViewModel              dialog  = new MessageDialogViewModel(MessageDialogStyle.Primary
                                                                                   , null
                                                                                   , caption
                                                                                   , null
                                                                                   , content
                                                                                   , new MessageDialogButtonViewModel("OK".Localize(), content.OkCommand)
                                                                                   , new MessageDialogButtonViewModel("Cancel".Localize(), true)
                                                                                    );
            content.Dialog = dialog;
            host.ShowDialog(dialog);
        }


        public static void Show(IDevice[] devices
                              , Action<IDevice> action1
                              , Func<IDevice, bool> canExecuteAction1
                              , string action1Label
                              , Action<IDevice> action2
                              , Func<IDevice, bool> canExecuteAction2
                              , string action2Label
                              , MessageDialogHostViewModel host
                              , string caption)
        {
            SelectDevicesDialogContentViewModel content = new SelectDevicesDialogContentViewModel(devices
                                                                                                , action1
                                                                                                , canExecuteAction1
                                                                                                , action2
                                                                                                , canExecuteAction2);
            // A third button appears only when action2 is given. Without it the alternative
            // command is never bound and its action field stays null.
            MessageDialogViewModel              dialog  = action2 != null ? new MessageDialogViewModel(
                                                              MessageDialogStyle.Primary
                                                            , null
                                                            , caption
                                                            , null
                                                            , content
                                                            , new MessageDialogButtonViewModel(action1Label,                  content.OkCommand)
                                                            , new MessageDialogButtonViewModel(action2Label,                  content.AlternativeOkCommand)
                                                            , new MessageDialogButtonViewModel("Cancel".Localize(), true)) :

                                                          new MessageDialogViewModel(
                                                              MessageDialogStyle.Primary
                                                            , null
                                                            , caption
                                                            , null
                                                            , content
                                                            , new MessageDialogButtonViewModel(action1Label,                  content.OkCommand)
                                                            , new MessageDialogButtonViewModel("Cancel".Localize(), true));
            content.Dialog = dialog;
            host.ShowDialog(dialog);
        }
    }


    public class SelectDevicesDialogContentViewModel : ViewModelBase
    {
        /// <summary>
        /// Actions are stored in array form; the single-device constructor wraps its delegates to
        /// pass only the first element.
        /// </summary>
        private readonly            Action<IDevice[]>  _okAction;
        private readonly            Func<IDevice[],bool> _okCanExecute;
        private readonly            Action<IDevice[]>  _alternativeOkAction;
        private readonly            Func<IDevice[],bool> _alternativeOkCanExecute;

        public MessageDialogViewModel Dialog { get; internal set; }

        public SelectDevicesDialogContentDeviceViewModel[] Devices { get; }

        public ICommand OkCommand { get; }

        /// <summary>
        /// Closes the dialog first, then passes the selected models in list order.
        /// </summary>
        private void Ok()
        {
            Dialog.Close();
            _okAction(Devices.Where(x => x.IsSelected).Select(x => x.Model).ToArray());
        }

        /// <summary>
        /// False with nothing selected, so caller predicates only ever receive a non-empty array.
        /// The wrapped single-device predicates read element 0 of that array. With no predicate,
        /// any selection enables OK.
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

        public ICommand AlternativeOkCommand { get; }

        /// <summary>
        /// Same close-then-call order as Ok, using the second action.
        /// </summary>
        private void AlternativeOk()
        {
            Dialog.Close();
            _alternativeOkAction(Devices.Where(x => x.IsSelected).Select(x => x.Model).ToArray());
        }

        /// <summary>
        /// Same rule as OkCanExecute: an empty selection disables the button before the predicate
        /// is consulted.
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


        public             bool AllowMultiSelection { get; }
        public bool IsProfilesList { get; set; }

        public SelectDevicesDialogContentViewModel(IEnumerable<IDevice> devices, Action<IDevice> okAction, Func<IDevice, bool> okCanExecute = null, Action<IDevice> alternativeOkAction = null, Func<IDevice, bool> alternativeOkCanExecute = null)
        {
            Devices              = devices.Select(x => new SelectDevicesDialogContentDeviceViewModel(x, this)).ToArray();
            // Only the first selected device is passed. In single-select mode at most one row is
            // selected, so nothing is dropped.
            _okAction            = x => okAction(x[0]);
            if (okCanExecute != null)
            {
                _okCanExecute        = x => okCanExecute(x[0]);
            }

            if (alternativeOkAction != null)
            {
                _alternativeOkAction = x => alternativeOkAction(x[0]);
            }

            if (alternativeOkCanExecute != null)
            {
                _alternativeOkCanExecute = x => alternativeOkCanExecute(x[0]);
            }

            // Single-select: choosing a row clears all others, and clicking a selected row keeps
            // it selected.
            AllowMultiSelection = false;
            OkCommand            = new RelayCommand(Ok, OkCanExecute);
            AlternativeOkCommand = new RelayCommand(AlternativeOk, AlternativeOkCanExecute);
        }

        public SelectDevicesDialogContentViewModel(IEnumerable<IDevice> devices, Action<IDevice[]> okAction,  Func<IDevice[], bool> okCanExecute = null, Action<IDevice[]> alternativeOkAction = null, Func<IDevice[], bool> alternativeOkCanExecute = null)
        {
            Devices              = devices.Select(x => new SelectDevicesDialogContentDeviceViewModel(x, this)).ToArray();
            _okAction            = okAction;
            _okCanExecute        = okCanExecute;
            _alternativeOkAction = alternativeOkAction;
            _alternativeOkCanExecute = alternativeOkCanExecute;
            // Multi-select: clicking a row toggles it without affecting the others.
            AllowMultiSelection  = true;
            OkCommand            = new RelayCommand(Ok, OkCanExecute);
            AlternativeOkCommand = new RelayCommand(AlternativeOk, AlternativeOkCanExecute);
        }
    }

    public class SelectDevicesDialogContentDeviceViewModel : ViewModelBase
    {
        private bool _isSelected;

        public IDevice Model { get; internal set; }

        public SelectDevicesDialogContentViewModel Parent { get; }

        /// <summary>
        /// Only in a profiles list does a non-profiled spectrometer with a non-empty display name
        /// show that display name. All other cases show Model.Name, for example an empty display
        /// name or a ProfiledDevice.
        /// </summary>
        public string Name
        {
            get
            {
                ISpectrometerDevice spectrometerDevice = Model as ISpectrometerDevice;
                bool isProfiled =  Model is ProfiledDevice;
                if (Parent != null && Parent.IsProfilesList && spectrometerDevice != null && !isProfiled && !string.IsNullOrEmpty(spectrometerDevice.DisplayName))
                {
                    return spectrometerDevice.DisplayName;
                }
                return Model.Name;
            }
        }

        public string DeviceInfo
        {
            get { return Model.DeviceInfo; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Skips repeated assignments. Siblings set to false do not re-enter the deselect
                // loop, which runs only when a row becomes selected.
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");

                // Single-select only: selecting this row clears every sibling. Each sibling's
                // setter then raises its own change notification.
                if (!Parent.AllowMultiSelection)
                {
                    if (IsSelected)
                    {
                        foreach (SelectDevicesDialogContentDeviceViewModel child in Parent.Devices.Where(x => x != this))
                        {
                            child.IsSelected = false;
                        }
                    }
                }

                // Refreshes both buttons on every actual change, so OK becomes enabled as soon as
                // one row is selected.
                Parent.UpdateCommands(Parent.OkCommand, Parent.AlternativeOkCommand);
            }
        }

        public ICommand SelectCommand { get; }

        private void Select()
        {
            // Multi-select toggles; single-select only ever selects, so at least one row stays
            // chosen once picked.
            if (Parent.AllowMultiSelection)
            {
                IsSelected = !IsSelected;
            }
            else
            {
                IsSelected = true;
            }
        }

        public ICommand DoubleClickCommand { get; }

        private void DoubleClick()
        {
            // Double-click confirms only when this row is the sole selection. With other rows also
            // selected in multi-select, it does nothing.
            if (IsSelected && !Parent.Devices.Any(x => x.IsSelected && x != this))
            {
                Parent.OkCommand.Execute(null);
            }
        }

        public SelectDevicesDialogContentDeviceViewModel(IDevice model, SelectDevicesDialogContentViewModel parent)
        {
            Model         = model;
            Parent        = parent;
            // Neither row command has a can-execute check; Select and DoubleClick apply their own
            // rules.
            SelectCommand = new RelayCommand(Select);
            DoubleClickCommand = new RelayCommand(DoubleClick);
        }
    }
}
