/*
 * Wraps one history overview entry for the unit selector list. The header is the unit name, and
 * the sub-header combines the age of the last reference, the count, the process controller, the
 * profile, the serial and the key. A severity is derived from the worst latest tolerance level,
 * and a click passes the entry to the callback supplied by the list.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Constants;
using CALREFEN.Referencing;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory {
  public class ReferenceHistoryUnitEntryListItemViewModel : ListItemViewModelBase<ReferenceHistoryUnitEntryListViewModel, ReferenceHistoryUnitEntryListItemViewModel> {
    private LazyLocalizationString _subHeader;

    public ReferenceHistoryUnitEntryListItemViewModel(ReferenceMeasurementsInfo model, System.Action<ReferenceMeasurementsInfo> onClick) {
      Model = model;
      // A null unit name is shown as an empty header.
      Header = Model.MeasurementUnitName ?? "";
      UpdateSubHeader();

      // High maps to Error, Low to Warning, and any other level to Info.
      Error = Model.WorstLatestToleranceLevel == ToleranceLevel.High
          ? LogLevel.Error
          : (Model.WorstLatestToleranceLevel == ToleranceLevel.Low
              ? LogLevel.Warning
              : LogLevel.Info);

      ClickCommand = new RelayCommand(() => onClick(Model));
    }

    internal ReferenceMeasurementsInfo Model { get; }

    public string Header { get; }

    public bool IsVisible => true;

    public LazyLocalizationString SubHeader {
      get => _subHeader;
      private set {
        if(value == _subHeader) return;
        _subHeader = value;
        OnPropertyChanged();
      }
    }
    /// <summary>
    /// Rebuilds the whole text so the age placeholder is recomputed; it is called again through
    /// UpdateAgeDisplays on each page Update while the popup is visible.
    /// </summary>
    internal void UpdateSubHeader() =>
      SubHeader = new LocalizableText("ReferenceHistory_SelectUnit_SubHeader {0:AgeOfLast}{1:Count}{2:Group}{3:ProfileName}{4:DeviceSerial}{5:UnitKey}",
        DeviceSettings.DevicePropertiesViewModel.ReferenceTimestampToText(Model.LastTimestamp).ToString(), Model.Count, Model.ProcessControllerName, Model.ProfileName.LocalizeIfIsEncodedLocalizableText(), Model.DeviceSerial, Model.UnitKey);

    public LogLevel Error { get; }

    public bool HasErrorsOrWarnings => Error > LogLevel.Info;

    public RelayCommand ClickCommand { get; }
  }
}
