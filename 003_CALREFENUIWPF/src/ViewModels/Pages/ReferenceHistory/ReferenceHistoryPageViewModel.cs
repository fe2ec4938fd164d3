/*
 * Drives a page that lists the stored reference measurements of one measurement unit and lets the
 * user choose the unit, inspect entries, export them and delete them. While the page is active, a
 * one-second timer calls Update. Update reloads the list from the referencing control for the
 * current UnitKey, keeps or picks a selection, and refreshes the unit popup's age texts. Choosing
 * a unit, from the popup or through the public SelectUnit overload, sets the maximum and minimum
 * reference names and UnitKey before calling Update. The methods that change the list, the
 * selection or the loaded details lock the ReferenceMeasurements object. These locks nest when
 * Delete or SelectUnit call Update on the same thread, which C# monitors allow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Repository;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Data;
using CALREFEN.Platform.Windows.Controllers;
using CALREFEN.Referencing;
using CALREFEN.Referencing.Export;
using CALREFEN.Toolkit.Control;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory {
  public partial class ReferenceHistoryPageViewModel : HeaderedPageViewModelBase {
    #region Fields
    /// <summary>
    /// Calls Update once per second while enabled; it is enabled in OnBeforeActivate, and Finish is
    /// called on it in OnDeactivate.
    /// </summary>
    private readonly IntervalActionHelper _updateTimer;
    /// <summary>
    /// Display names for the maximum and minimum condition types of the chosen unit, both set by
    /// SelectUnit; they are null until a unit is chosen.
    /// </summary>
    private LocalizableText _maximumReferenceName;
    private LocalizableText _minimumReferenceName;
    private bool _expertMode;
    #endregion

    #region Constructors

    public ReferenceHistoryPageViewModel(
      IReferencingControl referencingControl,
      MessageDialogHostViewModel dialogHost,
      ViewModels.Popup.PopupHostViewModel popupHost) {
      ReferencingControl = referencingControl;
      DialogHost = dialogHost;
      PopupHost = popupHost;

      // Details are loaded lazily: the selection handler fetches a measurement's details the first
      // time that item is selected.
      ReferenceMeasurements = new ReferenceMeasurementListViewModel(this);
      ReferenceMeasurements.SelectedItemChanged += ReferenceMeasurements_SelectedItemChanged;

      UnitSelectorPopup = new ReferenceHistoryUnitSelectorPopupViewModel(this);

      // The Can predicates read the current selection and its loaded details, so UpdateCommands is
      // called after the selection or the list changes.
      ExportCommand = new RelayCommand(Export, CanExport);
      DeleteCommand = new RelayCommand(Delete, CanDelete);
      DeleteAllCommand = new RelayCommand(DeleteAll, CanDeleteAll);

      ToggleExpertModeCommand = new RelayCommand(() => ExpertMode = !ExpertMode);

      Header.NavigationBar.Items = new UIObservableCollection<PageHeaderNavigationBarItemViewModel> {
        new PageHeaderNavigationBarIconItemViewModel { IconKey = "BackIcon" },
        new PageHeaderNavigationBarItemViewModel { Label = new LocalizableText("ReferenceHistory"), IsEnabled = false }
      };

      _updateTimer = new IntervalActionHelper(TimeSpan.FromSeconds(1), Update);
    }

    #endregion

    #region Properties
    public MessageDialogHostViewModel DialogHost { get; }
    public CALREFEN.UI.WPF.ViewModels.Popup.PopupHostViewModel PopupHost { get; }

    internal IReferencingControl ReferencingControl { get; }
    /// <summary>
    /// Key of the unit whose history is shown; while it is null, Update passes null to the list and
    /// OnBeforeActivate opens the unit popup.
    /// </summary>
    internal string UnitKey { get; private set; }


    /// <summary>
    /// Before any unit is chosen both name fields are null, so MaximumCondition falls back to
    /// type.ToLocalizableText(); after SelectUnit it uses the unit-specific or generic name.
    /// </summary>
    public LocalizableText GetReferenceMeasurementTypeName(ReferenceMeasurementType type) => type switch {
      ReferenceMeasurementType.MaximumCondition => _maximumReferenceName ?? type.ToLocalizableText(),
      ReferenceMeasurementType.MinimumCondition => _minimumReferenceName ?? type.ToLocalizableText(),
      _ => type.ToLocalizableText()
    };

    public override string IconKey => null;
    public override string NavigateToNameKey => "ReferenceHistoryPage";
    #endregion

    #region Commands

    #region ReferenceMeasurement List

    public ReferenceMeasurementListViewModel ReferenceMeasurements { get; private set; }

    #endregion

    #region Export

    public RelayCommand ExportCommand { get; private set; }

    private void Export() {
      // Details is filled only after the item was selected and its history entry loaded as a
      // spectral result, so it may still be null here.
      var itemDetails = ReferenceMeasurements.SelectedItem?.Details;

      var srm = itemDetails?.Model;
      // Entries with a version below 2 are not exported; CanExport applies the same rule, so the
      // command state and this method agree.
      if(srm == null || srm.Version < 2) {
        return;
      }

      // The suggested file name carries the measurement timestamp in sortable form.
      var fileName = $"References {TimeFormat.SortableDateTime.Format(srm.Timestamp)}";
      DialogHost.ShowSaveFileDialog(
        "ReferenceHistoryPage_ExportDialog_Caption".Localize(),
        "ReferenceHistoryPage_ExportFilter".Localize(),
        fileName,
        file => {
          // The export runs inside a busy dialog, and any exception is caught and shown as an
          // error dialog instead of propagating out of the callback.
          DialogHost.ShowBusyDialog(
            "ReferenceHistoryPage_ExportingDialog_Caption".Localize(),
            "ReferenceHistoryPage_ExportingDialog_Message".Localize(),
            () => {
              try {
                // Splits the chosen path into a directory repository and a bare file name for the
                // exporter.
                ReferenceHistoryExporter.Export(new FileSystemDirectoryRepository(Path.GetDirectoryName(file)), Path.GetFileName(file), srm);
              }
              catch(Exception ex) {
                DialogHost.ShowDialog(
                  MessageDialogStyle.Error,
                  "ReferenceHistoryPage_ExportErrorDialog_Caption".Localize(),
                  string.Format(System.Globalization.CultureInfo.InvariantCulture, "ReferenceHistoryPage_ExportErrorDialog_Message {0}".Localize(), ex.GetLocalizableMessage()),
                  new MessageDialogButtonViewModel("OK".Localize(), true, true)
                );
              }
            });
        },
        null);
    }

    private bool CanExport() {
      var selectedItem = ReferenceMeasurements.SelectedItem;
      // When Details is null the lifted comparison with 2 is false, so an item whose details are
      // not loaded leaves export disabled.
      return selectedItem != null && selectedItem.Details?.Model.Version >= 2;
    }

    #endregion

    #region Delete

    public RelayCommand DeleteCommand { get; }

    private void Delete() {
      // Holding the lock across delete, reload and reselection keeps these steps together against
      // other callers that lock the same list, such as Update.
      lock(ReferenceMeasurements) {
        var item = ReferenceMeasurements.SelectedItem;
        if(item == null) {
          return;
        }

        ReferencingControl.DeleteReferenceMeasurementFromHistory(item.Model.Id);
        // The list is reloaded before reselecting, because the deleted item must no longer be
        // among Items.
        Update();
        // Selects the first remaining item not newer than the deleted one, otherwise the last
        // item. For example, with remaining timestamps [10, 5] in list order, deleting 8 selects
        // 5; deleting 3 matches nothing, so the last item (5) is taken; null Items yields no
        // selection.
        ReferenceMeasurements.SelectedItem =
          ReferenceMeasurements.Items?.FirstOrDefault(x => x.Model.Timestamp <= item.Model.Timestamp) ??
          ReferenceMeasurements.Items?.LastOrDefault();
      }
    }

    private bool CanDelete() => ReferenceMeasurements.SelectedItem != null;

    #endregion

    #region DeleteAll

    public RelayCommand DeleteAllCommand { get; }

    /// <summary>
    /// Asks for confirmation and names the unit selected in the popup; only the Delete button is
    /// wired to DeleteAllConfirmed.
    /// </summary>
    private void DeleteAll() =>
      DialogHost.ShowDialog(
        MessageDialogStyle.Warning,
        "ReferenceHistory_DeleteAllDialogCaption".ToLocalizableText(),
        new LocalizableText("ReferenceHistory_DeleteAllDialogMessage {0:Unit}", UnitSelectorPopup.Entries.SelectedItem?.Header),
        new MessageDialogButtonViewModel("Delete".Localize(), DeleteAllConfirmed, false, false, true),
        new MessageDialogButtonViewModel("Cancel".Localize(), true, true)
      );

    /// <summary>
    /// Null Items gives a null count, and comparing it with 0 yields false, which disables the
    /// command.
    /// </summary>
    private bool CanDeleteAll() => ReferenceMeasurements.Items?.Count > 0;

    private void DeleteAllConfirmed() {
      lock(ReferenceMeasurements) {
        // Takes a snapshot of the items before deleting by id, then reloads once after all
        // deletions.
        var items = ReferenceMeasurements.Items?.ToList();
        if(items == null) {
          return;
        }

        foreach(var item in items) {
          ReferencingControl.DeleteReferenceMeasurementFromHistory(item.Model.Id);
        }
        Update();
      }
    }

    #endregion

    #region UnitSelector Popup

    public ReferenceHistoryUnitSelectorPopupViewModel UnitSelectorPopup { get; }

    /// <summary>
    /// For an initialized unit, the names come from the control's supported measurement types for
    /// its process controller and unit name, with a generic name for any condition type that is not
    /// found. An uninitialized unit always gets the generic names. UnitKey is stored and the list
    /// reloaded afterwards.
    /// </summary>
    internal void SelectUnit(ReferenceMeasurementsInfo info) {
      lock(ReferenceMeasurements) {
        if(info.IsInitialized) {
          var supportedMeasurementTypes = ReferencingControl.GetSupportedMeasurementTypes(info.ProcessControllerName, new[] { info.MeasurementUnitName }).ToList();
          _maximumReferenceName = supportedMeasurementTypes.FirstOrDefault(x => x.ReferenceConditionType == ReferenceConditionType.MaximumCondition)?.ReferenceMeasurementName.ToLocalizableText() ?? "GenericMaximumReferenceName".ToLocalizableText();
          _minimumReferenceName = supportedMeasurementTypes.FirstOrDefault(x => x.ReferenceConditionType == ReferenceConditionType.MinimumCondition)?.ReferenceMeasurementName.ToLocalizableText() ?? "GenericMinimumReferenceName".ToLocalizableText();
        }
        else {
          _maximumReferenceName = "GenericMaximumReferenceName".ToLocalizableText();
          _minimumReferenceName = "GenericMinimumReferenceName".ToLocalizableText();
        }

        UnitKey = info.UnitKey;
        Update();
      }
    }

    #endregion

    #region ExpertMode Switch
    public RelayCommand ToggleExpertModeCommand { get; private set; }

    public bool ExpertMode {
      get => _expertMode;
      set {
        if (value == _expertMode) return;
        _expertMode = value;
        OnPropertyChanged();
      }
    }
    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// Starts the periodic update; if no unit has been chosen yet, opens the unit popup so the user
    /// picks one.
    /// </summary>
    public override void OnBeforeActivate(FrameNavigationArgs args) {
      _updateTimer.IsEnabled = true;

      if(UnitKey == null) {
        UnitSelectorPopup.Open(null);
      }
    }

    public override void OnDeactivate(FrameNavigationArgs args) {
      _updateTimer.Finish(false);
    }

    /// <summary>
    /// Details are fetched only once per item: an item that already has Details is skipped. A
    /// result that is not spectral leaves Details null, so that item is fetched again the next time
    /// it is selected.
    /// </summary>
    private void ReferenceMeasurements_SelectedItemChanged(object sender, EventArgs e) {
      lock(ReferenceMeasurements) {
        var selectedItem = ReferenceMeasurements.SelectedItem;
        if(selectedItem == null || selectedItem.Details != null) {
          return;
        }

        var result = ReferencingControl.GetReferenceMeasurementFromHistory(selectedItem.Model.Id);
        selectedItem.Details = result is SpectralReferenceMeasurementResult x ? new ReferenceMeasurementDetailsViewModel(this, x, DialogHost, PopupHost) : null;

        // The command states are refreshed because CanExport depends on the Details just loaded.
        UpdateCommands();
      }
    }

    /// <summary>
    /// Reloads the history for UnitKey, or passes null when no unit is chosen. It then selects the
    /// first item if nothing is selected, refreshes the popup's age texts only while the popup is
    /// visible, and updates the state of ExportCommand.
    /// </summary>
    internal void Update() {
      lock(ReferenceMeasurements) {
        ReferenceMeasurements.Update(UnitKey != null ? ReferencingControl.GetHistory(UnitKey) : null);
        if(ReferenceMeasurements.SelectedItem == null) {
          ReferenceMeasurements.SelectedItem = ReferenceMeasurements.Items?.FirstOrDefault();
        }

        if(UnitSelectorPopup.IsVisible) {
          UnitSelectorPopup.Update();
        }

        UpdateCommands(ExportCommand);
      }
    }

    /// <summary>
    /// An initialized unit gets its key directly from the control. Otherwise the history overview
    /// is searched for the unit and the candidates are narrowed step by step.
    /// </summary>
    public void SelectUnit(string processControllerName, SpectralUnitParameter unitParameter) {
      lock(ReferenceMeasurements) {
        var measurementUnitName = unitParameter.SourceName;
        ReferenceMeasurementsInfo entry;
        if(unitParameter.IsInitialized) {
          entry = new ReferenceMeasurementsInfo {
            UnitKey = ReferencingControl.GetUnitKeyForInitializedMeasurementUnit(processControllerName, measurementUnitName),
            MeasurementUnitName = measurementUnitName,
            ProcessControllerName = processControllerName,
            IsInitialized = true,
          };
        }
        else {
          // A candidate qualifies if either its unit name or its unit id matches the parameter.
          var matches = ReferencingControl.GetHistoryOverview().Where(x => x.MeasurementUnitName == measurementUnitName ||
                                                                           x.MeasurementUnitId == unitParameter.SourceID).ToList();
          // Each narrowing step runs only while more than one candidate remains. The profile and
          // serial filters apply unconditionally and may leave zero candidates, in which case
          // nothing is selected. For example, two entries named A with profiles P1 and P2 and a
          // parameter profile of P2 leave one entry.
          if(matches.Count > 1 && !string.IsNullOrEmpty(unitParameter.DeviceProfile)) {
            matches = matches.Where(x => x.ProfileName == unitParameter.DeviceProfile).ToList();
          }

          if(matches.Count > 1 && !string.IsNullOrEmpty(unitParameter.DeviceSerial)) {
            matches = matches.Where(x => x.DeviceSerial == unitParameter.DeviceSerial).ToList();
          }

          // The id filter is applied only if it keeps at least one candidate.
          if(matches.Count > 1) {
            var secondMatches = matches.Where(x => x.MeasurementUnitId == unitParameter.SourceID).ToList();
            if(secondMatches.Count > 0) {
              matches = secondMatches;
            }
          }

          if(matches.Count > 1) {
            // Sorting by newest LastTimestamp first makes any remaining tie resolve to the most
            // recently referenced entry.
            matches.Sort((x, y) => y.LastTimestamp.CompareTo(x.LastTimestamp));
          }

          entry = matches.FirstOrDefault();
        }

        // If no entry matches, nothing changes. Otherwise the popup list is replaced by this
        // single entry, preselected by its key, and the private overload applies it.
        if(entry != null) {
          UnitSelectorPopup.Entries.Update(new[] { entry }, entry.UnitKey);
          SelectUnit(entry);
        }
      }
    }
    #endregion
  }
}
