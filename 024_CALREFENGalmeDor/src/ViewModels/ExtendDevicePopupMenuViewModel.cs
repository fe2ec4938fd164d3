/*
 * Backs a popup menu for extending a device either from a file or from a spectrometer. Each item
 * closes the popup and then runs the matching MainViewModel command. The items' can-execute checks
 * defer to those commands. OpenOrExecute opens the menu only when the spectrometer option is
 * available, and otherwise goes straight to the file option.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class ExtendDevicePopupMenuViewModel : PopupViewModelBase, IWeakEventListener
    {
        public MainViewModel Main { get; }

        public ICommand ExtendDeviceFromFileCommand { get; }

        public ICommand ExtendDeviceFromSpectrometerCommand { get; }

        public ICommand OpenOrExecuteCommand { get; }

        public ExtendDevicePopupMenuViewModel(MainViewModel main)
        {
            Main = main;

            ExtendDeviceFromFileCommand = new RelayCommand(ExtendDeviceFromFile, Main.ExtendDeviceFromFileCommand.CanExecute);
            ExtendDeviceFromSpectrometerCommand = new RelayCommand(ExtendDeviceFromSpectrometer, Main.ExtendDeviceFromSpectrometerCommand.CanExecute);
            OpenOrExecuteCommand = new RelayCommand(OpenOrExecute, () => OpenCommand.CanExecute(null));

            // Only the file command's CanExecuteChanged is watched. Each time it fires, the
            // popup's commands are re-evaluated through UpdateCommands.
            CanExecuteChangedEventManager.AddHandler(Main.ExtendDeviceFromFileCommand, (s, e) => ReceiveWeakEvent(typeof(CanExecuteChangedEventManager), s, e));
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            UpdateCommands();
            return true;
        }

        protected override bool OpenCanExecute(object parameter)
        {
            // The popup can open only while Main's file command can run and the popup itself is
            // enabled.
            return Main.ExtendDeviceFromFileCommand.CanExecute(parameter) && IsEnabled;
        }

        private void OpenOrExecute()
        {
            // With no spectrometer route, a single choice is left, so the file import runs without
            // showing the menu.
            if (ExtendDeviceFromSpectrometerCommand.CanExecute(null))
            {
                OpenCommand.Execute(null);
            }
            else
            {
                ExtendDeviceFromFileCommand.Execute(null);
            }
        }

        private void ExtendDeviceFromFile(object obj)
        {
            Close();
            Main.ExtendDeviceFromFileCommand.Execute(obj);
        }

        private void ExtendDeviceFromSpectrometer(object obj)
        {
            Close();
            Main.ExtendDeviceFromSpectrometerCommand.Execute(obj);
        }
    }
}
