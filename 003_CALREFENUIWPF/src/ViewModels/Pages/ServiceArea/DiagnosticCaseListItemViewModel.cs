/*
 * Wraps one diagnostic case as a list row. Update copies the model's header, state, local
 * timestamp and error message into change-notifying properties, and derived row types override it
 * to add their own fields. Run, Stop and Save reach the case through the page's information
 * provider by the model's Id, and Run can also chain through a list of rows. Each command's
 * availability depends on State alone, so every State change re-evaluates all four.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Input;

using CALREFEN.Babel;
using CALREFEN.Interface;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea
{
    public class DiagnosticCaseListItemViewModel : ListItemViewModelBase<DiagnosticCaseListViewModel, DiagnosticCaseListItemViewModel>
    {
        #region Properties

        public DiagnosticCase Model { get; private set; }

        private LazyLocalizationString _errorMessage;
        public LazyLocalizationString ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (_errorMessage == value) return;
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        private LazyLocalizationString _header;
        public LazyLocalizationString Header
        {
            get => _header;
            set
            {
                if (value == _header) return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        private DiagnosticCaseState _state;
        public DiagnosticCaseState State
        {
            get => _state;
            set
            {
                if (value == _state) return;
                _state = value;
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(ShowTimeStamp));

                // Update runs in the constructor before the commands are assigned, so the first
                // State change here passes null commands.
                UpdateCommands(RunCommand, RefreshCommand, StopCommand, SaveCommand);
            }
        }
        
        private DateTime _timeStamp;
        public DateTime TimeStamp
        {
            get => _timeStamp;
            set
            {
                if (value == _timeStamp) return;
                _timeStamp = value;
                OnPropertyChanged(nameof(TimeStamp));
                OnPropertyChanged(nameof(ShowTimeStamp));
            }
        }

        private bool _isTest;
        public bool IsTest
        {
            get => _isTest;
            set
            {
                if (value == _isTest) return;
                _isTest = value;
                OnPropertyChanged(nameof(IsTest));
            }
        }

        /// <summary>
        /// Tests always show their buttons; other cases show them only when
        /// UserInterface.IsGarmerio is false.
        /// </summary>
        public bool ShowActionButtons => IsTest is true || UserInterface.IsGarmerio is false;
        /// <summary>
        /// The comparison uses DateTime.MinValue in local time because Update stores
        /// Model.TimeStamp.ToLocalTime(), so an unset timestamp arrives here already converted.
        /// </summary>
        public bool ShowTimeStamp => State != DiagnosticCaseState.Pending && TimeStamp != DateTime.MinValue.ToLocalTime() && ShowActionButtons;

        #endregion

        #region Commands

        #region RunCommand

        public RelayCommand RunCommand { get; private set; }

        /// <summary>
        /// With all = [A, B, C], A.Run starts A, removes A and calls B.Run([B, C]), which starts B
        /// and calls C.Run([C]); the chain ends when the list is empty. The caller's list is
        /// consumed, and each step is a nested call, so call depth grows with the list's length.
        /// </summary>
        internal virtual void Run(List<DiagnosticCaseListItemViewModel> all = null)
        {
            List.Page.InformationProvider.RunDiagnosticCase(Model.Id);
            RunNext(all);
        }

        internal void RunNext(List<DiagnosticCaseListItemViewModel> all = null)
        {
            if (all != null)
            {
                all.Remove(this);
                if (all.Any())
                    all.First().Run(all);
            }
        }

        private bool CanRun() => State == DiagnosticCaseState.Pending;

        #endregion

        #region RefreshCommand

        public RelayCommand RefreshCommand { get; private set; }

        private void Refresh() => Run();

        /// <summary>
        /// Refresh and Save share this rule: they are allowed only once the case has left Pending
        /// and is not Running.
        /// </summary>
        private bool CanRefresh() => State is not DiagnosticCaseState.Running and not DiagnosticCaseState.Pending;

        #endregion

        #region StopCommand

        public RelayCommand StopCommand { get; private set; }

        private void Stop() => List.Page.InformationProvider.StopDiagnosticCase(Model.Id);

        private bool CanStop() => State == DiagnosticCaseState.Running;

        #endregion

        #region SaveCommand

        public ICommand SaveCommand { get; private set; }

        private void Save()
        {
            NamedByteDataCollection data = List.Page.InformationProvider.GetDiagnosticCasePersistentData(Model.Id);
            if (data == null) return;

            // The name uses Model.TimeStamp as stored, not the local-time TimeStamp property.
            // Dashes replace the colons a time would need, since colons are not allowed in Windows
            // file names.
            string fileName = $"{Model.Header.Localize()} {Model.TimeStamp:yyyy-MM-dd HH-mm-ss}.zip";

            List.Page.DialogHost.ShowSaveFileDialog(
                "ServiceAreaSaveSingleDiagnosticCaseDialogCaption".Localize(),
                                                    "ServiceAreaSaveSummaryAndSelfTestsDialogFilter".Localize(),
                                                    fileName,
                                                    (fn) => SaveZip(fn, data));
        }

        private void SaveZip(string filename, NamedByteDataCollection data)
        {
            string tempFolder = FileSystemUtility.CreateTempDirectory();
            try
            {
                // Create the requested files
                foreach (var fileData in data)
                {
                    try
                    {
                        // A file that fails to save is logged and left out, so one bad entry does
                        // not stop the archive.
                        fileData.Save(Path.Combine(tempFolder, fileData.Name));
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(CalrefenDateTime.UtcNow, "ServiceArea", $"Skipped saving of service information file {fileData.Name} for diagnostic case {Model.Header}");
                        Logger.Warning(ex);
                    }
                }

                // Zip the directory
                ZipUtility.CreateZipFileFromDirectory(filename, tempFolder, false, CompressionLevel.Optimal);
            }
            finally
            {
                // This runs whether zipping succeeded or threw, so the staging folder is removed
                // either way; an exception from the zip step still propagates.
                if (Directory.Exists(tempFolder))
                    Directory.Delete(tempFolder, true);
            }
        }

        private bool CanSave() => State is not DiagnosticCaseState.Pending and not DiagnosticCaseState.Running;

        #endregion
        
        #endregion

        #region constructor(s), Update()

        public DiagnosticCaseListItemViewModel(DiagnosticCase model)
        {
            // Update is virtual, so a derived override already runs here, during base construction
            // and before the derived constructor body.
            Update(model);

            RefreshCommand = new RelayCommand(Refresh, CanRefresh);
            // A lambda is needed because Run's optional parameter keeps the method group from
            // fitting a parameterless delegate. It passes no list, so a command run never chains,
            // and Refresh likewise runs only its own case.
            RunCommand = new RelayCommand(() => Run(), CanRun);
            StopCommand = new RelayCommand(Stop, CanStop);
            SaveCommand = new RelayCommand(Save, CanSave);
        }

        public virtual void Update(DiagnosticCase model)
        {
            Model = model;

            Header = new LazyLocalizationString(Model.Header);
            State = Model.State;
            TimeStamp = Model.TimeStamp.ToLocalTime();
            // A null message leaves any earlier ErrorMessage in place. Text that is already
            // encoded localizable text is kept as is; other text is wrapped with ToLocalizableText
            // first.
            if (Model.ErrorMessage is not null)
                ErrorMessage = new LazyLocalizationString(Model.ErrorMessage.IsEncodedLocalizableText() ? Model.ErrorMessage : Model.ErrorMessage.ToLocalizableText());
        }

        #endregion
    }
}
