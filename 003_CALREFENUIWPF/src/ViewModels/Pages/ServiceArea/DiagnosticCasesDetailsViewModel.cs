/*
 * Drives the diagnostic-cases section of the service area page. Each activation rebuilds the case
 * list from the function passed in and starts every pending case that is not a test. Each timer
 * tick replaces every row's model with the provider's current record for its Id. Refresh All runs
 * all rows one after another through the rows' Run chain. Save collects the system summary and
 * self-test cases, writes each case's persistent files into its own folder and zips them under a
 * busy dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

using CALREFEN.Interface;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.Toolkit;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea
{
    public class DiagnosticCasesDetailsViewModel : ServiceAreaPageSectionDetailsViewModelBase
    {
        #region Properties

        public ServiceAreaPageViewModel Parent { get; private set; }

        /// <summary>
        /// This chooses which cases the section shows; it is evaluated against the provider again
        /// on every activation.
        /// </summary>
        private readonly Func<IInformationProvider, DiagnosticCaseCollection> _getDiagnosticCasesFunc;

        private DiagnosticCaseListViewModel _diagnosticCases;
        public DiagnosticCaseListViewModel DiagnosticCases
        {
            get => _diagnosticCases;
            set
            {
                if (value == _diagnosticCases) return;
                _diagnosticCases = value;
                OnPropertyChanged(nameof(DiagnosticCases));
            }
        }

        #endregion

        #region Commands

        #region RefreshAllCommand

        public RelayCommand RefreshAllCommand { get; private set; }
        private void RefreshAll()
        {
            // Items is copied to a List because Run(all) removes each row from it as the chain
            // advances, which leaves Items untouched. An empty list runs nothing, and no state
            // check applies, so pending or running rows are run too.
            var all = DiagnosticCases.Items.ToList();
            var first = all.FirstOrDefault();
            if(first is not null)
                first.Run(all);
        }

        #endregion

        #region SaveCommand

        public RelayCommand SaveCommand { get; private set; }
        private void Save()
        {
            string fileName = $"Service Information {CalrefenDateTime.Now:yyyy-MM-dd HH-mm-ss}.zip";

            Parent.DialogHost.ShowSaveFileDialog("ServiceAreaSaveSummaryAndSelfTestsDialogCaption".Localize(), "ServiceAreaSaveSummaryAndSelfTestsDialogFilter".Localize(), fileName, SaveZip);
        }

        private void SaveZip(string fileName)
        {
            // Save and extract the diagnostic case files
            void saveZip()
            {
                // Combined list of system summary and self test entries
                var diagnosticCaseList = Parent.InformationProvider.GetSystemSummaryEntries().Concat(Parent.InformationProvider.GetSystemSelfTestEntries()).ToList();

                string tempFolder = FileSystemUtility.CreateTempDirectory();
                var directoryNameList = new List<string>();
                try
                {
                    // Create a folder for each diagnostic case containing the requested service information files
                    foreach (var diagnosticCase in diagnosticCaseList)
                    {
                        try
                        {
                            var files = Parent.InformationProvider.GetDiagnosticCasePersistentData(diagnosticCase.Id);
                            var diagnosticCaseRecord = Parent.InformationProvider.GetDiagnosticCase(diagnosticCase.Id);
                            // A case needs both its files and its current record; if either is
                            // missing, it gets no folder.
                            if (files == null || diagnosticCaseRecord == null) continue;

                            // Create a directory name for the diagnostic case results files
                            // Note: We can not use LocalizedText.Localize() because we want the same directory
                            // name for each language version.  We also need to ensure unique file names when
                            // there are multiple cases with the same name.
                            // For example 2 or more Communication tests have the same header.

                            string directoryName = $"{new LazyLocalizationString(diagnosticCaseRecord.Header).ToString().EncodeFilename()} {diagnosticCaseRecord.TimeStamp:yyyy-MM-dd HH-mm-ss}";
                            // The name is checked against names already used in this save, so
                            // cases with the same header and second still get separate folders. It
                            // is added to the list only after its folder is created.
                            directoryName = NamingUtility.EnsureUniqueName(directoryName, directoryNameList);
                            Directory.CreateDirectory(Path.Combine(tempFolder, directoryName));
                            directoryNameList.Add(directoryName);

                            // Null entries are skipped, and each file that throws is logged and
                            // left out, so the case keeps its other files.
                            foreach (var fileData in files.Where(d => d != null))
                            {
                                try
                                {
                                    fileData.Save(Path.Combine(tempFolder, directoryName, fileData.Name));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Warning(CalrefenDateTime.UtcNow, "ServiceArea", $"Skipped saving of service information file {fileData.Name} for diagnostic case {diagnosticCase.Header}");
                                    Logger.Warning(ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The outer catch covers fetching, naming and folder creation, so a
                            // failure there drops only this case. The log uses the listed entry's
                            // header because the record may not exist.
                            Logger.Warning(CalrefenDateTime.UtcNow, "ServiceArea", $"Skipped diagnostic case while saving service information for diagnostic case {diagnosticCase.Header}");
                            Logger.Warning(ex);
                        }
                    }

                    // Zip the directory
                    ZipUtility.CreateZipFileFromDirectory(fileName, tempFolder, false, CompressionLevel.Optimal);
                }
                finally
                {
                    if (Directory.Exists(tempFolder))
                        Directory.Delete(tempFolder, true);
                }
            }

            // saveZip is handed to the busy dialog rather than called here, so collecting and
            // zipping happen under that dialog.
            Parent.DialogHost.ShowBusyDialog("ServiceAreaSavingSummaryAndSelfTestsBusyDialogCaption".Localize(), "ServiceAreaSavingSummaryAndSelfTestsBusyDialogMessage".Localize(), saveZip, null, 500);
        }

        #endregion

        #endregion

        #region Constructor, Update

        public DiagnosticCasesDetailsViewModel(ServiceAreaPageViewModel parent, Func<IInformationProvider, DiagnosticCaseCollection> getDiagnosticCasesFunc)
        {
            Parent = parent;
            _getDiagnosticCasesFunc = getDiagnosticCasesFunc;

            // Neither command is given a can-execute check.
            RefreshAllCommand = new RelayCommand(RefreshAll);
            SaveCommand = new RelayCommand(Save);

            GlobalCommands = new UIObservableCollection<PageHeaderCommandBarItemViewModel>
            {
                new PageHeaderCommandBarItemViewModel
                {
                    LabelKey = "Refresh All",
                    IconKey = "RefreshAllIcon",
                    Command = RefreshAllCommand
                },
                new PageHeaderCommandBarItemViewModel
                {
                    LabelKey = "Save",
                    IconKey = "SaveIcon",
                    Command = SaveCommand
                },
            };
        }

        public override void UpdateOnActivate()
        {
            // A new list replaces the old one on each activation, so rows and their values are
            // rebuilt from the provider each time.
            DiagnosticCases = new DiagnosticCaseListViewModel(Parent, _getDiagnosticCasesFunc(Parent.InformationProvider));

            // Start each pending Diagnostic Case that is not a test
            foreach (var diagnosticCase in DiagnosticCases.Items)
            {
                // Each case is started with Run() and no list, so these runs are issued one by one
                // from this loop rather than chained; tests stay pending.
                if (diagnosticCase.State == DiagnosticCaseState.Pending && diagnosticCase.IsTest is false)
                    diagnosticCase.Run();
            }
        }

        public override void UpdateOnTimerElapsed()
        {
            // Update the data on each diagnostic case
            if (DiagnosticCases?.Items is UIObservableCollection<DiagnosticCaseListItemViewModel> items)
                foreach (var diagnosticCase in items)
                {
                    // Derived rows cast the new model to their own case type in Update, so the
                    // provider must return the same concrete type for an Id as when the row was
                    // created, or the cast throws.
                    diagnosticCase.Update(Parent.InformationProvider.GetDiagnosticCase(diagnosticCase.Model.Id));
                }
        }

        #endregion
    }
}
