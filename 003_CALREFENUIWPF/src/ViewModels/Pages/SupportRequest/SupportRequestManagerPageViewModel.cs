/*
 * A page that hosts the support request list and puts Import and Run in its header command bar.
 * Import opens a file dialog starting at the stored import path or the desktop, then imports the
 * chosen file inside a busy dialog and rereads the list, sending any failure to the error log. Run
 * hands off to the selected item's own run command, and whether Run is enabled is re-checked each
 * time the list selection changes.
 */
using System;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.IO;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.ViewModels.Pages.SupportRequest
{
    public class SupportRequestManagerPageViewModel : HeaderedPageViewModelBase
    {
        private readonly SupportRequestManagerBase _manager;
        private readonly MessageDialogHostViewModel _dialogHost;

        public SupportRequestListViewModel Requests { get; }
        public override string NavigateToNameKey => "SupportRequestManager";

        public SupportRequestManagerPageViewModel(SupportRequestManagerBase manager, MessageDialogHostViewModel dialogHost)
        {
            _manager = manager;
            _dialogHost = dialogHost;

            // Commands
            ImportCommand = new RelayCommand(Import);
            // CanRun ties the command's enabled state to having a selected request.
            RunCommand = new RelayCommand(Run, CanRun);

            // Init header
            Header.NavigationBar.Items = new UIObservableCollection<PageHeaderNavigationBarItemViewModel>
            {
                new PageHeaderNavigationBarItemViewModel
                {
                    Label = "SupportRequestManager_Header".ToLocalizableText(),
                    IsEnabled = false,
                    IsSeparatorVisible = false
                },
            };
            Header.CommandBar.Items = new UIObservableCollection<PageHeaderCommandBarItemViewModel>
            {
                new PageHeaderCommandBarItemViewModel
                {
                    IconKey = "ImportIcon",
                    LabelKey = "SupportRequestManager_Import",
                    Command = ImportCommand
                },
                new PageHeaderCommandBarItemViewModel
                {
                    IconKey = "MeasurementStartIcon",
                    LabelKey = "SupportRequestManager_Run",
                    Command = RunCommand
                }
            };

            // Add components
            Requests = new SupportRequestListViewModel(_manager, _dialogHost);
            // Without this handler the Run button would not re-check CanRun when the selection
            // moves.
            Requests.SelectedItemChanged += Requests_SelectedItemChanged;
        }

        public ICommand ImportCommand { get; }

        /// <summary>
        /// Path.GetExtension includes the leading dot, and the comparison with the manager's
        /// extension is an exact, case-sensitive string match.
        /// </summary>
        public bool CanImport(string path) => CalrefenFile.Exists(path) && System.IO.Path.GetExtension(path) == _manager.FileExtension;

        /// <summary>
        /// Also used as the file dialog's callback; errors from the import or the list refresh are
        /// logged, not rethrown.
        /// </summary>
        public void Import(string path)
        {
            _dialogHost.ShowBusyDialog("SupportRequestManager_ImportingDialogCaption".ToLocalizableText(),
                "SupportRequestManager_ImportingDialogMessage".ToLocalizableText(),
                () =>
                {
                    try
                    {
                        _manager.Import(path);
                        Requests.Update();
                    }
                    catch (Exception ex)
                    {
                        ErrorLogViewModel.Instance.AddError("Import failed", ex);
                    }
                });
        }

        private void Import()
        {
            _dialogHost.ShowOpenFileDialog(
                "SupportRequestManager_Import".Localize(),
                _manager.ImportFileFilter,
                Import,
                initialDirectory: _manager.State.ImportPath ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }

        public ICommand RunCommand { get; }

        private void Run()
        {
            // Does nothing when no request is selected.
            Requests.SelectedItem?.RunCommand.Execute(null);
        }

        private bool CanRun()
        {
            return Requests.SelectedItem != null;
        }

        private void Requests_SelectedItemChanged(object sender, EventArgs e)
        {
            UpdateCommands(RunCommand);
        }
    }
}
