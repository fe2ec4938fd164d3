/*
 * Builds a support-request archive from a fresh temp folder. It first saves snapshots of every
 * open window, then runs a busy dialog that collects recent events, the app configuration, login
 * XML files, external tool files, products, the reference history, settings and subclass data.
 * Each collection step catches its own failure and writes it to a "...Failed.txt" file in the
 * folder, so later steps still run. A text-input dialog then offers save buttons. Each one calls
 * CollectAppInfo and then SaveAndSend, which packs the folder into a zip and LZMA-compresses it to
 * the target. Closing the dialog stops the USB polling thread and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Interface;
using CALREFEN.Platform.Windows.Io.Mail;
using CALREFEN.Platform.Windows.Licensing;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.Views;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.Base
{
    /// <summary>
    /// Subclasses supply the file extension, the products to save, the app info record and any
    /// extra app data. This base runs the shared collection and the save dialog.
    /// </summary>
    public abstract class CreateSupportRequestCommandFactoryBase
    {
        /// <summary>
        /// Shows the busy, text-input, save-file and error dialogs used throughout the flow.
        /// </summary>
        private readonly MessageDialogHostViewModel _dialogHost;
        /// <summary>
        /// Embedded in every output file name, between "SupportRequest_" and the timestamp.
        /// </summary>
        private readonly string _appName;
        /// <summary>
        /// Supplies the recent events and the diagnostic entries searched for the application
        /// configuration.
        /// </summary>
        private readonly IInformationProvider _informationProvider;
        /// <summary>
        /// Provides the reference history snapshot saved under AppData\References.
        /// </summary>
        private readonly IReferencingControl _referencingControl;

        /// <summary>
        /// Appended directly after the timestamp in every output file name, with nothing in
        /// between. It must therefore include its own leading dot if one is wanted.
        /// </summary>
        protected abstract string FileExtension { get; }
        /// <summary>
        /// Resolves app-data file and folder names to paths. It is used for the login XML files,
        /// InternalProducts, User Settings and ViewTemplates.
        /// </summary>
        protected IDirectoryRepository AppDataRepository { get; }

        protected CreateSupportRequestCommandFactoryBase(MessageDialogHostViewModel dialogHost, string appName,
            IDirectoryRepository appDataRepository, IInformationProvider informationProvider,
            IReferencingControl referencingControl)
        {
            _dialogHost = dialogHost;
            _appName = appName;
            AppDataRepository = appDataRepository;
            _informationProvider = informationProvider;
            _referencingControl = referencingControl;
        }

        /// <summary>
        /// The command offers "Save as..." and mail buttons in the result dialog.
        /// </summary>
        public RelayCommand CreateFileSelectCommand()
        {
            return new RelayCommand(() => CreateSupportRequest(false));
        }

        /// <summary>
        /// The command offers a USB save button, which appears only while a removable drive is
        /// ready.
        /// </summary>
        public RelayCommand CreateUsbDeviceCommand()
        {
            return new RelayCommand(() => CreateSupportRequest(true));
        }

        /// <summary>
        /// Receives the AppData folder inside the temp folder. Any exception is caught and recorded
        /// in GetAdditionalAppDataFailed.txt.
        /// </summary>
        protected abstract void GetAdditionalAppData(string appDataFolder);
        /// <summary>
        /// Null entries and entries without a Description are dropped. Entries sharing a ProductID
        /// are reduced to the first one before saving.
        /// </summary>
        protected abstract IEnumerable<IProductDefinition> GetProductsToSave();
        /// <summary>
        /// Called when a save button is clicked, not during collection. Id, Timestamp, UserComment,
        /// ProcessLinkerVersion and SystemVolumeId on the returned object are then overwritten.
        /// </summary>
        protected abstract SupportRequestInfoData GetAppInfo();

        /// <summary>
        /// Overridable step that writes the provider's events as lines of RecentEvents.txt. The
        /// caller records any exception in GetRecentEventsFailed.txt.
        /// </summary>
        protected virtual void GetRecentEvents(string tempFolder)
        {
            CalrefenFile.WriteAllLines(
                Path.Combine(tempFolder, "RecentEvents.txt"),
                _informationProvider.GetRecentEvents());
        }

        /// <summary>
        /// Collects diagnostics into a temp folder and shows the save dialog. The useUsbDevice flag
        /// only changes which save buttons the dialog gets.
        /// </summary>
        private void CreateSupportRequest(bool useUsbDevice)
        {
            // A single variable captured by the polling thread's owner, SaveAndSend and the close
            // command. Each of them interrupts, joins and nulls it, so the thread is stopped at
            // most once per path.
            Thread? waitForUsbDeviceThread = null;
            try
            {
                // Every collected file goes under this folder. SaveAndSend deletes it after
                // archiving, and so does the close command.
                var tempFolder = FileSystemUtility.CreateTempDirectory();

                try
                {
                    // File index i follows the order of Application.Current.Windows. An exception
                    // on any window stops the remaining snapshots, and the error tree is written
                    // instead.
                    var windows = Application.Current.Windows;
                    for (var i = 0; i < windows.Count; i++)
                        windows[i].SaveSnapshotPng(Path.Combine(tempFolder, $"Snapshot_Window_{i}.png"));
                }
                catch (Exception ex)
                {
                    CalrefenFile.WriteAllText(Path.Combine(tempFolder, "GetSnapshotsFailed.txt"), ex.GetWellFormatedExceptionTree());
                }

                _dialogHost.ShowBusyDialog(
                    "CreateSupportRequestCollectBusyDialogCaption".ToLocalizableText(),
                    "CreateSupportRequestCollectBusyDialogMessage".ToLocalizableText(),
                    () =>
                    {
                        // Catches failures outside the per-step handlers, such as dialog
                        // construction, and reports them in an error dialog.
                        try
                        {
                            try
                            {
                                GetRecentEvents(tempFolder);
                            }
                            catch (Exception ex)
                            {
                                CalrefenFile.WriteAllText(Path.Combine(tempFolder, "GetRecentEventsFailed.txt"), ex.ToString());
                            }

                            try
                            {
                                // Only the first UsedConfigurationInfoDiagnosticCase is used. If
                                // there is none, or its persistent data is null or has no matching
                                // name, nothing is saved.
                                var usedConfigurationInfo = _informationProvider.GetSystemSummaryEntries()
                                    .OfType<UsedConfigurationInfoDiagnosticCase>()
                                    .FirstOrDefault();

                                var appConfiguration = usedConfigurationInfo != null
                                    ? _informationProvider.GetDiagnosticCasePersistentData(usedConfigurationInfo.Id)?
                                          .FirstOrDefault(x => x.Name.EndsWith(".oscx"))
                                    : null;

                                // The AppConfig folder is created even when no configuration was
                                // found, so it may stay empty in the archive.
                                var destFolder = Path.Combine(tempFolder, "AppConfig");
                                if (!Directory.Exists(destFolder))
                                    Directory.CreateDirectory(destFolder);

                                appConfiguration?.Save(Path.Combine(destFolder, "ApplicationConfiguration.oscx"));
                            }
                            catch (Exception ex)
                            {
                                CalrefenFile.WriteAllText(Path.Combine(tempFolder, "GetApplicationConfigurationFailed.txt"), ex.ToString());
                            }

                            // Shared destination for the login files, products, internal products,
                            // references, settings and subclass data.
                            var appDataFolder = Path.Combine(tempFolder, "AppData");
                            if (!Directory.Exists(appDataFolder))
                                Directory.CreateDirectory(appDataFolder);

                            try
                            {
                                // Each of the three files is copied only if the repository has it.
                                // They share one try block, so an exception on one skips those
                                // after it.
                                if (AppDataRepository.ExistsFile("Authentication.xml"))
                                {
                                    CalrefenFile.Copy(
                                        AppDataRepository.GetPath("Authentication.xml"),
                                        Path.Combine(appDataFolder, "Authentication.xml"));
                                }
                                if (AppDataRepository.ExistsFile("Authentication_v2.xml"))
                                {
                                    CalrefenFile.Copy(
                                        AppDataRepository.GetPath("Authentication_v2.xml"),
                                        Path.Combine(appDataFolder, "Authentication_v2.xml"));
                                }
                                if (AppDataRepository.ExistsFile("LoginSettings.xml"))
                                {
                                    CalrefenFile.Copy(
                                        AppDataRepository.GetPath("LoginSettings.xml"),
                                        Path.Combine(appDataFolder, "LoginSettings.xml"));
                                }

                            }
                            catch (Exception ex)
                            {
                                CalrefenFile.WriteAllText(Path.Combine(tempFolder, "GetAuthenticationXmlFailed.txt"), ex.ToString());
                            }

                            // Set during collection and read later by CollectAppInfo when a save
                            // button is clicked. It stays null if the executable is absent or
                            // reading fails.
                            string? processLinkerVersion = null;

                            // Copies one file from a fixed ProgramData folder. The file is skipped
                            // if it is missing or larger than sizeLimit bytes. The destination
                            // folder is created only when a file is actually copied.
                            void CollectFileFromProcessLinker(string filename, int sizeLimit = int.MaxValue)
                            {
                                var path = Path.Combine(@"C:\", "ProgramData", "ZENLELIO", "ProcessLinker", filename);
                                if (!CalrefenFile.Exists(path) || new FileInfo(path).Length > sizeLimit)
                                    return;

                                var destFolder = Path.Combine(tempFolder, "ProcessLinker");
                                if (!Directory.Exists(destFolder))
                                    Directory.CreateDirectory(destFolder);

                                CalrefenFile.Copy(
                                    path,
                                    Path.Combine(destFolder, filename));
                            }

                            try
                            {
                                CollectFileFromProcessLinker("Settings.xml");
                                CollectFileFromProcessLinker("Settings.plcx");
                                // The log limit is 50 * 1024 * 1024 = 52,428,800 bytes. A larger
                                // log is skipped entirely, not truncated.
                                CollectFileFromProcessLinker("ProcessLinker.log", 50 * 1024 * 1024);

                                // The version comes from the executable's file version resource
                                // under the 32-bit Program Files folder.
                                var path = Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                                    "ZENLELIO",
                                    "ProcessLinker",
                                    "ProcessLinker.exe");
                                if (CalrefenFile.Exists(path))
                                {
                                    processLinkerVersion = FileVersionInfo.GetVersionInfo(path).FileVersion;
                                }
                            }
                            catch (Exception ex)
                            {
                                CalrefenFile.WriteAllText(Path.Combine(tempFolder, "GetProcessLinkerFilesFailed.txt"), ex.ToString());
                            }

                            try
                            {
                                var productsFolder = Path.Combine(appDataFolder, "Products");
                                if (!Directory.Exists(productsFolder))
                                    Directory.CreateDirectory(productsFolder);

                                // For example, inputs with IDs A, A, B and one null entry give two
                                // saved files: the first A and B. SaveProductForSupportRequest
                                // names files by ProductID, so this grouping avoids overwriting.
                                foreach (var product in GetProductsToSave().Where(x => x?.Description != null).GroupBy(x => x!.Description.ProductID))
                                    SaveProductForSupportRequest(product.First(), productsFolder);
                            }
                            catch (Exception ex)
                            {
                                CalrefenFile.WriteAllText(Path.Combine(tempFolder, "GetProductToSaveFailed.txt"), ex.ToString());
                            }
                            try
                            {
                                // All four copies below share one try block. A failure copying
                                // InternalProducts skips the reference, User Settings and
                                // ViewTemplates.
                                FileSystemUtility.CopyDirectory(
                                    AppDataRepository.GetPath("InternalProducts"),
                                    Path.Combine(appDataFolder, "InternalProducts"));

                                var reference = _referencingControl.GetHistorySnapshot();

                                var fileName = Path.GetFileName(reference.Name);
                                // Reproduces the directory part of reference.Name under
                                // References. A name with no directory part yields an empty
                                // string, which Path.Combine ignores, so the file lands directly
                                // in References.
                                var folderPath = Path.Combine(
                                    appDataFolder,
                                    "References",
                                    Path.GetDirectoryName(reference.Name)!);

                                if (!Directory.Exists(folderPath))
                                    Directory.CreateDirectory(folderPath);

                                reference.Save(Path.Combine(folderPath, fileName));

                                FileSystemUtility.CopyDirectory(
                                    AppDataRepository.GetPath("User Settings"),
                                    Path.Combine(appDataFolder, "User Settings"));

                                FileSystemUtility.CopyDirectory(
                                    AppDataRepository.GetPath("ViewTemplates"),
                                    Path.Combine(appDataFolder, "ViewTemplates"));
                            }
                            catch (Exception ex)
                            {
                                CalrefenFile.WriteAllText(Path.Combine(tempFolder, "GetCommonAppDataFailed.txt"), ex.ToString());
                            }

                            try
                            {
                                GetAdditionalAppData(appDataFolder);
                            }
                            catch (Exception ex)
                            {
                                CalrefenFile.WriteAllText(Path.Combine(tempFolder, "GetAdditionalAppDataFailed.txt"), ex.ToString());
                            }

                            // The dialog's content is read back in CollectAppInfo as the user's
                            // comment. The message text differs between USB and file modes.
                            var dialog = _dialogHost.CreateTextInputDialog(
                                null,
                                "CreateSupportRequestSuccessDialogCaption".ToLocalizableText(),
                                (useUsbDevice
                                     ? "CreateSupportRequestSuccessDialogUsbDeviceMessage"
                                     : "CreateSupportRequestSuccessDialogMessage").ToLocalizableText(),
                                null, null, 5, true, null, null, null
                            );

                            // In USB mode, a background thread polls the drives once per second
                            // and adds or removes the USB save button as drives appear.
                            if (useUsbDevice)
                            {
                                waitForUsbDeviceThread = new Thread(() =>
                                {
                                    try
                                    {
                                        MessageDialogButtonViewModel? button = null;
                                        while (true)
                                        {
                                            // Takes the root of the first ready removable drive.
                                            // With several drives present, only the first listed
                                            // is used.
                                            var path = DriveInfo.GetDrives().FirstOrDefault(x => x is { IsReady: true, DriveType: DriveType.Removable })?.RootDirectory.FullName;
                                            // The button variable records whether the USB button
                                            // is currently shown. It is added once when a drive
                                            // appears and removed when none is ready.
                                            if (path == null && button != null)
                                            {
                                                dialog.Buttons.Remove(button);
                                                button = null;
                                            }
                                            else if (path != null && button == null)
                                            {
                                                // The click handler keeps the drive root found when
                                                // the button was created, even if the drive list
                                                // changes later.
                                                button = new MessageDialogButtonViewModel("Save to USB drive".Localize(), () =>
                                                {
                                                    CollectAppInfo();
                                                    SaveAndSend(Path.Combine(
                                                        path,
                                                        $"SupportRequest_{_appName}_{CalrefenDateTime.Now:s}{FileExtension}".RemoveInvalidFilePathCharacters("_")));
                                                }, false, false, true);

                                                // Index 1 places it after the first button, which is
                                                // hidden below.
                                                dialog.Buttons.Insert(1, button);
                                            }
                                            // Interrupt during this sleep throws
                                            // ThreadInterruptedException. That is the normal way
                                            // the loop ends.
                                            Thread.Sleep(1000);
                                        }
                                    }
                                    catch (ThreadInterruptedException)
                                    {
                                        // ignore
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex);
                                    }
                                });

                                waitForUsbDeviceThread.Start();
                            }
                            else
                            {
                                // File mode: "Save as..." goes at index 1 and the mail button at
                                // index 2, both after the hidden first button.
                                dialog.Buttons.Insert(
                                    1,
                                    new MessageDialogButtonViewModel("Save as...".Localize(), () =>
                                    {
                                        CollectAppInfo();
                                        var fileName = Path.Combine(
                                            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                                            $"SupportRequest_{_appName}_{CalrefenDateTime.Now:s}{FileExtension}".RemoveInvalidFilePathCharacters("_"));

                                        // The save dialog starts at a desktop path built from the
                                        // app name, timestamp and extension. SaveAndSend receives
                                        // whatever path the user confirms.
                                        _dialogHost.ShowSaveFileDialog(
                                            "Save as...".Localize(),
                                            string.Format("SaveSupportRequestFileFilter {0}".Localize(), FileExtension),
                                            fileName,
                                            SaveAndSend);
                                    }, false, false, true));

                                dialog.Buttons.Insert(
                                    2,
                                    new MessageDialogButtonViewModel("MailToZENLELIO...".Localize(), () =>
                                    {
                                        // Null when gathering app info failed. The mail body then
                                        // becomes an empty string.
                                        string? comment = CollectAppInfo();
                                        // The archive goes in its own temp directory, separate
                                        // from tempFolder, which SaveAndSend deletes.
                                        var tempDir = FileSystemUtility.CreateTempDirectory();
                                        var filename = Path.Combine(
                                            tempDir,
                                            $"SupportRequest_{_appName}_{CalrefenDateTime.Now:s}{FileExtension}".RemoveInvalidFilePathCharacters("_"));

                                        SaveAndSend(filename);

                                        // Mailing runs on a separate thread set to STA before
                                        // Start. After SendInteractive returns, it waits 10
                                        // seconds and then deletes the directory holding the
                                        // archive.
                                        var thread = new Thread(() =>
                                        {
                                            try
                                            {
                                                SendMail.SendInteractive(
                                                    "ServiceMailName".Localize(),
                                                    "ServiceMailAddress".Localize(),
                                                    "ServiceMailGeneralSubject".Localize(),
                                                    comment ?? "",
                                                    filename);
                                                Thread.Sleep(10000);
                                                Directory.Delete(tempDir, true);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Error(ex);
                                            }
                                        });
                                        thread.SetApartmentState(ApartmentState.STA);
                                        thread.Start();
                                    }, false, false, true));
                            }

                            // The last button becomes the close action. It stops the polling
                            // thread, closes the dialog and removes the collected files.
                            dialog.Buttons.Last().Command = new RelayCommand(
                                () =>
                                {
                                    try
                                    {
                                        // Join blocks until the polling thread leaves its loop, so
                                        // it cannot touch dialog.Buttons after the dialog closes.
                                        waitForUsbDeviceThread?.Interrupt();
                                        waitForUsbDeviceThread?.Join();
                                        waitForUsbDeviceThread = null;
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex);
                                    }

                                    _dialogHost.CloseDialog(dialog);

                                    try
                                    {
                                        // If a save already ran, SaveAndSend has deleted the
                                        // folder, and this throws. The exception is only logged.
                                        Directory.Delete(tempFolder, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex);
                                    }
                                }
                            );

                            // The first button is hidden. This is also why the save buttons are
                            // inserted from index 1.
                            dialog.Buttons.First().IsVisible = false;

                            _dialogHost.ShowDialog(dialog, DialogPriority.Highest, DialogBehavior.DoNotCloseOtherDialogs);

                            // Runs at the start of every save button. It closes the input dialog,
                            // writes the app info into tempFolder so it enters the archive, and
                            // returns the trimmed comment.
                            string? CollectAppInfo()
                            {
                                _dialogHost.CloseDialog(dialog);

                                try
                                {
                                    var appInfo = GetAppInfo();
                                    // Each click gets a new Id and a UTC timestamp, so two saves
                                    // from one dialog produce different records.
                                    appInfo.Id = Guid.NewGuid();
                                    appInfo.Timestamp = CalrefenDateTime.UtcNow;

                                    // The comment is taken only when the content is a text box.
                                    // Otherwise UserComment is null.
                                    var text = dialog.Content is MessageDialogTextBoxViewModel tb ? tb.Text : null;
                                    appInfo.UserComment = text?.Trim();
                                    appInfo.ProcessLinkerVersion = processLinkerVersion;
                                    appInfo.SystemVolumeId = CryptFile.LicenseInformation.GetSystemVolumeId();
                                    // The history line records the id, SAP number, comma-joined
                                    // tags (empty when Tags is null) and run config.
                                    SupportRequestManagerBase.AddInfoHistoryEntry(
                                        appInfo,
                                        $"Created with id '{appInfo.Id}' with SAP# '{appInfo.SapNumber}' with tags '{string.Join(",", appInfo.Tags ?? Enumerable.Empty<string>())}' with run config '{appInfo.RunConfig}'");

                                    SupportRequestManagerBase.WriteInfo(appInfo, tempFolder);
                                    return appInfo.UserComment;
                                }
                                catch (Exception ex)
                                {
                                    // The failure is written into tempFolder and null is returned,
                                    // so the archive is still produced and contains the error
                                    // file.
                                    CalrefenFile.WriteAllText(Path.Combine(tempFolder, "GetAppInfoFailed.txt"),
                                        ex.GetWellFormatedExceptionTree());
                                }

                                return null;
                            }

                            // Stops any polling thread, then archives tempFolder to the given path
                            // in a busy dialog.
                            void SaveAndSend(string filename)
                            {
                                try
                                {
                                    waitForUsbDeviceThread?.Interrupt();
                                    waitForUsbDeviceThread?.Join();
                                    waitForUsbDeviceThread = null;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex);
                                }

                                _dialogHost.ShowBusyDialog(
                                    "CreateSupportRequestSaveBusyDialogCaption".ToLocalizableText(),
                                    "CreateSupportRequestSaveBusyDialogMessage".ToLocalizableText(),
                                    () =>
                                    {
                                        // The intermediate zip is written to a separate temp file,
                                        // which the finally block removes.
                                        var tempFileName = FileSystemUtility.GetTempFileName();
                                        try
                                        {
                                            var filePath = Path.GetDirectoryName(filename);
                                            // The target's parent folder is created if missing. It
                                            // is skipped when the path has no directory part.
                                            if (!string.IsNullOrEmpty(filePath) && !Directory.Exists(filePath))
                                                Directory.CreateDirectory(filePath);

                                            // The zip is stored without compression, and LZMA then
                                            // compresses the whole zip into the final file.
                                            ZipUtility.CreateZipFileFromDirectory(tempFileName, tempFolder, false, CompressionLevel.NoCompression);
                                            LzmaUtility.CompressFile(tempFileName, filename);
                                        }
                                        finally
                                        {
                                            // Runs whether archiving succeeded or not. The
                                            // collected folder and the intermediate zip are both
                                            // removed.
                                            Directory.Delete(tempFolder, true);

                                            if (CalrefenFile.Exists(tempFileName))
                                                CalrefenFile.Delete(tempFileName);
                                        }
                                    },
                                    null, 500);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reached when anything outside the per-step handlers fails during
                            // collection or dialog setup.
                            Logger.Error(CalrefenDateTime.Now, "Creating support request failed.", ex.ToString());
                            _dialogHost.ShowDialog(
                                MessageDialogStyle.Error,
                                "CreateSupportRequestErrorDialogCaption".ToLocalizableText(),
                                new LocalizableText("CreateSupportRequestErrorDialogMessage {0}", ex.ToString()),
                                new MessageDialogButtonViewModel("OK".Localize(), true, true));
                        }
                    },
                    null, 500);
            }
            catch (Exception ex)
            {
                // Reached for failures before the busy dialog runs, such as creating the temp
                // folder.
                Logger.Error(CalrefenDateTime.Now, "Creating support request failed.", ex.ToString());
                _dialogHost.ShowDialog(
                    MessageDialogStyle.Error,
                    "CreateSupportRequestErrorDialogCaption".ToLocalizableText(),
                    new LocalizableText("CreateSupportRequestErrorDialogMessage {0}", ex.ToString()),
                    new MessageDialogButtonViewModel("OK".Localize(), true, true));
            }
        }

        /// <summary>
        /// Writes one product as ProductID plus extension. A second product with the same ID would
        /// overwrite the first.
        /// </summary>
        private static void SaveProductForSupportRequest(IProductDefinition product, string folder)
        {
            // Encrypted products are saved as ".opdc" and all others as ".opdx".
            var extension = product.Description.IsEncrypted ? ".opdc" : ".opdx";
            ProductDefinition.Save(product, Path.Combine(folder, product.Description.ProductID + extension));
        }
    }
}
