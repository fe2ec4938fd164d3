/*
 * View models for list-based WPF controls: a plain list box, a generic master–detail list,
 * two-level snapshot and spectra databases, and a list of steps. In the database lists, each top
 * entry owns a child list of snapshot or spectrum entries. Items report a double-click by calling
 * their owning list's internal OnItemDoubleClicked, which raises that list's ItemDoubleClicked
 * event. Each step raises its Version when marked modified, and the steps list combines the items'
 * IsModified flags into its own. Every half second, an IntervalActionHelper re-runs the model
 * check on each step whose checked version is behind its current Version. Errors and warnings can
 * be stepped through in a cycle under a lock taken on the matching command object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings;
using IModelCheckableViewModel = CALREFEN.UI.WPF.IModelCheckableViewModel;
using Spectrum = CALREFEN.Common.Data.Spectrum;

namespace CALREFEN.UI.WPF.Base
{
    #region SimpleListBoxViewModel

    [DebuggerDisplay("Header = {Header} IsVisible = {IsVisible} Value = {Value}")]
    public class SimpleListBoxItemViewModel : ListItemViewModelBase<SimpleListBoxViewModel, SimpleListBoxItemViewModel>
    {
        /// <summary>
        /// Items start visible and enabled; the commands bind the inherited Select and
        /// ToggleSelection and the local LeftDoubleClick handler.
        /// </summary>
        public SimpleListBoxItemViewModel()
        {
            _isVisible = true;
            _isEnabled = true;
            SelectCommand = new RelayCommand(Select);
            ToggleSelectionCommand = new RelayCommand(ToggleSelection);
            LeftDoubleClickCommand = new RelayCommand(LeftDoubleClick);
        }

        LazyLocalizationString _header;
        public LazyLocalizationString Header
        {
            get { return _header; }
            set
            {
                // Assigning an equal header raises no PropertyChanged, so re-setting the same text
                // does not refresh bindings.
                if (value == _header) return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        private string _iconKey;
        public string IconKey
        {
            get { return _iconKey; }
            set
            {
                if (value == _iconKey) return;
                _iconKey = value;
                OnPropertyChanged(nameof(IconKey));
            }
        }

        private object _value;
        public object Value
        {
            get { return _value; }
            set
            {
                // Value is typed object, so == compares references: setting the int 5 twice boxes
                // two separate objects and raises PropertyChanged both times.
                if (value == _value) return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public RelayCommand SelectCommand { get; private set; }
        public RelayCommand ToggleSelectionCommand { get; private set; }

        /// <summary>
        /// Unlike the other commands, ClickCommand is not created in the constructor; it stays null
        /// until a caller assigns one, and assigning the same instance again is ignored by
        /// reference.
        /// </summary>
        private RelayCommand _clickCommand;
        public RelayCommand ClickCommand
        {
            get { return _clickCommand; }
            set
            {
                if (ReferenceEquals(value, _clickCommand)) return;
                _clickCommand = value;
                OnPropertyChanged(nameof(ClickCommand));
            }
        }

        /// <summary>
        /// Forwards to the owning list through the inherited List reference, so the double-click
        /// event is raised on the list rather than on the item.
        /// </summary>
        protected virtual void LeftDoubleClick()
        {
            List.OnItemDoubleClicked(this);
        }
    }

    /// <summary>
    /// List box view model with a single model-check result slot and an item double-click event
    /// that items raise through it.
    /// </summary>
    public class SimpleListBoxViewModel : ListViewModelBase<SimpleListBoxViewModel, SimpleListBoxItemViewModel>, IModelCheckableViewModel
    {
        private ModelCheckResultViewModel _modelCheckResult;
        public ModelCheckResultViewModel ModelCheckResult
        {
            get { return _modelCheckResult; }
            set
            {
                if (ReferenceEquals(value, _modelCheckResult))
                    return;
                _modelCheckResult = value;
                OnPropertyChanged(nameof(ModelCheckResult));
            }
        }

        /// <summary>
        /// Always yields exactly one element, even when ModelCheckResult is null; consumers such as
        /// StepsItemViewModel.GoToModelCheckResult skip null entries.
        /// </summary>
        public IEnumerable<ModelCheckResultViewModel> EnumerateModelCheckResults()
        {
            yield return ModelCheckResult;
        }

        #region Events
        public delegate void ItemDoubleClickedDelegate(SimpleListBoxItemViewModel item);

        public event ItemDoubleClickedDelegate ItemDoubleClicked;

        /// <summary>
        /// Internal so that only items in this assembly raise the event; the null-conditional
        /// invoke makes a double-click with no subscribers a no-op.
        /// </summary>
        internal void OnItemDoubleClicked(SimpleListBoxItemViewModel item)
        {
            ItemDoubleClicked?.Invoke(item);
        }
        #endregion

    }

    #endregion

    #region SimpleMasterDetailListViewModel

    /// <summary>
    /// Master–detail entry pairing a header with a details view model of the constrained type
    /// TDetails.
    /// </summary>
    public class SimpleMasterDetailListItemViewModel<TDetails> : ListItemViewModelBase<SimpleMasterDetailListViewModel<TDetails>, SimpleMasterDetailListItemViewModel<TDetails>> where TDetails : ViewModelBase
    {
        LazyLocalizationString _header;
        public LazyLocalizationString Header
        {
            get { return _header; }
            set
            {
                if (value == _header) return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        private TDetails _details;
        public TDetails Details
        {
            get { return _details; }
            set
            {
                if (value == _details) return;
                _details = value;
                OnPropertyChanged(nameof(Details));
            }
        }
    }

    /// <summary>
    /// Adds no members; it closes the generic list base over the matching item type so items and
    /// list can refer to each other.
    /// </summary>
    public class SimpleMasterDetailListViewModel<TDetails> : ListViewModelBase<SimpleMasterDetailListViewModel<TDetails>, SimpleMasterDetailListItemViewModel<TDetails>> where TDetails : ViewModelBase
    {
    }

    #endregion

    #region SnapshotDatabaseViewModel

    /// <summary>
    /// Top-level entry of the snapshot database; each entry creates its own SnapshotListViewModel
    /// in the constructor, so Snapshots is never null.
    /// </summary>
    public abstract class SnapshotDatabaseListItemViewModelBase : ListItemViewModelBase<SnapshotDatabaseListViewModel, SnapshotDatabaseListItemViewModelBase>
    {
        private LazyLocalizationString _header;
        private string _icon;

        public SnapshotListViewModel Snapshots { get; }

        public LazyLocalizationString Header
        {
            get { return _header; }
            set
            {
                if (value == _header) return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public string Icon
        {
            get { return _icon; }
            set
            {
                if (value == _icon) return;
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public RelayCommand SelectCommand { get; }

        protected SnapshotDatabaseListItemViewModelBase()
        {
            Snapshots = new SnapshotListViewModel();
            SelectCommand = new RelayCommand(Select);
        }
    }

    /// <summary>
    /// Builds the child list from the given snapshots; the header comes from a localization key and
    /// the icon from a resource key.
    /// </summary>
    public class SnapshotDatabaseListItemViewModel : SnapshotDatabaseListItemViewModelBase
    {
        public SnapshotDatabaseListItemViewModel(IEnumerable<Snapshot> snapshots)
        {
            Header = "OMS.GarmerioMonitor.EditSpectralEvaluationsDialog.SnapshotsTabLabel".ToLocalizableText();
            Icon = "SnapshotIcon";
            // The collection is replaced rather than filled, newest use first: snapshots last used
            // at 09:00, 11:00 and 10:00 are listed 11:00, 10:00, 09:00. A null sequence makes
            // OrderByDescending throw.
            Snapshots.Items = new UIObservableCollection<SnapshotListItemViewModel>(snapshots.OrderByDescending(x => x.LastTimeUsed).Select(x => new SnapshotListItemViewModel(x)));
        }
    }


    /// <summary>
    /// Starts with an empty collection so that entries can be added directly.
    /// </summary>
    public class SnapshotDatabaseListViewModel : ListViewModelBase<SnapshotDatabaseListViewModel, SnapshotDatabaseListItemViewModelBase>
    {
        public SnapshotDatabaseListViewModel()
        {
            Items = new UIObservableCollection<SnapshotDatabaseListItemViewModelBase>();
        }
    }

    /// <summary>
    /// Wraps one Snapshot; the display name is copied into Name once, at construction.
    /// </summary>
    public class SnapshotListItemViewModel : ListItemViewModelBase<SnapshotListViewModel, SnapshotListItemViewModel>
    {
        private LazyLocalizationString _name;
        public LazyLocalizationString Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Computed on each read from the snapshot's time stamp converted to local time; Snapshot
        /// is get-only, so no change notification is needed.
        /// </summary>
        public DateTime TimeStamp => Snapshot.Timestamp.ToLocalTime();

        public Snapshot Snapshot { get; }
        public RelayCommand SelectCommand { get; }

        /// <summary>
        /// Bound through LeftDoubleClickCommand in the constructor; raises the owning
        /// SnapshotListViewModel's ItemDoubleClicked event.
        /// </summary>
        protected virtual void LeftDoubleClick()
        {
            List.OnItemDoubleClicked(this);
        }

        public SnapshotListItemViewModel(Snapshot snapshot)
        {
            Snapshot = snapshot;
            Name = new LazyLocalizationString(Snapshot.DisplayName);
            SelectCommand = new RelayCommand(Select);
            LeftDoubleClickCommand = new RelayCommand(LeftDoubleClick);
        }
    }

    /// <summary>
    /// Editable list that starts with IsEditable false; adding an item is delegated to
    /// AddItemAction.
    /// </summary>
    public class SnapshotListViewModel : EditableListViewModelBase<SnapshotListViewModel, SnapshotListItemViewModel>
    {
        public Action AddItemAction { get; set; }

        public SnapshotListViewModel()
        {
            IsEditable = false;
        }

        /// <summary>
        /// With no AddItemAction assigned, the add request does nothing.
        /// </summary>
        protected override void AddItem()
        {
            AddItemAction?.Invoke();
        }

        #region Events

        public delegate void ItemDoubleClickedDelegate(SnapshotListItemViewModel item);

        public event ItemDoubleClickedDelegate ItemDoubleClicked;

        internal void OnItemDoubleClicked(SnapshotListItemViewModel item)
        {
            ItemDoubleClicked?.Invoke(item);
        }
        #endregion
    }

    /// <summary>
    /// Base for a preview of one snapshot; derived classes react to a new snapshot in
    /// OnSnapshotChanged.
    /// </summary>
    public abstract class SnapshotPreviewViewModelBase : ViewModelBase
    {
        private Snapshot _snapshot;
        public Snapshot Snapshot
        {
            get { return _snapshot; }
            set
            {
                if (value == _snapshot) return;
                _snapshot = value;
                // Runs before PropertyChanged is raised, so derived state is already updated when
                // listeners read Snapshot.
                OnSnapshotChanged();
                OnPropertyChanged(nameof(Snapshot));
            }
        }

        protected abstract void OnSnapshotChanged();

        protected SnapshotPreviewViewModelBase()
        {
        }
    }

    #endregion

    #region SpectraDatabase

    /// <summary>
    /// Top-level entry of the spectra database; it owns a SpectraSourceListViewModel of sources,
    /// and UpdateLock serialises refreshes of their time stamps.
    /// </summary>
    public abstract class SpectraDatabaseListItemViewModelBase : ListItemViewModelBase<SpectraDatabaseListViewModel,SpectraDatabaseListItemViewModelBase>
    {
        protected readonly object UpdateLock = new object();
        private LazyLocalizationString _header;
        private string _icon;

        public SpectraSourceListViewModel SpectraSources { get; }

        public LazyLocalizationString Header
        {
            get { return _header; }
            set
            {
                if (value == _header) return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public string Icon
        {
            get { return _icon; }
            set
            {
                if (value == _icon) return;
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public RelayCommand SelectCommand { get; }

        protected SpectraDatabaseListItemViewModelBase()
        {
            SpectraSources = new SpectraSourceListViewModel();
            SelectCommand = new RelayCommand(Select);
        }

        /// <summary>
        /// Rebuilds the displayed time stamp text of every source, so text built by
        /// ReferenceTimestampToText can be refreshed later; the lock keeps two calls from running
        /// at once.
        /// </summary>
        public void UpdateTimeStamps()
        {
            lock (UpdateLock)
            {
                SpectraSources.Items.ForEach(x => x.UpdateTimeStamp());
            }
        }
    }

    /// <summary>
    /// Spectra database entry built from stored snapshots, keeping those that hold a plain spectrum
    /// or a result whose id appears in the given results.
    /// </summary>
    public class SnapshotSpectraDatabaseListItemViewModel : SpectraDatabaseListItemViewModelBase
    {
        public IList<Snapshot> Snapshots { get; set; }
        public List<ResultDescription> Results { get; }

        public SnapshotSpectraDatabaseListItemViewModel(IList<Snapshot> snapshots, List<ResultDescription> results)
        {
#pragma warning disable 8618
            Snapshots = snapshots;
            Results = results;
            Header = "OMS.GarmerioMonitor.EditSpectralEvaluationsDialog.SnapshotsTabLabel".ToLocalizableText();
            Icon = "SnapshotIcon";
            // Result ids are collected once into a list; the filter below checks each snapshot
            // against it.
            var ids = results.Select(x => x.ResultID).ToList();
            // Because && binds tighter than ||, spectrum snapshots are always kept, and result
            // snapshots only when their id is listed: with ids {A}, a result A is kept, a result B
            // is dropped, and a spectrum is kept.
            SpectraSources.Items = new UIObservableCollection<SpectraSourceListItemViewModelBase>(snapshots
                .Where(x => x.Data is ISpectrumResult result && ids.Contains(result.GetResultOrEmptyId()) || x.Data is Spectrum)
                .OrderByDescending(x => x.LastTimeUsed)
                .Select(object (x) =>
                {
                    // The lambda returns object so that both item types fit one projection. Result
                    // data become result entries and spectra become spectrum entries, each with
                    // the snapshot as its source. Anything else yields null, which is filtered out
                    // before Cast restores the common base type.
                    switch (x.Data)
                    {
                        case ISpectrumResult spectraResult:
                            var resultItem = new ResultSpectraSourceListItemViewModel(spectraResult, new LazyLocalizationString(x.DisplayName), x);
                            // The initial name from DisplayName is replaced by the item's
                            // SaveNamePostFix, whose value is defined by
                            // ResultSpectraSourceListItemViewModel.
                            resultItem.Name = resultItem.SaveNamePostFix;
                            return resultItem;
                        case Spectrum spectrum:
                            return new SpectrumSpectraSourceListItemViewModel(spectrum, x.DisplayName, x);
                        default:
                            return null;
                    }
                })
                .Where(x => x != null)
                .Cast<SpectraSourceListItemViewModelBase>());
        }
#pragma warning restore 8618
    }

    /// <summary>
    /// Starts with an empty collection so that entries can be added directly.
    /// </summary>
    public class SpectraDatabaseListViewModel : ListViewModelBase<SpectraDatabaseListViewModel, SpectraDatabaseListItemViewModelBase>
    {
        public SpectraDatabaseListViewModel()
        {
            Items = new UIObservableCollection<SpectraDatabaseListItemViewModelBase>();
        }
    }

    /// <summary>
    /// Base of every spectra source entry: a name, a time stamp kept in UTC for comparisons, and
    /// display text derived from that time stamp.
    /// </summary>
    public abstract class SpectraSourceListItemViewModelBase : ListItemViewModelBase<SpectraSourceListViewModel, SpectraSourceListItemViewModelBase>
    {
        private LazyLocalizationString _name;
        private LazyLocalizationString _timeStamp;
        private DateTime _timeStampValue;

        public LazyLocalizationString Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public LazyLocalizationString TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                if (value == _timeStamp) return;
                _timeStamp = value;
                OnPropertyChanged(nameof(TimeStamp));
            }
        }

        /// <summary>
        /// Values whose DateTime kind is Unspecified are treated as local time by ToUniversalTime;
        /// the stored UTC value then rebuilds the TimeStamp text.
        /// </summary>
        public void SetTimeStamp(DateTime timeStamp)
        {
            _timeStampValue = timeStamp.ToUniversalTime();
            UpdateTimeStamp();
        }

        public DateTime RawTimeStamp => _timeStampValue;

        /// <summary>
        /// The text is the ReferenceTimestampToText output followed by the local time in
        /// parentheses; UpdateTimeStamps calls this again to refresh it.
        /// </summary>
        internal void UpdateTimeStamp()
        {
            TimeStamp = new LocalizableText(false, "{0} ({1})", DevicePropertiesViewModel.ReferenceTimestampToText(_timeStampValue).LocalizedValue, _timeStampValue.ToLocalTime());
        }

        public ICommand DeleteCommand { get; set; }

        /// <summary>
        /// Prefers the localization key of Name; otherwise it encodes the localized value when that
        /// is a LocalizableText, and yields null in any other case.
        /// </summary>
        public virtual string SourceId => Name.LocalizationString ?? (Name.LocalizedValue as LocalizableText)?.Encode();

        public abstract Spectrum Spectrum { get; }

        /// <summary>
        /// By default the source is the spectrum itself, and there is no result or save-name
        /// suffix; derived entries override these.
        /// </summary>
        public virtual object Source => Spectrum;
        public virtual ISpectrumResult SpectrumResult => null;
        public virtual LazyLocalizationString SaveNamePostFix => null;
        public RelayCommand SelectCommand { get; }

        /// <summary>
        /// SetTimeStamp runs here, so TimeStamp holds display text from construction onward.
        /// </summary>
        protected SpectraSourceListItemViewModelBase(string name, DateTime timeStamp)
        {
            Name = new LazyLocalizationString(name);
            SetTimeStamp(timeStamp);
            SelectCommand = new RelayCommand(Select);
            LeftDoubleClickCommand = new RelayCommand(LeftDoubleClick);
        }

        protected virtual void LeftDoubleClick()
        {
            List.OnItemDoubleClicked(this);
        }
    }

    /// <summary>
    /// Same pattern as SnapshotListViewModel: it starts non-editable, delegates AddItem to
    /// AddItemAction and relays item double-clicks as an event.
    /// </summary>
    public class SpectraSourceListViewModel : EditableListViewModelBase<SpectraSourceListViewModel, SpectraSourceListItemViewModelBase>
    {
        public Action AddItemAction { get; set; }

        public SpectraSourceListViewModel()
        {
            IsEditable = false;
        }

        protected override void AddItem()
        {
            AddItemAction?.Invoke();
        }

        #region Events
        public delegate void ItemDoubleClickedDelegate(SpectraSourceListItemViewModelBase item);

        public event ItemDoubleClickedDelegate ItemDoubleClicked;

        internal void OnItemDoubleClicked(SpectraSourceListItemViewModelBase item)
        {
            ItemDoubleClicked?.Invoke(item);
        }
        #endregion
    }

    /// <summary>
    /// Spectrum entry whose time stamp comes from the spectrum itself.
    /// </summary>
    public class SpectrumSpectraSourceListItemViewModel : SpectraSourceListItemViewModelBase
    {
        private readonly object _source;
        public override Spectrum Spectrum { get; }

        /// <summary>
        /// Returns the object passed as source when one was given, such as the snapshot in
        /// SnapshotSpectraDatabaseListItemViewModel, and otherwise the spectrum.
        /// </summary>
        public override object Source => _source ?? Spectrum;

        public SpectrumSpectraSourceListItemViewModel(Spectrum spectrum, string name, object source = null) : base(name,spectrum.TimeStamp)
        {
            Spectrum = spectrum;
            _source = source;
        }
    }

    #endregion

    #region StepsViewModel

    /// <summary>
    /// One step in a step list, tracking modification, visibility, enablement, and the errors and
    /// warnings found by its model check.
    /// </summary>
    public class StepsItemViewModel : ListItemViewModelBase<StepsViewModel,StepsItemViewModel>, ILocalizableViewModel
    {
        private string _iconKey;
        private LazyLocalizationString _header;
        private string _headerKey;

        private bool _isEnabled = true;
        private bool _isModified;
        private bool _isVisible = true;
        /// <summary>
        /// Starting at -1 while Version starts at 0 means the first PerformModelChecks pass checks
        /// every new step.
        /// </summary>
        internal int ModelCheckedVersion = -1;
        protected internal int Version;

        private ModelCheckResult[] _errors;
        private ModelCheckResult _currentError;

        private ModelCheckResult[] _warnings;
        private ModelCheckResult _currentWarning;

        public string IconKey
        {
            get { return _iconKey; }
            set
            {
                if (value == _iconKey) return;
                _iconKey = value;
                OnPropertyChanged(nameof(IconKey));
            }
        }

        public LazyLocalizationString Header
        {
            get { return _header; }
            set
            {
                if (value == _header) return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public string HeaderKey
        {
            get { return _headerKey; }
            set
            {
                if (value == _headerKey) return;
                _headerKey = value;
                OnPropertyChanged(nameof(HeaderKey));
                // Setting the key immediately re-derives Header from it through Localize.
                Localize();
            }
        }

        public bool IsModified
        {
            get { return _isModified; }
            private set
            {
                if (value == _isModified) return;
                _isModified = value;
                OnPropertyChanged(nameof(IsModified));
                // Tells the owning StepsViewModel to recompute its combined IsModified flag; a
                // step not yet in a list skips this.
                List?.UpdateIsModified();
            }
        }

        public virtual void SetIsModified()
        {
            // Version increases on every call, even when the step is already modified, so each
            // edit makes the background checker run the check again.
            Version++;
            IsModified = true;
        }

        public virtual void ClearIsModified()
        {
            // ModelCheckedVersion is left unchanged: a step checked at version 3 and then cleared
            // to 0 is checked again on the next pass, because 0 differs from 3.
            IsModified = false;
            Version = 0;
        }

        #region IsEnabled/IsVisible

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
                OnIsEnabledChanged();
            }
        }

        protected virtual void OnIsEnabledChanged()
        {
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                // The IsVisible hook runs before PropertyChanged, whereas the IsEnabled hook runs
                // after it.
                OnIsVisibleChanged();
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        protected virtual void OnIsVisibleChanged()
        {
        }

        #endregion

        #region Errors / Warnings and related

        /// <summary>
        /// The lock is taken on the same command object that GoToNextError locks, so replacing the
        /// array cannot interleave with navigation.
        /// </summary>
        public ModelCheckResult[] Errors
        {
            get { return _errors; }
            protected set
            {
                if (value == _errors)
                    return;
                // ReSharper disable once InconsistentlySynchronizedField
                lock (GoToNextErrorCommand)
                {
                    _errors = value;
                    OnPropertyChanged(nameof(Errors));
                    // The current error survives only if the new array contains an equal entry,
                    // which then becomes current: with E2 current and a new array [E1, E2'], where
                    // E2' equals E2, navigation continues from E2'. Otherwise it resets to null.
                    _currentError = ((Errors != null) && (_currentError != null) ? Errors.FirstOrDefault(x => x.Equals(_currentError)) : null);
                    // Refreshes the command so that bound controls re-query
                    // GoToNextErrorCanExecute after the array changes.
                    this.UpdateCommands(GoToNextErrorCommand);
                }
            }
        }

        public ModelCheckResult[] Warnings
        {
            get { return _warnings; }
            protected set
            {
                if (value == _warnings)
                    return;
                // ReSharper disable once InconsistentlySynchronizedField
                lock (GoToNextWarningCommand)
                {
                    _warnings = value;
                    OnPropertyChanged(nameof(Warnings));
                    // Same rule as for errors: the current warning is kept only if an equal entry
                    // exists in the new array.
                    _currentWarning = ((Warnings != null) && (_currentWarning != null) ? Warnings.FirstOrDefault(x => x.Equals(_currentWarning)) : null);
                    this.UpdateCommands(GoToNextWarningCommand);
                }
            }
        }

        public ICommand GoToNextErrorCommand { get;  }

        private void GoToNextError()
        {
            // ReSharper disable once InconsistentlySynchronizedField
            lock (GoToNextErrorCommand)
            {
                if ((Errors == null) || (Errors.Length == 0))
                    return;
                // When the step is selected or nothing is current, navigation moves to the entry
                // after the current one and wraps. With 3 errors and the current at index 2,
                // (2+1)%3 = 0. IndexOf returns -1 for a null or missing current, so Max gives 0.
                // An unselected step with a current error starts again at 0.
                var nextIndex = (IsSelected || (_currentError == null)) ? System.Math.Max(0, Array.IndexOf(Errors, _currentError) + 1) % Errors.Length : 0;
                // The step is selected before the result is activated, and the chosen error is
                // stored as current in the same statement.
                IsSelected = true;
                GoToModelCheckResult(_currentError = Errors[nextIndex]);
            }
        }

        private bool GoToNextErrorCanExecute()
        {
            // An empty array still enables the command; GoToNextError then returns without doing
            // anything.
            return Errors != null;
        }

        public ICommand GoToNextWarningCommand { get; private set; }

        private void GoToNextWarning()
        {
            // ReSharper disable once InconsistentlySynchronizedField
            lock (GoToNextWarningCommand)
            {
                if ((Warnings == null) || (Warnings.Length == 0))
                    return;
                // Same cycling rule as for errors: it continues after the current warning when
                // selected, and otherwise restarts at index 0.
                var nextIndex = (IsSelected || (_currentWarning == null)) ? System.Math.Max(0, Array.IndexOf(Warnings, _currentWarning) + 1) % Warnings.Length : 0;
                IsSelected = true;
                GoToModelCheckResult(_currentWarning = Warnings[nextIndex]);
            }
        }

        private bool GoToNextWarningCanExecute()
        {
            return Warnings != null;
        }

        public ICommand SelectCommand { get; private set; }
        #endregion

        public StepsItemViewModel()
        {
            SelectCommand =  new RelayCommand(Select);
            GoToNextErrorCommand = new RelayCommand(GoToNextError, GoToNextErrorCanExecute);
            GoToNextWarningCommand = new RelayCommand(GoToNextWarning, GoToNextWarningCanExecute);
        }

        public virtual void PerformModelCheck()
        {
        }

        public virtual void GoToModelCheckResult(ModelCheckResult checkResult)
        {
            // Searches the referenced view models depth first for model-check results whose Model
            // equals the given result and activates only the first match; if nothing matches, it
            // does nothing.
            EnumerateReferencedViewModelsDepthFirst().OfType<IModelCheckableViewModel>().SelectMany(x => x.EnumerateModelCheckResults()).FirstOrDefault(x => ((x != null) && x.Model.Equals(checkResult)))?.Activate();
        }

        public void Localize()
        {
            // With an empty key, any Header assigned directly is left untouched.
            if (!string.IsNullOrEmpty(HeaderKey))
            {
                Header = HeaderKey.ToLocalizableText();
            }
        }
    }

    #endregion

    #region StepsViewModel

    /// <summary>
    /// List of steps that combines its items' modified flags and runs their model checks in the
    /// background.
    /// </summary>
    public class StepsViewModel : ListViewModelBase<StepsViewModel,StepsItemViewModel>
    {
        private bool _isModified;

        public IntervalActionHelper BackgroundModelChecker { get; private set; }

        public event EventHandler IsModifiedChanged;

        public bool IsModified
        {
            get { return _isModified; }
            private set
            {
                if (value == _isModified) return;
                _isModified = value;
                OnPropertyChanged(nameof(IsModified));
                InvokeIsModifiedChanged();
            }
        }

        public void ClearIsModified()
        {
            // Each item's ClearIsModified goes through its IsModified setter, which calls
            // UpdateIsModified, so the list flag falls to false once the last modified item is
            // cleared.
            foreach (var item in Items)
            {
                item.ClearIsModified();
            }
        }

        public void UpdateIsModified()
        {
            // False when Items is null or no step is modified; the setter raises IsModifiedChanged
            // only on an actual change.
            IsModified = Items != null && Items.Any(x => x.IsModified);
        }

        private void InvokeIsModifiedChanged()
        {
            IsModifiedChanged?.Invoke(this, EventArgs.Empty);
        }

        public StepsViewModel()
        {
            // Calls PerformModelChecks at half-second intervals through the helper.
            BackgroundModelChecker = new IntervalActionHelper(TimeSpan.FromSeconds(0.5), PerformModelChecks);
        }

        public void PerformModelChecks()
        {
            try
            {
                if (Items == null)
                    return;
                // Only steps whose Version moved since their last check are checked again, so an
                // unchanged step costs nothing per pass.
                foreach (var step in Items.Where(x => x.ModelCheckedVersion != x.Version))
                {
                    // Version is captured before the check runs. If an edit during the check
                    // raises Version from 4 to 5, ModelCheckedVersion is still stored as 4, and
                    // the next pass checks again.
                    var checkedVersion = step.Version;
                    step.PerformModelCheck();
                    step.ModelCheckedVersion = checkedVersion;
                }
                // Raised after every completed pass, even when no step needed checking; a null
                // Items or an exception ends the pass without raising it.
                ModelChecksPerformed?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // A failing check is written to the shared error log instead of propagating to
                // whoever invoked the pass.
                ErrorLogViewModel.Instance.AddError("PerformModelChecks failed.", ex);
            }
        }

        public event EventHandler ModelChecksPerformed;
    }

    #endregion
}
