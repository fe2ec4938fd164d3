/*
 * A view model for one row of a support request list. It highlights search hits in the row's text
 * fields and ranks the row by a search score. The constructor fills every display field, builds
 * the pickers for binary, arguments and configuration, and wires the commands. Those commands hand
 * their work to the shared manager, mostly inside busy dialogs, log failures to the error log, and
 * call List.Update to refresh the list. A change to any picker is saved through the manager. Run,
 * EditConfig and the simulation conversion first resolve a binary and download it into the cache
 * if needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit.Storage;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.Pages.SupportRequest;

/// <summary>
/// Every display field is computed once in the constructor and is get-only. A change made through
/// the manager only shows up when the owning list refreshes.
/// </summary>
public class SupportRequestListItemViewModel : ListItemViewModelBase<SupportRequestListViewModel, SupportRequestListItemViewModel>
{
    /// <summary>
    /// The shared manager holds the filter, the saved selections and all operations on a request;
    /// this item only passes its Model.Id to it.
    /// </summary>
    private readonly SupportRequestManagerBase _manager;
    /// <summary>
    /// Lazy so snapshot files are only read and decoded the first time something asks for them:
    /// WindowSnapshot, the snapshot text or a CanExecute check.
    /// </summary>
    private readonly Lazy<BitmapFrame[]> _windowSnapshots;

    /// <summary>
    /// Zero-based position in the snapshot array. Its bounds are kept only by CanNextSnapshot and
    /// CanPreviousSnapshot, not by the navigation methods themselves.
    /// </summary>
    private int _windowSnapshotIndex;
    /// <summary>
    /// Stays null until first read. Afterwards it is never null again, since an empty snapshot set
    /// gives string.Empty.
    /// </summary>
    private string? _windowSnapshotText;

    /// <summary>
    /// autoEnvironment is the Id of the request marked as auto environment, or null.
    /// availableBinaries seeds the binary picker through UpdateBinaries.
    /// </summary>
    public SupportRequestListItemViewModel(SupportRequestInfoData model, SupportRequestManagerBase manager, Guid? autoEnvironment, IList<BinaryInfo> availableBinaries)
    {
        _manager = manager;
        Model = model;

        // Builds the search terms from the comma-separated filter: trimmed, upper-cased, empties
        // and duplicates dropped. For example, "foo, Bar,,foo" gives ["FOO", "BAR"]. A null filter
        // gives an empty list, which turns off highlighting and scoring.
        var searchTexts = _manager.State.Filter?.Split(',').Select(x => x.Trim().ToUpperInvariant()).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList() ?? [];
        var hitSearchTexts = new HashSet<string>();
        var searchScore = 0;

        // Splits text into plain and highlighted fragments. Along the way it records which terms
        // hit and adds to the shared score. Null or empty text gives no fragments; no terms gives
        // the whole text as one plain fragment.
        static List<TextFragment> ProcessSearchHits(string? text, ref List<string> searchTexts, ref HashSet<string> hitSearchTexts, ref int searchScore)
        {
            var fragments = new List<TextFragment>();
            if (string.IsNullOrEmpty(text))
            {
                return fragments;
            }

            if (!searchTexts.Any())
            {
                fragments.Add(new TextFragment { Text = text });
                return fragments;
            }

            var index = 0;
            while (index < text.Length)
            {
                // int.MaxValue and length 0 mean "no hit yet". Since no term is empty, a length of
                // 0 after the loop means no term occurs from index onward.
                var matchIndex = int.MaxValue;
                var matchLength = 0;
                var matchSearchText = string.Empty;
                foreach (var searchText in searchTexts)
                {
                    var newMatchIndex = text.IndexOf(searchText, index, StringComparison.OrdinalIgnoreCase);
                    // The earliest hit wins. When two terms start at the same place, the longer
                    // one wins: with terms "AB" and "ABC", the text "abcd" highlights "abc".
                    // Matching ignores case, so the upper-cased terms still hit lower-case text.
                    if (newMatchIndex != -1 && (newMatchIndex < matchIndex || (newMatchIndex == matchIndex && searchText.Length > matchLength)))
                    {
                        matchIndex = newMatchIndex;
                        matchLength = searchText.Length;
                        matchSearchText = searchText;
                    }
                }

                // With no further hit, the rest of the text becomes one plain fragment.
                if (matchLength == 0)
                {
                    fragments.Add(new TextFragment { Text = text[index..] });
                    break;
                }

                // The upper-cased term is recorded, so the final count check compares like with
                // like.
                hitSearchTexts.Add(matchSearchText);
                if (index < matchIndex)
                {
                    fragments.Add(new TextFragment { Text = text[index..matchIndex] });
                }

                fragments.Add(new TextFragment { Text = text.Substring(matchIndex, matchLength), IsSearchHighlighted = true });

                // Only the first hit in each field can earn a bonus, because index grows after
                // every hit. A field equal to the term gives 1,000,000, a hit at the start gives
                // 10,000 and a later first hit gives 100. Each further hit gives 1. For example,
                // term "FOO" in "foo foo" gives 10,000 + 1 = 10,001.
                if (index == 0)
                {
                    searchScore += matchIndex == 0
                        ? text.Length == matchLength ? 1_000_000 : 10_000
                        : 100;
                }
                else
                {
                    searchScore++;
                }

                // Moves past the hit, so hits never overlap and each loop pass makes progress.
                index = matchIndex + matchLength;
            }

            return fragments;
        }

        // All fields share the same hit set and score, so a term found in any one field counts for
        // the whole row.
        RequestName = ProcessSearchHits(model.RequestName, ref searchTexts, ref hitSearchTexts, ref searchScore).ToXaml();
        UserComment = ProcessSearchHits(model.UserComment, ref searchTexts, ref hitSearchTexts, ref searchScore).ToXaml();

        // Empty tags are skipped. A plain ", " fragment goes between shown tags and is never
        // searched, so a term like "," can only hit inside a tag.
        var tags = new List<TextFragment>();
        foreach (var tag in Model.Tags)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                if (tags.Any())
                {
                    tags.Add(new TextFragment { Text = ", " });
                }

                tags.AddRange(ProcessSearchHits(tag, ref searchTexts, ref hitSearchTexts, ref searchScore));
            }
        }
        Tags = tags.ToXaml();

        // The '#' is added before searching, so it is part of the searchable text. A filter "#12"
        // can hit here. Null input gives no fragments when the number is empty.
        SapNumber = ProcessSearchHits(!string.IsNullOrEmpty(model.SapNumber) ? $"#{model.SapNumber}" : null, ref searchTexts, ref hitSearchTexts, ref searchScore).ToXaml();
        IssueNumber = ProcessSearchHits(!string.IsNullOrEmpty(model.IssueNumber) ? $"#{model.IssueNumber}" : null, ref searchTexts, ref hitSearchTexts, ref searchScore).ToXaml();

        // Three known application names get a short prefix before the version; any other name
        // shows the bare version. For example, the first name with version 1.2.3 gives "IP 1.2.3".
        var version = model.ApplicationName == "InProcess"
            ? $"IP {model.ApplicationVersion}"
            : model.ApplicationName == "PelbeVel"
            ? $"TP {model.ApplicationVersion}"
            : model.ApplicationName == "GARMERIO"
            ? $"OPX {model.ApplicationVersion}"
            : model.ApplicationVersion;

        // A non-empty linker version is appended, turning "IP 1.2.3" into "IP 1.2.3 / PL 4.5" for
        // linker version 4.5.
        if (!string.IsNullOrEmpty(model.ProcessLinkerVersion))
        {
            version += $" / PL {model.ProcessLinkerVersion}";
        }

        Version = ProcessSearchHits(version, ref searchTexts, ref hitSearchTexts, ref searchScore).ToXaml();
        // The timestamp is searched as shown, in the "G" general date and time pattern of the
        // current UI culture. A filter on a date fragment therefore depends on that culture.
        Timestamp = ProcessSearchHits(model.Timestamp.ToString("G", Babel.Babel.CurrentCulture), ref searchTexts, ref hitSearchTexts, ref searchScore).ToXaml();

        // Terms are ANDed: the score counts only if every distinct term hit at least one field,
        // otherwise it is 0. With no filter both counts are 0, so the score is the untouched 0.
        SearchScore = hitSearchTexts.Count == searchTexts.Count ? searchScore : 0;
        // A null autoEnvironment never equals the Id, so no row is marked then.
        IsAutoEnvironment = autoEnvironment == Model.Id;

        // The picker starts with only the shared BestBinary placeholder; UpdateBinaries adds the
        // real binaries after it. UpdateBinaries detaches this handler while it works, so the
        // first selection is not saved back through the list.
        Binaries = new SimpleListBoxViewModel
        {
            Items = new UIObservableCollection<SimpleListBoxItemViewModel>
            {
                new() { Header = BestBinary.Name, Value = BestBinary }
            }
        };
        Binaries.SelectedItemChanged += Binaries_SelectedItemChanged;
        UpdateBinaries(availableBinaries);

        // The arguments picker exists only when the manager has common arguments, and stays null
        // otherwise. SetRunConfig then saves null Args.
        if (_manager.CommonCommandLineArguments?.Any() == true)
        {
            Arguments = new SimpleListBoxViewModel
            {
                Items = new UIObservableCollection<SimpleListBoxItemViewModel>(
                _manager.CommonCommandLineArguments.Select(x => new SimpleListBoxItemViewModel { Header = new LazyLocalizationString(x.DisplayName), Value = x.Value }))
            };
            // Preselects the saved arguments, or the first entry if none match. The handler is
            // attached only after this, so the preselection does not trigger a save.
            Arguments.SelectedItem =
                Arguments.Items.FirstOrDefault(x => Equals(Model.RunConfig.Args, x.Value)) ??
                Arguments.Items.First();
            Arguments.SelectedItemChanged += Arguments_SelectedItemChanged;
        }

        // A two-entry picker whose values false and true map straight to RunConfig.UseSimConfig.
        Configurations = new SimpleListBoxViewModel
        {
            Items = new UIObservableCollection<SimpleListBoxItemViewModel>
            {
                new() { Header = "SupportRequestManager_NormalConfiguration".ToLocalizableText(), Value = false },
                new() { Header = "SupportRequestManager_SimulationConfiguration".ToLocalizableText(), Value = true }
            }
        };
        // The saved flag picks the entry, with normal as the fallback. The handler is attached
        // afterwards for the same reason as with the arguments.
        Configurations.SelectedItem =
            Configurations.Items.FirstOrDefault(x => Equals(Model.RunConfig.UseSimConfig, x.Value)) ??
            Configurations.Items.First();
        Configurations.SelectedItemChanged += Configurations_SelectedItemChanged;

        _windowSnapshots = new Lazy<BitmapFrame[]>(LoadWindowSnapshots);
        NextSnapshotCommand = new RelayCommand(NextSnapshot, CanNextSnapshot);
        PreviousSnapshotCommand = new RelayCommand(PreviousSnapshot, CanPreviousSnapshot);
        OpenSnapshotCommand = new RelayCommand(OpenSnapshot, CanOpenSnapshot);
        EditConfigCommand = new RelayCommand(EditConfig);
        // Run is bound both to its own command and to a double-click on the row.
        RunCommand = LeftDoubleClickCommand = new RelayCommand(Run);
        ToggleIsAutoEnvironmentCommand = new RelayCommand(ToggleIsAutoEnvironment);
        RenameCommand = new RelayCommand(Rename);
        SetUserCommentCommand = new RelayCommand(SetUserComment);
        SetTagsCommand = new RelayCommand(SetTags);
        // Groups the three text-editing commands into one popup.
        EditCommands = new ContextCommandsPopupViewModel(
        [
            new ContextCommandModel("SupportRequestManager_Rename".ToLocalizableText(), RenameCommand),
            new ContextCommandModel("SupportRequestManager_SetUserComment".ToLocalizableText(), SetUserCommentCommand),
            new ContextCommandModel("SupportRequestManager_SetTags".ToLocalizableText(), SetTagsCommand)
        ]);
        ExportCommand = new RelayCommand(Export);
        CopyCommand = new RelayCommand(Copy);
        DeleteCommand = new RelayCommand(Delete);
        RestoreInitialCommand = new RelayCommand(RestoreInitial);
        OpenEventLogCommand = new RelayCommand(OpenEventLog);
        MergeLogsCommand = new RelayCommand(MergeLogs);
        OpenInExplorerCommand = new RelayCommand(OpenInExplorer);
        OpenIssueCommand = new RelayCommand(OpenIssue, CanOpenIssue);
        CopySystemVolumeIdToClipboardCommand = new RelayCommand(CopySystemVolumeIdToClipboard, CanCopySystemVolumeIdToClipboard);
        CopyUserCommentToClipboardCommand = new RelayCommand(CopyUserCommentToClipboard);
        // Groups the request-level operations into one popup.
        ActionCommands = new ContextCommandsPopupViewModel(
        [
            new ContextCommandModel("SupportRequestManager_Export".ToLocalizableText(), ExportCommand),
            new ContextCommandModel("SupportRequestManager_Copy".ToLocalizableText(), CopyCommand),
            new ContextCommandModel("SupportRequestManager_RestoreInitial".ToLocalizableText(), RestoreInitialCommand),
            new ContextCommandModel("SupportRequestManager_Delete".ToLocalizableText(), DeleteCommand),
            new ContextCommandModel("SupportRequestManager_MergeLogs".ToLocalizableText(), MergeLogsCommand),
            new ContextCommandModel("SupportRequestManager_OpenEventLog".ToLocalizableText(), OpenEventLogCommand),
            new ContextCommandModel("SupportRequestManager_OpenInExplorer".ToLocalizableText(), OpenInExplorerCommand),
            new ContextCommandModel("SupportRequestManager_CopySystemVolumeIdToClipboardCommand".ToLocalizableText(), CopySystemVolumeIdToClipboardCommand),
            new ContextCommandModel("SupportRequestManager_CopyUserCommentToClipboard".ToLocalizableText(), CopyUserCommentToClipboardCommand)
        ]);
    }

    public SupportRequestInfoData Model { get; }
    public int SearchScore { get; }
    public string RequestName { get; }
    public string UserComment { get; }
    public string Tags { get; }
    public string SapNumber { get; }
    public string IssueNumber { get; }
    public string Version { get; }
    public string Timestamp { get; }
    public bool IsAutoEnvironment { get; }
    public SimpleListBoxViewModel Arguments { get; }

    /// <summary>
    /// Any change in arguments saves the full run configuration, including the current simulation
    /// flag.
    /// </summary>
    private void Arguments_SelectedItemChanged(object sender, EventArgs e)
    {
        SetRunConfig();
    }

    public SimpleListBoxViewModel Configurations { get; }

    /// <summary>
    /// The flag is saved before the conversion starts. If simulation is chosen and the manager has
    /// no simulation config for this request yet, one is created in a busy dialog using the
    /// resolved binary.
    /// </summary>
    private void Configurations_SelectedItemChanged(object sender, EventArgs e)
    {
        SetRunConfig();

        if (Equals(Configurations.SelectedItem?.Value, true) && !_manager.HasSimConfig(Model.Id))
        {
            List.DialogHost.ShowBusyDialog("SupportRequestManager_ConvertingToSimulation".ToLocalizableText(), "SupportRequestManager_ConvertingToSimulationDialogMessage".ToLocalizableText(), () =>
            {
                try
                {
                    var process = _manager.CreateSimConfig(Model.Id, EnsureBinaryIsDownloaded());
                    if (process == null)
                    {
                        throw new Exception("Could not start OMC process");
                    }

                    // Standard error is read to the end before WaitForExit. This keeps the child
                    // from blocking on a full pipe, and gives the text shown in the failure
                    // dialog.
                    var error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        // On a non-zero exit code the picker goes back to the normal entry. The
                        // error dialog offers EditConfigCommand as a second button.
                        Configurations.SelectedItem = Configurations.Items.FirstOrDefault(x => !Equals(x.Value, true));
                        List.DialogHost.ShowDialog(
                            MessageDialogStyle.Error,
                            "SupportRequestManager_ConvertToSimulationFailed_Caption".ToLocalizableText(),
                            new LocalizableText("SupportRequestManager_ConvertToSimulationFailed_Message {0:Exception}", error),
                            [
                                new MessageDialogButtonViewModel("OK".Localize(), true, true),
                                new MessageDialogButtonViewModel("SupportRequestManager_EditConfig".Localize(), EditConfigCommand, isDefault: false, isCancel: false)
                            ]);
                    }
                }
                catch (Exception ex)
                {
                    // A null process or any exception is only logged, and the simulation entry
                    // stays selected.
                    ErrorLogViewModel.Instance.AddError("Convert to simulation failed", ex);
                }
            });
        }
    }

    /// <summary>
    /// Builds the configuration from both pickers. Arguments may be null, which gives null Args.
    /// UseSimConfig is true only when the selected value is the boxed true.
    /// </summary>
    private void SetRunConfig()
    {
        _manager.SetRunConfig(Model.Id, new SupportRequestRunConfigurationData
        {
            Args = Arguments?.SelectedItem!.Value!.ToString(),
            UseSimConfig = Equals(Configurations.SelectedItem?.Value, true)
        });
    }

    /// <summary>
    /// Null when there are no snapshots or the index is past the end. CanOpenSnapshot relies on
    /// this to disable opening.
    /// </summary>
    public BitmapFrame? WindowSnapshot =>
        !(_windowSnapshotIndex >= _windowSnapshots.Value.Length)
        ? _windowSnapshots.Value[_windowSnapshotIndex]
        : null;

    /// <summary>
    /// Each file is read fully into memory first, so no file stays open. The MemoryStream is not
    /// disposed, because with BitmapCacheOption.None the frame may read from it later. Any
    /// exception stops the loop and is logged as a warning. The frames decoded before it are still
    /// returned.
    /// </summary>
    private BitmapFrame[] LoadWindowSnapshots()
    {
        var snapshots = new List<BitmapFrame>();
        try
        {
            foreach (var uri in _manager.GetWindowSnapshots(Model.Id))
            {
                var data = CalrefenFile.ReadAllBytes(uri.LocalPath);
                var stream = new MemoryStream(data);
                snapshots.Add(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.None));
            }
        }
        catch (Exception ex)
        {
            Logger.Warning(ex);
        }

        return snapshots.ToArray();
    }

    /// <summary>
    /// The getter computes the text once, on first read. The setter raises change notification only
    /// when the value really changes.
    /// </summary>
    public string? WindowSnapshotText
    {
        get
        {
            if (_windowSnapshotText == null)
            {
                UpdateWindowSnapshotText();
            }

            return _windowSnapshotText;
        }
        private set
        {
            if (value == _windowSnapshotText)
            {
                return;
            }

            _windowSnapshotText = value;
            OnPropertyChanged(nameof(WindowSnapshotText));
        }
    }

    /// <summary>
    /// A one-based counter: index 1 of 5 snapshots shows "2 / 5". With no snapshots it shows an
    /// empty string.
    /// </summary>
    private void UpdateWindowSnapshotText()
    {
        WindowSnapshotText = _windowSnapshots.Value.Length != 0
            ? $"{_windowSnapshotIndex + 1} / {_windowSnapshots.Value.Length}"
            : string.Empty;
    }

    public ICommand NextSnapshotCommand { get; }

    /// <summary>
    /// The text, the image and the command states are all refreshed, because each depends on the
    /// index. UpdateCommands re-evaluates CanNextSnapshot and CanPreviousSnapshot at the new
    /// bounds.
    /// </summary>
    private void NextSnapshot()
    {
        _windowSnapshotIndex += 1;
        UpdateWindowSnapshotText();
        OnPropertyChanged(nameof(WindowSnapshot));
        UpdateCommands();
    }

    private bool CanNextSnapshot()
    {
        // True only while a later snapshot exists. With 3 snapshots it is allowed at indices 0 and
        // 1; with none it is never allowed.
        return _windowSnapshotIndex < _windowSnapshots.Value.Length - 1;
    }

    public ICommand PreviousSnapshotCommand { get; }

    private void PreviousSnapshot()
    {
        _windowSnapshotIndex -= 1;
        UpdateWindowSnapshotText();
        OnPropertyChanged(nameof(WindowSnapshot));
        UpdateCommands();
    }

    private bool CanPreviousSnapshot()
    {
        return _windowSnapshotIndex > 0;
    }

    public ICommand OpenSnapshotCommand { get; }

    /// <summary>
    /// The manager gets the current index, so the opened snapshot matches the one shown.
    /// </summary>
    private void OpenSnapshot()
    {
        _manager.OpenSnapshot(Model.Id, _windowSnapshotIndex);
    }

    private bool CanOpenSnapshot()
    {
        return WindowSnapshot != null;
    }

    public ICommand ExportCommand { get; }

    /// <summary>
    /// The default target is the saved export folder, or the desktop when none is set, joined with
    /// the request name. The save dialog's chosen path replaces it in the callback, and the result
    /// is shown in Explorer afterwards.
    /// </summary>
    private void Export()
    {
        var path = Path.Combine(_manager.State.ExportPath ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Model.RequestName);
        List.DialogHost.ShowSaveFileDialog("SupportRequestManager_Export".Localize(), _manager.ExportFileFilter, path, path =>
        {
            List.DialogHost.ShowBusyDialog("SupportRequestManager_ExportingDialogCaption".ToLocalizableText(), "SupportRequestManager_ExportingDialogMessage".ToLocalizableText(), () =>
            {
                try
                {
                    _manager.Export(Model.Id, path);
                    ProcessStart.OpenFileInExplorer(path);
                }
                catch (Exception ex)
                {
                    ErrorLogViewModel.Instance.AddError("Export failed", ex);
                }
            });
        });
    }

    public ICommand CopyCommand { get; }

    /// <summary>
    /// Suggests "&lt;name&gt; - Copy" and passes the current name as the only item of the last
    /// list. After copying, the list refreshes so the new request appears.
    /// </summary>
    private void Copy()
    {
        var newName = Model.RequestName + " - Copy";
        List.DialogHost.ShowAddNewNameInputDialog(
            MessageDialogCommonSymbol.New,
            "SupportRequestManager_Copy".ToLocalizableText(),
            "SupportRequestManager_EnterCopyNameDialogMessage".ToLocalizableText(),
            newName =>
            {
                List.DialogHost.ShowBusyDialog("SupportRequestManager_CopyingDialogCaption".ToLocalizableText(), "SupportRequestManager_CopyingDialogMessage".ToLocalizableText(), () =>
                {
                    try
                    {
                        _manager.Copy(Model.Id, newName);
                        List.Update();
                    }
                    catch (Exception ex)
                    {
                        ErrorLogViewModel.Instance.AddError("Copy failed", ex);
                    }
                });
            }, newName, [Model.RequestName]);
    }

    public ICommand DeleteCommand { get; }

    /// <summary>
    /// Deletion only runs after the dangerous OK button in the confirmation. Cancel is the default
    /// and the cancel button.
    /// </summary>
    private void Delete()
    {
        List.DialogHost.ShowDialog(
            MessageDialogStyle.Question,
            "SupportRequestManager_Delete".ToLocalizableText(),
            "SupportRequestManager_AskDeleteDialogMessage".ToLocalizableText(),
            [
                new MessageDialogButtonViewModel("OK".Localize(), () =>
                {
                    List.DialogHost.ShowBusyDialog("SupportRequestManager_DeletingDialogCaption".ToLocalizableText(), "SupportRequestManager_DeletingDialogMessage".ToLocalizableText(), () =>
                    {
                        try
                        {
                            _manager.Delete(Model.Id);
                            List.Update();
                        }
                        catch (Exception ex)
                        {
                            ErrorLogViewModel.Instance.AddError("Delete failed", ex);
                        }
                    });
                },
                isDangerous: true),
                new MessageDialogButtonViewModel("Cancel".Localize(), true, true)
            ]);
    }

    public ICommand RestoreInitialCommand { get; }

    /// <summary>
    /// Same confirm-then-busy flow as Delete, but it calls RestoreInitial on the manager and
    /// refreshes the list.
    /// </summary>
    private void RestoreInitial()
    {
        List.DialogHost.ShowDialog(
            MessageDialogStyle.Question,
            "SupportRequestManager_RestoreInitial".ToLocalizableText(),
            "SupportRequestManager_AskRestoreInitialDialogMessage".ToLocalizableText(),
            [
                new MessageDialogButtonViewModel("OK".Localize(), () =>
                {
                    List.DialogHost.ShowBusyDialog("SupportRequestManager_RestoringInitialDialogCaption".ToLocalizableText(), "SupportRequestManager_RestoringInitialDialogMessage".ToLocalizableText(), () =>
                    {
                        try
                        {
                            _manager.RestoreInitial(Model.Id);
                            List.Update();
                        }
                        catch (Exception ex)
                        {
                            ErrorLogViewModel.Instance.AddError("Restore initial failed", ex);
                        }
                    });
                },
                isDangerous: true),
                new MessageDialogButtonViewModel("Cancel".Localize(), true, true)
            ]);
    }

    public ContextCommandsPopupViewModel EditCommands { get; }
    public ContextCommandsPopupViewModel ActionCommands { get; }

    public ICommand RenameCommand { get; }

    /// <summary>
    /// No names are excluded here. The new name is saved and the list refreshed; failures are only
    /// logged.
    /// </summary>
    private void Rename()
    {
        List.DialogHost.ShowRenameNameInputDialog(
            MessageDialogCommonSymbol.New,
            "SupportRequestManager_Rename".ToLocalizableText(),
            "SupportRequestManager_RenameDialogMessage".ToLocalizableText(),
            newName =>
            {
                try
                {
                    _manager.SetRequestName(Model.Id, newName);
                    List.Update();
                }
                catch (Exception ex)
                {
                    ErrorLogViewModel.Instance.AddError("Rename failed", ex);
                }
            }, Model.RequestName, Enumerable.Empty<string>());
    }

    public ICommand SetTagsCommand { get; }

    /// <summary>
    /// The tags are edited as one comma-joined string. On save it is split on commas and trimmed.
    /// Empty pieces stay in the array, and the constructor skips empty tags when it shows them. A
    /// null result saves an empty array.
    /// </summary>
    private void SetTags()
    {
        List.DialogHost.ShowRenameNameInputDialog(
            MessageDialogCommonSymbol.New,
            "SupportRequestManager_SetTags".ToLocalizableText(),
            "SupportRequestManager_SetTagsDialogMessage".ToLocalizableText(),
            newTags =>
            {
                try
                {
                    _manager.SetTags(Model.Id, newTags?.Split(',').Select(x => x.Trim()).ToArray() ?? []);
                    List.Update();
                }
                catch (Exception ex)
                {
                    ErrorLogViewModel.Instance.AddError("SetTags failed", ex);
                }
            }, string.Join(",", Model.Tags), Enumerable.Empty<string>(), true);
    }

    public ICommand SetUserCommentCommand { get; }

    /// <summary>
    /// The current comment is prefilled. Whatever the dialog returns is passed to the manager
    /// unchanged.
    /// </summary>
    private void SetUserComment()
    {
        List.DialogHost.ShowTextInputDialog(
            MessageDialogCommonSymbol.New,
            "SupportRequestManager_SetUserComment".ToLocalizableText(),
            "SupportRequestManager_SetUserCommentDialogMessage".ToLocalizableText(),
            newUserComment =>
            {
                try
                {
                    _manager.SetUserComment(Model.Id, newUserComment);
                    List.Update();
                }
                catch (Exception ex)
                {
                    ErrorLogViewModel.Instance.AddError("SetUserComment failed", ex);
                }
            }, Model.UserComment);
    }

    public ICommand EditConfigCommand { get; }

    /// <summary>
    /// The binary is resolved, and downloaded if needed, inside the busy dialog. The call then
    /// waits up to 10 seconds for the started process to go input-idle, so the dialog stays up
    /// while it starts.
    /// </summary>
    private void EditConfig()
    {
        List.DialogHost.ShowBusyDialog("SupportRequestManager_EditConfig".ToLocalizableText(), "SupportRequestManager_EditConfigStartingOmcDialogMessage".ToLocalizableText(), () =>
        {
            try
            {
                var process = _manager.EditConfig(Model.Id, EnsureBinaryIsDownloaded());
                if (process == null)
                {
                    throw new Exception("Could not start OMC process");
                }

                process.WaitForInputIdle(10 * 1000);
            }
            catch (Exception ex)
            {
                ErrorLogViewModel.Instance.AddError("Edit config failed", ex);
            }
        });
    }

    public ICommand RunCommand { get; }

    /// <summary>
    /// Same flow as EditConfig, but it calls the manager's Run. The dialog message names the
    /// request's application.
    /// </summary>
    private void Run()
    {
        List.DialogHost.ShowBusyDialog("SupportRequestManager_Run".ToLocalizableText(), new LocalizableText("SupportRequestManager_RunStartingDialogMessage {0:ApplicationName}", Model.ApplicationName), () =>
        {
            try
            {
                var process = _manager.Run(Model.Id, EnsureBinaryIsDownloaded());
                if (process == null)
                {
                    throw new Exception("Could not start process");
                }

                process.WaitForInputIdle(10 * 1000);
            }
            catch (Exception ex)
            {
                ErrorLogViewModel.Instance.AddError("Run failed", ex);
            }
        });
    }

    public ICommand OpenEventLogCommand { get; }

    private void OpenEventLog()
    {
        _manager.OpenEventLog(Model.Id);
    }

    public ICommand MergeLogsCommand { get; }

    private void MergeLogs()
    {
        _manager.MergeLogs(Model.Id);
    }

    public ICommand OpenInExplorerCommand { get; }

    private void OpenInExplorer()
    {
        _manager.OpenInExplorer(Model.Id);
    }

    public ICommand OpenIssueCommand { get; }

    private void OpenIssue()
    {
        _manager.OpenIssue(Model.Id);
    }

    private bool CanOpenIssue()
    {
        // Uses the manager's static check, so the command is disabled when the issue number is not
        // a valid reference.
        return SupportRequestManagerBase.IsValidIssueReference(Model.IssueNumber);
    }

    public ICommand ToggleIsAutoEnvironmentCommand { get; }

    /// <summary>
    /// IsAutoEnvironment is only set in the constructor, so this item's value does not change here.
    /// The marker moves to this request, or is cleared if it was already set, and the list refresh
    /// follows.
    /// </summary>
    private void ToggleIsAutoEnvironment()
    {
        if (IsAutoEnvironment)
        {
            _manager.SetAutoEnvironment(null);
        }
        else
        {
            _manager.SetAutoEnvironment(Model.Id);
        }

        List.Update();
    }

    public ICommand CopySystemVolumeIdToClipboardCommand { get; }

    private void CopySystemVolumeIdToClipboard()
    {
        // Only reachable through the command when the volume Id is non-empty, because of
        // CanCopySystemVolumeIdToClipboard.
        Clipboard.SetText(Model.SystemVolumeId);
    }

    private bool CanCopySystemVolumeIdToClipboard()
    {
        return !string.IsNullOrEmpty(Model.SystemVolumeId);
    }

    public ICommand CopyUserCommentToClipboardCommand { get; }

    private void CopyUserCommentToClipboard()
    {
        Clipboard.SetText(Model.UserComment);
    }

    /// <summary>
    /// One placeholder shared by all items and recognised by reference. Its version is 0.0.-1, and
    /// cached is true, so it is never downloaded itself.
    /// </summary>
    private static readonly BinaryInfo BestBinary = new("SupportRequestManager_BestBinary_Name".ToLocalizableText(), new BinaryVersion(0, 0, -1), cached: true);

    public SimpleListBoxViewModel Binaries { get; }

    /// <summary>
    /// Reconciles the entries after the first one, matching existing entries to the new models by
    /// version text. A match keeps its entry but gets the new model; new versions are appended, and
    /// leftovers are removed. The handler is detached throughout, so neither the rebuild nor the
    /// reselection saves a selection.
    /// </summary>
    internal void UpdateBinaries(IList<BinaryInfo> models)
    {
        Binaries.SelectedItemChanged -= Binaries_SelectedItemChanged;

        // Skip(1) keeps the BestBinary entry at index 0 out of the reconciliation.
        // EnsureBinaryIsDownloaded also relies on it being first.
        var remove = Binaries.Items.Skip(1).ToList();
        foreach (var model in models)
        {
            var binary = remove.FirstOrDefault(x => ((BinaryInfo)x.Value!).Version.ToString() == model.Version.ToString());
            if (binary == null)
            {
                Binaries.Items.Add(new SimpleListBoxItemViewModel { Header = model.Name, Value = model });
            }
            else
            {
                binary.Value = model;
                remove.Remove(binary);
            }
        }

        foreach (var binary in remove)
        {
            Binaries.Items.Remove(binary);
        }

        Binaries.Items.SortWithoutReset((x, y) => ((BinaryInfo)x.Value!).Version.CompareMajorMinorPatchTo(((BinaryInfo)y.Value!).Version));

        // The saved version for this request is looked up by Id. With no saved version, "-1.0.0"
        // is used, which falls through to the first entry unless some entry's version text equals
        // it.
        var selectedBinaryVersion = _manager.State.SelectedBinaries.FirstOrDefault(x => x.Id == Model.Id).Version ?? "-1.0.0";
        Binaries.SelectedItem =
            Binaries.Items.FirstOrDefault(x => Equals(((BinaryInfo)x.Value!).Version.ToString(), selectedBinaryVersion)) ??
            Binaries.Items.First();
        Binaries.SelectedItemChanged += Binaries_SelectedItemChanged;
    }

    private BinaryInfo EnsureBinaryIsDownloaded()
    {
        // The picker always has a selection here, because UpdateBinaries ends by setting one.
        var selectedBinary = (BinaryInfo)Binaries.SelectedItem!.Value!;
        if (ReferenceEquals(selectedBinary, BestBinary))
        {
            // For the placeholder, leading real binaries at or below the request's application
            // version are skipped and the next one is taken. For example, [1.0.0, 1.2.0, 2.0.0]
            // with version 1.2.0 gives 2.0.0. If none is left, ThisBinary is used.
            var minVersion = BinaryVersion.Parse(Model.ApplicationVersion);
            selectedBinary = Binaries.Items.Skip(1).Select(x => (BinaryInfo)x.Value!).SkipWhile(x => x.Version.CompareMajorMinorPatchTo(minVersion) <= 0).FirstOrDefault() ?? SupportRequestManagerBase.ThisBinary;
        }

        // A binary not in the cache is downloaded. The BinaryInfo the manager returns replaces the
        // chosen one, so callers get the cached copy.
        if (!selectedBinary.Cached)
        {
            selectedBinary = _manager.DownloadBinaryToCache(selectedBinary);
        }

        return selectedBinary;
    }

    /// <summary>
    /// Only user changes reach here, since UpdateBinaries detaches this handler. The owning list
    /// then stores the new selection.
    /// </summary>
    private void Binaries_SelectedItemChanged(object sender, EventArgs e)
    {
        List.UpdateSelectedBinaries();
    }
}
