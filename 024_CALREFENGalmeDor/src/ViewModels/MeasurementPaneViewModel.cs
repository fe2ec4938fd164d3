/*
 * Backs a measurement pane that builds its child view models from the current equipment. It
 * exposes commands to initialise or deinitialise the equipment, to read once, to write digital
 * outputs, to start or stop streaming, to run internal or external referencing, and to load, save
 * or reset spectral units. Four busy flags (_isInitializing, _isReading, _isWriting, _isRunning)
 * gate every can-execute check. Each command sets its flag before working, clears it in a finally
 * block and calls UpdateCommands. Init must succeed first, because it creates the referencing
 * service and switches IsInitialized, which the other device commands require. Spectra from reads
 * and streams go to an auto-save queue that OnLoaded creates and OnCleanup checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Exceptions;
using CALREFEN.GalmeDor.Base;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Process.Referencing;
using CALREFEN.Toolkit.Services;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.Measurement;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.GalmeDor.ViewModels;

public partial class MeasurementPaneViewModel : MainPaneViewModel
{
    #region Fields

    /// <summary>
    /// Created only on the successful init path of Init, and disposed and set to null on deinit or
    /// when init fails. While it is null, AnyInternalReferencableOnline and
    /// AnyExternalReferencableOnline both return false.
    /// </summary>
    private IReferencingService _referencingService;
    private MeasurementConfigurationTreeViewModel _measurementConfigurationTree;
    private MeasurementDigitalChannelListViewModel _digitalChannelList;
    private MeasurementNumericalChannelListViewModel _numericalChannelList;
    private MeasurementSystemStatusChannelListViewModel _systemStatusChannelList;
    private UIObservableCollection<AxisControlViewModel> _axisControls;
    /// <summary>
    /// True only while Init runs. Read, Write, Start and both referencing checks refuse to execute
    /// while it is set.
    /// </summary>
    private bool _isInitializing;
    private PropertyChangedReactor<bool> _isInitializedChangedReactor;
    /// <summary>
    /// Also set by StartReferencing, so a reference measurement blocks the same commands that a
    /// read does.
    /// </summary>
    private bool _isReading;
    private bool _isWriting;
    /// <summary>
    /// Backing field of IsRunning. Assign it through the property so that commands, online toggling
    /// and grid editability follow.
    /// </summary>
    private bool _isRunning;
    /// <summary>
    /// Mirrors MeasurementConfigurationTree.Items into result list items, one per tree item. Color
    /// is bound two-way and the tree's IsDisplayed feeds the result's IsVisible. Its Collection
    /// becomes MeasurementResultList.Items.
    /// </summary>
    private ElementTransformer<MeasurementConfigurationTreeItemViewModel, MeasurementResultListItemViewModel> _configToResultTransformer;
    /// <summary>
    /// Created with this pane only when a configuration tree exists; null otherwise.
    /// </summary>
    private SpectraAdapter _spectraAdapter;
    /// <summary>
    /// Both bindings write to the same PropertyGrid.Provider target. One takes it from the selected
    /// tree item and the other from the selected digital channel.
    /// </summary>
    private readonly PropertyBinding[] _bindings;
    /// <summary>
    /// Created and started in OnLoaded. Read, streaming data events and stopping a stream all
    /// enqueue into it.
    /// </summary>
    private OMCSpectrumAutoSaveQueue _omcSpectrumAutoSaveQueue;

    #endregion

    #region Constructors

    /// <summary>
    /// Child view models are created first because OnEquipmentChanged assigns
    /// MeasurementResultList.Items and the IsRunning setter touches PropertyGrid.
    /// </summary>
    public MeasurementPaneViewModel(MainViewModel mainViewModel) : base(mainViewModel)
    {
        Spectra = new SpectrumChartViewModel { ShowLegend = false };
        PropertyGrid = new PropertyGridViewModel();
        MeasurementResultList = new MeasurementResultListViewModel();
        AutoSaveSpectraConfigurationDialog = new AutoSaveSpectraConfigurationDialogViewModel(mainViewModel);
        // Builds the tree, channel lists, result transformer and axis controls for the equipment
        // that is already present. It runs before the bindings so that their source paths exist.
        OnEquipmentChanged(null, Main.Equipment);

        _bindings = new PropertyBinding[]
        {
            new PropertyBinding(this, "MeasurementConfigurationTree.SelectedItem.Composable.MeasurementParametersProvider", PropertyGrid, "Provider", BindingMode.OneWay), //localization done
            new PropertyBinding(this, "DigitalChannelList.SelectedItem.DigitalChannel.Composable.MeasurementParametersProvider", PropertyGrid, "Provider", BindingMode.OneWay) //localization done
        };

        // Exceptions from the async commands are routed to the error log through MayAddError.
        InitCommand = new AsyncCommandSimple(Init, InitCanExecute, ErrorLogViewModel.Instance.MayAddError);
        ReadCommand = new AsyncCommandSimple(Read, ReadCanExecute, ErrorLogViewModel.Instance.MayAddError);
        WriteCommand = new AsyncCommandSimple(Write, WriteCanExecute, ErrorLogViewModel.Instance.MayAddError);
        StartCommand = new AsyncCommandSimple(Start, StartCanExecute, ErrorLogViewModel.Instance.MayAddError);
        // Referencing uses relay commands; the long work runs inside the busy dialog opened by
        // StartReferencing.
        ReferenceInternalCommand = new RelayCommand(ReferenceInternal, CanReferenceInternal);
        ReferenceExternalCommand = new RelayCommand(ReferenceExternal, CanReferenceExternal);
        // The bool argument passed here does not affect the result of either check.
        LoadReferencesCommand = new AsyncCommandSimple(LoadReferences, p => CanLoadReferences(true));
        SaveReferencesCommand = new AsyncCommandSimple(SaveReferences, p => CanSaveReferences(true));
        ResetConnectionCommand = new AsyncCommandSimple(ResetConnections, p => CanResetConnections());

        // Runs on every change of the equipment's IsInitialized. Streaming state is cleared, and
        // channel polling and writing follow the new value. Axis controls get the new value too.
        // The system status list only has writing toggled.
        _isInitializedChangedReactor = new PropertyChangedReactor<bool>(this, "Main.Equipment.IsInitialized", (r, oldValue, newValue) =>
        {
            // Going through the setter also re-enables online toggling and grid editing.
            IsRunning = false;

            if (DigitalChannelList != null)
            {
                DigitalChannelList.IsPollingEnabled = DigitalChannelList.IsWritingEnabled = newValue;
            }

            if (NumericalChannelList != null)
            {
                NumericalChannelList.IsPollingEnabled = NumericalChannelList.IsWritingEnabled = newValue;
            }

            if (SystemStatusChannelList != null)
            {
                SystemStatusChannelList.IsWritingEnabled = newValue;
            }

            if (AxisControls is not null)
            {
                foreach (var axisControl in AxisControls)
                {
                    axisControl.IsInitialized = newValue;
                }
            }

            UpdateCommands();
        });
    }

    #endregion

    #region Properties

    public MeasurementConfigurationTreeViewModel MeasurementConfigurationTree
    {
        get { return _measurementConfigurationTree; }
        private set
        {
            if (value == _measurementConfigurationTree) return;
            _measurementConfigurationTree = value;
            OnPropertyChanged(nameof(MeasurementConfigurationTree));
        }
    }

    public MeasurementDigitalChannelListViewModel DigitalChannelList
    {
        get { return _digitalChannelList; }
        // Polling on the outgoing list is turned off before the list is replaced, so a list
        // dropped by OnEquipmentChanged does not keep polling.
        set
        {
            if (value == _digitalChannelList) return;
            if (_digitalChannelList != null)
            {
                _digitalChannelList.IsPollingEnabled = false;
            }

            _digitalChannelList = value;
            OnPropertyChanged(nameof(DigitalChannelList));
        }
    }

    public MeasurementNumericalChannelListViewModel NumericalChannelList
    {
        get { return _numericalChannelList; }
        // Same hand-over rule as DigitalChannelList: the replaced list stops polling.
        set
        {
            if (value == _numericalChannelList) return;
            if (_numericalChannelList != null)
            {
                _numericalChannelList.IsPollingEnabled = false;
            }

            _numericalChannelList = value;
            OnPropertyChanged(nameof(NumericalChannelList));
        }
    }

    public MeasurementSystemStatusChannelListViewModel SystemStatusChannelList
    {
        get { return _systemStatusChannelList; }
        set
        {
            if (value == _systemStatusChannelList) return;
            _systemStatusChannelList = value;
            OnPropertyChanged(nameof(SystemStatusChannelList));
        }
    }

    /// <summary>
    /// The instance is fixed; only its Items are swapped when the equipment changes.
    /// </summary>
    public MeasurementResultListViewModel MeasurementResultList { get; }

    /// <summary>
    /// Replaced as a whole by UpdateAxisControls rather than edited in place.
    /// </summary>
    public UIObservableCollection<AxisControlViewModel> AxisControls
    {
        get { return _axisControls; }
        private set
        {
            if (value == _axisControls) return;
            _axisControls = value;
            OnPropertyChanged(nameof(AxisControls));
        }
    }

    public SpectrumChartViewModel Spectra { get; }

    public PropertyGridViewModel PropertyGrid { get; }

    public AutoSaveSpectraConfigurationDialogViewModel AutoSaveSpectraConfigurationDialog { get; }

    #endregion

    #region Commands

    #region InitCommand

    public ICommand InitCommand { get; }

    /// <summary>
    /// Toggles the equipment: if it is initialised it is deinitialised, otherwise it is initialised
    /// and the referencing infrastructure is built.
    /// </summary>
    private void Init()
    {
        // Writing is disabled and commands refreshed before the long equipment call, so the UI
        // cannot write while the state changes.
        _isInitializing = true;
        if (DigitalChannelList != null)
            DigitalChannelList.IsWritingEnabled = false;
        if (NumericalChannelList != null)
            NumericalChannelList.IsWritingEnabled = false;
        if (SystemStatusChannelList != null)
            SystemStatusChannelList.IsWritingEnabled = false;
        UpdateCommands();
        try
        {
            if (Main.Equipment.IsInitialized)
            {
                // Lamp handlers are removed after DeInit so units stop raising the blocking lamp
                // dialog. The referencing and history services created on the init path are then
                // torn down.
                Main.Equipment.DeInit();
                foreach (var mu in MeasurementConfigurationTree.Items)
                {
                    if (mu.Composable.AsMeasurementUnit?.MeasurementUnit is ISpectralMeasurementUnit devmu)
                        devmu.RemoveManualLampStateChangedHandler(OnManualLampStateChanged);
                }

                _referencingService.Dispose();
                _referencingService = null;
                DeInitReferenceHistoryService();
            }
            else
            {
                try
                {
                    // Lamp handlers are attached only after Init has succeeded on the equipment.
                    Main.Equipment.Init();
                    foreach (var mu in MeasurementConfigurationTree.Items)
                    {
                        if (mu.Composable.AsMeasurementUnit?.MeasurementUnit is ISpectralMeasurementUnit devmu)
                            devmu.AddManualLampStateChangedHandler(OnManualLampStateChanged);
                    }

                    // A deferred query: it yields the measurement unit of each tree item that has
                    // one, and each consumer below enumerates it again.
                    var munits = MeasurementConfigurationTree.Items
                                                             .Select(x => x.Composable.AsMeasurementUnit?.MeasurementUnit)
                                                             .Where(x => x != null);
                    var pathName = Path.Combine(FileSystemUtility.CalraLinAppDataFolder, "OMC");
                    var inputRequestManager = ServiceLocator.Get<IInputRequestManager>();
                    // Registers a history service stored under the app data folder, with every
                    // unit paired to the same name "ReferencingService" that is passed to the
                    // referencing service.
                    ServiceLocator.Add(new DatabaseReferenceHistoryService(pathName,
                                                                            munits.Select(x => ("ReferencingService", x as IMeasurementUnit))
                                                                                  .ToList()),
                                                                            true);
                    _referencingService =
                        new ToolkitReferencingService("ReferencingService", munits, null,
                            inputRequestManager);
                    _referencingService.Init();
                }
                catch (Exception)
                {
                    Main.Equipment.ForceDeInit();
                    ClearLampStateChangedHandlers();
                    _referencingService?.Dispose();
                    _referencingService = null;
                    DeInitReferenceHistoryService();
                    throw;
                }
            }

            // Refreshes system status after either direction of the toggle.
            SystemStatusChannelList?.Update();
        }
        finally
        {
            // Runs even when init or deinit throws. Writing on the channel lists is not re-enabled
            // here; the IsInitialized reactor in the constructor sets it to the new state.
            _isInitializing = false;
            UpdateCommands();
        }

        // Removes the optional history service from the locator before disposing it; nothing is
        // done when none is registered.
        void DeInitReferenceHistoryService()
        {
            var historyService = ServiceLocator.TryGet<IReferenceHistoryServiceV2>();
            if (historyService != null)
            {
                ServiceLocator.Remove(historyService);
                ((IDisposable)historyService).Dispose();
            }
        }
    }

    /// <summary>
    /// Shows an OK dialog and blocks the thread that raised the event until the button sets the
    /// wait handle. The unit therefore cannot continue until the operator confirms. Texts supplied
    /// by the event win; otherwise localized keys are chosen by e.On, and the message is formatted
    /// with the sender's name (empty when the sender is not an IComposable).
    /// </summary>
    private void OnManualLampStateChanged(object sender, ManualLampStateChangedEventArgs e)
    {
        var wait = new ManualResetEvent(false);
        Action cancelAction = () => wait.Set();
        var name = (sender as IComposable)?.Name ?? string.Empty;
        var caption = e.LocalizedCaption ?? (e.On ? "ManualLampStateOnDialogTitle".Localize() : "ManualLampStateOffDialogTitle".Localize());
        var message = e.LocalizedMessage ?? string.Format((e.On ? "ManualLampStateOnDialogMessage" : "ManualLampStateOffDialogMessage").Localize(), name);
        Main.MessageDialogHost.ShowDialog(
            MessageDialogStyle.OK,
            caption,
            message,
            new MessageDialogButtonViewModel(
                "OK".Localize(),
                cancelAction,
                true,
                isCancel: true
            ));

        wait.WaitOne();
    }
    /// <summary>
    /// Null-tolerant form of the handler removal, used on the init failure path where the tree may
    /// be missing.
    /// </summary>
    private void ClearLampStateChangedHandlers()
    {
        if (MeasurementConfigurationTree?.Items == null) return;
        foreach (var mu in MeasurementConfigurationTree.Items)
        {
            if (mu.Composable.AsMeasurementUnit?.MeasurementUnit is ISpectralMeasurementUnit devmu)
                devmu.RemoveManualLampStateChangedHandler(OnManualLampStateChanged);
        }
    }
    /// <summary>
    /// Allowed only outside read-only mode and with equipment present. It is always allowed when
    /// uninitialised. When initialised (a deinit), it is refused while reading, writing or running;
    /// for example, with _isRunning true the result is false.
    /// </summary>
    private bool InitCanExecute(object parameter)
    {
        var equipment = Main.Equipment;
        return !Main.IsReadOnlyMode && equipment != null
                                    && (!equipment.IsInitialized || (equipment.IsInitialized && !(_isReading || _isWriting || _isRunning)));
    }
    #endregion

    #region ReadCommand

    public ICommand ReadCommand { get; }

    /// <summary>
    /// Performs a one-shot read of every online, enabled tree item, running items in parallel on
    /// pool threads and waiting for all of them.
    /// </summary>
    private void Read()
    {
        _isReading = true;
        UpdateCommands();
        // Online toggling and parameter editing are locked so the set of items and their
        // parameters stay fixed during the read.
        MeasurementConfigurationTree.IsOnlineTogglingEnabled = false;
        PropertyGrid.IsEditable = false;
        try
        {
            var tasks = new List<Task>();
            foreach (var item in MeasurementConfigurationTree.Items.Where(i => i.IsOnline && i.IsEnabled))
            {
                // An item exposing a channel is treated as a channel even if it also exposes a
                // unit.
                if (item.Composable.AsMeasurementChannel != null)
                {
                    var channel = item.Composable.AsMeasurementChannel;
                    tasks.Add(Task.Run(() =>
                    {
                        channel.ReadCount = 0; // Reset read counter for one time read.
                        channel.ApplyParameters();
                        channel.Read();
                    }));
                }
                else if (item.Composable.AsMeasurementUnit != null)
                {
                    var unit = item.Composable.AsMeasurementUnit;
                    tasks.Add(Task.Run(() =>
                    {
                        unit.ReadCount = 0; // Reset read counter for one time read.
                        // Read mode here is single read, in contrast with ReadMode.ReadStream used
                        // by Start.
                        unit.ApplyParameters(ReadMode.Read);
                        unit.Read();
                        switch (unit.MeasurementUnit)
                        {
                            // The last scan of a spectral unit is queued only when auto-save is
                            // enabled and OnLoaded managed to start the queue (CanAutoSave).
                            case ISpectralMeasurementUnit spectralMU
                                when AutoSaveSpectraConfigurationDialog.IsAutoSaveEnabled
                                     && AutoSaveSpectraConfigurationDialog.CanAutoSave:
                                _omcSpectrumAutoSaveQueue.Enqueue(new QueueItem(new SpectrumAutoSaveQueueObject
                                {
                                    Unit = spectralMU,
                                    SpectralChannelData = unit.LastData.GetSpectralChannelDataArray(),
                                    AutoSaveDirectory = AutoSaveSpectraConfigurationDialog.AutoSaveDirectory,
                                    CloseAfterSave = true,
                                }));
                                break;
                        }
                    }));
                }
            }

            // Blocks until every read finishes. A failing task surfaces as an AggregateException
            // to the command's error handler after the finally block restores the flags.
            Task.WaitAll(tasks.ToArray());
        }
        finally
        {
            _isReading = false;
            UpdateCommands();
            MeasurementConfigurationTree.IsOnlineTogglingEnabled = true;
            PropertyGrid.IsEditable = true;
        }
    }

    /// <summary>
    /// Requires initialised equipment, no operation in progress and at least one online, enabled
    /// channel or unit.
    /// </summary>
    private bool ReadCanExecute(object parameter)
    {
        var equipment = Main.Equipment;
        return equipment != null && (equipment.IsInitialized && !_isInitializing && !_isReading && !_isWriting
                                                             && !_isRunning && AnyReadableOnline());
    }

    #endregion

    #region WriteCommand

    public ICommand WriteCommand { get; }

    /// <summary>
    /// Writes digital outputs sequentially: for each online, enabled, writable channel that is
    /// digital, the bit states shown in its result list item are sent. Writable non-digital
    /// channels are passed over.
    /// </summary>
    private void Write()
    {
        _isWriting = true; UpdateCommands();
        MeasurementConfigurationTree.IsOnlineTogglingEnabled = false;
        try
        {
            foreach (var item in MeasurementConfigurationTree.Items.Where(i => i.IsOnline && i.IsEnabled && i.Composable.AsMeasurementChannel != null && i.Composable.AsMeasurementChannel.IsWritable))
            {
                if (item.Composable.AsDigitalChannel != null)
                {
                    // Single throws unless exactly one result item wraps this composable. The
                    // transformer creates one result item per tree item.
                    var resultListItem = MeasurementResultList.Items.Single(li => li.Composable == item.Composable);
                    item.Composable.AsDigitalChannel.ApplyParameters();
                    // The bit array follows the order of BitStates in the item's digital details;
                    // the cast throws if the details are of another type.
                    item.Composable.AsDigitalChannel.Write(new DigitalArgument(
                        ((MeasurementResultListItemDetailsDigitalChannelViewModel) resultListItem.Details).BitStates.Select(s => s.On).ToArray()));
                }
            }
        }
        finally
        {
            _isWriting = false;
            UpdateCommands();
            MeasurementConfigurationTree.IsOnlineTogglingEnabled = true;
        }
    }

    /// <summary>
    /// Same gate as ReadCanExecute, but it needs a writable channel online instead of any readable
    /// item.
    /// </summary>
    private bool WriteCanExecute(object parameter)
    {
        var equipment = Main.Equipment;
        return equipment != null && (equipment.IsInitialized && !_isInitializing && !_isReading && !_isWriting
                                                             && !_isRunning && AnyWritableOnline());
    }


    #endregion

    #region StartCommand

    public ICommand StartCommand { get; }

    /// <summary>
    /// Toggles streaming. Starting applies parameters to every online, enabled item and starts
    /// streams on units; stopping stops those units and queues a closing auto-save item for
    /// spectral ones.
    /// </summary>
    private void Start()
    {
        var newIsRunning = !IsRunning;
        var tasks = new List<Task>();

        if (newIsRunning)
        {
            // Set before the tasks run, so commands and the grid lock at once. When stopping,
            // IsRunning only becomes false after all tasks complete.
            IsRunning = true;
            foreach (var item in MeasurementConfigurationTree.Items.Where(i => i.IsOnline && i.IsEnabled))
            {
                var measurementChannel = item.Composable.AsMeasurementChannel;
                var measurementUnit = item.Composable.AsMeasurementUnit;
                // Channels only get their parameters applied; only units stream and receive data
                // and error handlers.
                if (measurementChannel != null)
                    tasks.Add(Task.Run(() =>
                    {
                        measurementChannel.ReadCount = 0;
                        measurementChannel.ApplyParameters();
                    }));
                else if (measurementUnit != null)
                    tasks.Add(Task.Run(() =>
                    {
                        measurementUnit.ReadCount = 0;
                        measurementUnit.ApplyParameters(ReadMode.ReadStream);
                        // Handlers are attached before the stream starts so scans raised right
                        // away reach MeasurementUnitDataReadEvent.
                        measurementUnit.DataReadEvent += MeasurementUnitDataReadEvent;
                        measurementUnit.ErrorEvent += UnitErrorEvent;
                        measurementUnit.StartReadingStream();
                    }));
            }
        }
        else
        {
            // Online toggling is disabled while running, so this filter matches the items that
            // were started.
            foreach (var item in MeasurementConfigurationTree.Items.Where(i => i.IsOnline && i.IsEnabled))
            {
                var measurementUnit = item.Composable.AsMeasurementUnit;
                if (measurementUnit != null)
                    tasks.Add(Task.Run(() =>
                    {
                        measurementUnit.StopReading();
                        measurementUnit.DataReadEvent -= MeasurementUnitDataReadEvent;
                        measurementUnit.ErrorEvent -= UnitErrorEvent;
                        // A data-less item with CloseAfterSave set is queued for each spectral
                        // unit, whether or not auto-save is enabled.
                        if (measurementUnit.MeasurementUnit is ISpectralMeasurementUnit spectralMU)
                        {
                            _omcSpectrumAutoSaveQueue.Enqueue(new QueueItem(new SpectrumAutoSaveQueueObject
                            {
                                Unit = spectralMU,
                                CloseAfterSave = true,
                            }));
                        }
                    }));
            }
        }
        // If any task throws, WaitAll rethrows and the next line is skipped, so IsRunning keeps
        // the value it had before (true after a failed start).
        Task.WaitAll(tasks.ToArray());
        IsRunning = newIsRunning;
    }

    /// <summary>
    /// Streaming errors are logged rather than thrown, since they arrive through the unit's event.
    /// </summary>
    private void UnitErrorEvent(ObservableMeasurementUnit sender, DataServiceException error)
    {
        ErrorLogViewModel.Instance.AddError(null, error);
    }

    /// <summary>
    /// Called for each scan while streaming. It queues the scan's spectral data only for spectral
    /// units and only when auto-save is enabled. Unlike Read, it does not check CanAutoSave.
    /// </summary>
    private void MeasurementUnitDataReadEvent(ObservableMeasurementUnit sender, ChannelScan data)
    {
        if (sender.MeasurementUnit is ISpectralMeasurementUnit muis && AutoSaveSpectraConfigurationDialog.IsAutoSaveEnabled)
        {
            var autoSaveData = new SpectrumAutoSaveQueueObject
            {
                AutoSaveDirectory = AutoSaveSpectraConfigurationDialog.AutoSaveDirectory,
                SpectralChannelData = data.GetSpectralChannelDataArray(),
                Unit = muis,
            };
            _omcSpectrumAutoSaveQueue.Enqueue(new QueueItem(autoSaveData));
        }
    }

    /// <summary>
    /// While running it is always executable so the same command can stop the stream. To start, it
    /// needs initialised equipment, no other operation and something readable online.
    /// </summary>
    private bool StartCanExecute(object parameter)
    {
        var equipment = Main.Equipment;
        return equipment != null && (IsRunning || (equipment.IsInitialized && !_isInitializing && !_isReading && !_isWriting
                                     && AnyReadableOnline()));
    }

    public bool IsRunning
    {
        get { return _isRunning; }
        private set
        {
            if (value == _isRunning) return;
            _isRunning = value;
            OnPropertyChanged(nameof(IsRunning));
            // Commands, online toggling and grid editability are all derived from the new running
            // state here, so every change of IsRunning keeps them consistent.
            UpdateCommands();
            if (MeasurementConfigurationTree != null) MeasurementConfigurationTree.IsOnlineTogglingEnabled = !IsRunning;
            PropertyGrid.IsEditable = !_isRunning;
        }
    }

    #endregion

    #region ReferenceInternalCommand

    public ICommand ReferenceInternalCommand { get; }

    /// <summary>
    /// Marks the pane as reading and locks toggling and editing. The busy dialog then runs
    /// ExecuteReference, with CancelReferencing as its cancel action; the finally block of
    /// ExecuteReference releases the locks.
    /// </summary>
    private void StartReferencing(Func<string[], ReferencingServiceExecutionContextFlags, ReferenceMeasurementResultBase[]> referenceAction)
    {
        _isReading = true;
        UpdateCommands();
        MeasurementConfigurationTree.IsOnlineTogglingEnabled = false;
        PropertyGrid.IsEditable = false;
        Main.MessageDialogHost.ShowBusyDialog("Reference measurement in progress".Localize(), "Please wait while reference measurement is in progress".Localize(), () => ExecuteReference(referenceAction), CancelReferencing);
    }

    /// <summary>
    /// Collects the names of online, enabled units, runs the given reference action with
    /// ByPassCancelException and logs any exception instead of rethrowing. It returns true on both
    /// paths.
    /// </summary>
    private bool ExecuteReference(Func<string[], ReferencingServiceExecutionContextFlags, ReferenceMeasurementResultBase[]> referenceAction)
    {
        try
        {
            var unitNames = MeasurementConfigurationTree.Items
                .Where(i => i.IsOnline && i.IsEnabled && i.Composable.AsMeasurementUnit != null)
                .Select(x => x.Composable.Name)
                .ToArray();
            var results = referenceAction(unitNames, ReferencingServiceExecutionContextFlags.ByPassCancelException);
            // Or-assignment keeps an existing modified state; it only sets the flag when some
            // result was used.
            Main.IsModified |= results.Any(x => x.Used);
            return true;
        }
        catch (Exception ex)
        {
            ErrorLogViewModel.Instance.AddError(null, ex);
        }
        finally
        {
            _isReading = false;
            UpdateCommands();
            MeasurementConfigurationTree.IsOnlineTogglingEnabled = true;
            PropertyGrid.IsEditable = true;
        }
        return true;
    }

    /// <summary>
    /// Forwards cancellation from the busy dialog to the referencing service.
    /// </summary>
    private void CancelReferencing()
    {
        _referencingService.Cancel();
    }

    private void ReferenceInternal()
    {
        // The service's internal reference method becomes the action run by ExecuteReference.
        StartReferencing(_referencingService.InternalReference);
    }

    /// <summary>
    /// Needs initialised equipment, no operation in progress and an online unit whose supported
    /// reference types include Internal.
    /// </summary>
    private bool CanReferenceInternal()
    {
        var equipment = Main.Equipment;
        return equipment != null && equipment.IsInitialized && !_isInitializing && !_isReading && !_isWriting && !_isRunning && AnyInternalReferencableOnline();
    }

    #endregion

    #region ReferenceExternalCommand

    public ICommand ReferenceExternalCommand { get; }

    private void ReferenceExternal()
    {
        StartReferencing(_referencingService.ExternalReference);
    }

    /// <summary>
    /// Unlike internal referencing, units that support only a Dark reference also enable this
    /// command.
    /// </summary>
    private bool CanReferenceExternal()
    {
        var equipment = Main.Equipment;
        return equipment != null && equipment.IsInitialized && !_isInitializing && !_isReading && !_isWriting && !_isRunning && AnyExternalReferencableOnline();
    }

    #endregion

    #region SaveReferencesCommand

    public ICommand SaveReferencesCommand { get; }

    /// <summary>
    /// Saves references on each initialised spectral unit and marks the main model modified
    /// regardless of how many units there were.
    /// </summary>
    private void SaveReferences()
    {
        foreach (var muis in Main.Equipment.Equipment
                                  .SpectralMeasurementUnits.Where(mu => mu.IsInitialized))
        {
            muis.SaveReferences();
        }
        Main.IsModified = true;
    }
    #endregion

    #region LoadReferencesCommand

    public ICommand LoadReferencesCommand { get; }

    /// <summary>
    /// Loads references into each initialised spectral unit; the modified flag is left untouched.
    /// </summary>
    private void LoadReferences()
    {
        foreach (var muis in Main.Equipment.Equipment
                             .SpectralMeasurementUnits.Where(mu => mu.IsInitialized))
        {
            muis.LoadReferences();
        }
    }
    #endregion

    #region ResetConnectionCommand

    public ICommand ResetConnectionCommand { get; }

    /// <summary>
    /// Resets initialised spectral units, but only once per spectrometer device. For example, with
    /// units A and B sharing device D, A is reset and B is skipped. Units with no connected
    /// spectrometer are always reset.
    /// </summary>
    private void ResetConnections()
    {
        var list = new List<ISpectrometerDevice>();
        foreach (var muis in Main.Equipment.Equipment
                             .SpectralMeasurementUnits.Where(mu => mu.IsInitialized))
        {
            var spectroList = new List<ISpectrometerDevice>();
            ComposableBase.GetConnectedParentObjectsOfType<ISpectrometerDevice, ISpectrometerDevice>(muis, spectroList);
            var spectroDevice = spectroList.FirstOrDefault();
            if (spectroDevice != null)
            {
                if (list.Contains(spectroDevice))
                    continue;
                else
                    list.Add(spectroDevice);
            }
            muis.Reset();
        }
    }

    /// <summary>
    /// Requires service mode and initialised equipment, plus an initialised spectral unit with a
    /// spectrum source holding non-empty reference data.
    /// </summary>
    private bool CanLoadReferences(bool canLoadReferences)
    {
        try
        {
            if (!Main.IsInServiceMode || Main.Equipment?.Equipment is null || !Main.Equipment.IsInitialized)
                return false;

            return Main.Equipment.Equipment
                       .SpectralMeasurementUnits.Where(muis => muis.IsInitialized)
                       .Any(mu => mu.SpectrumSources.Any(ss => ss.ReferenceData is not null && !ss.ReferenceData.IsEmpty));
        }
        catch (Exception)
        {
            return false; // due to exceptions on equipment while initialization is going on, this catch is still needed!
        }
    }

    /// <summary>
    /// Requires service mode, initialised equipment and at least one initialised spectral unit.
    /// </summary>
    private bool CanSaveReferences(bool canSaveReferences)
    {
        try
        {
            if (!Main.IsInServiceMode || Main.Equipment?.Equipment is null || !Main.Equipment.IsInitialized)
                return false;

            return Main.Equipment.Equipment
                       .SpectralMeasurementUnits.Any(mu => mu.IsInitialized);
        }
        catch (Exception)
        {
            return false; // due to exceptions on equipment while initialization is going on, this catch is still needed!
        }
    }

    /// <summary>
    /// Uses the same condition as CanSaveReferences.
    /// </summary>
    private bool CanResetConnections()
    {
        try
        {
            if (!Main.IsInServiceMode || Main.Equipment?.Equipment is null || !Main.Equipment.IsInitialized)
                return false;

            return Main.Equipment.Equipment
                       .SpectralMeasurementUnits.Any(muis => muis.IsInitialized);
        }
        catch (Exception)
        {
            return false; // due to exceptions on equipment while initialization is going on, this catch is still needed!
        }
    }
    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// Rebuilds every equipment-dependent view model, or clears them to null when the equipment is
    /// null. Replacing the channel lists goes through their setters, which stop polling on the old
    /// lists.
    /// </summary>
    internal sealed override void OnEquipmentChanged(ObservableEquipment oldEquipment, ObservableEquipment newEquipment)
    {
        MeasurementConfigurationTree = newEquipment != null ? new MeasurementConfigurationTreeViewModel(newEquipment.Composable) : null;
        DigitalChannelList = newEquipment != null ? new MeasurementDigitalChannelListViewModel(newEquipment.Composable) : null;
        NumericalChannelList = newEquipment != null ? new MeasurementNumericalChannelListViewModel(newEquipment.Composable) : null;
        SystemStatusChannelList = newEquipment != null ? new MeasurementSystemStatusChannelListViewModel(newEquipment.Composable) : null;

        if (MeasurementConfigurationTree != null)
        {
            // The transformer keeps the result list in step with the new tree's items.
            _configToResultTransformer = new ElementTransformer<MeasurementConfigurationTreeItemViewModel, MeasurementResultListItemViewModel>(MeasurementConfigurationTree.Items,
                configVm => new MeasurementResultListItemViewModel(configVm.Composable, MeasurementResultList),
                null, new ElementTransformerAutoBinding("Color", "Color", BindingMode.TwoWay), new ElementTransformerAutoBinding("IsDisplayed", "IsVisible"));
            MeasurementResultList.Items = _configToResultTransformer.Collection;
            // Online changes in the tree re-evaluate command availability, since most can-execute
            // checks depend on which items are online.
            MeasurementConfigurationTree.ItemIsOnlineChanged += (s, e) => UpdateCommands();
            _spectraAdapter = new SpectraAdapter(this);
        }
        else
        {
            _configToResultTransformer = null;
            MeasurementResultList.Items = null;
            _spectraAdapter = null;
        }

        UpdateAxisControls();
        UpdateCommands();
    }

    /// <summary>
    /// Creates one axis control for each child of the application controller whose runtime type
    /// name is one of the two listed and which has a positioning channel. It uses the first
    /// positioning channel, axis index 0 and TraverseLengthMm read by reflection; unboxing that
    /// value to double throws if it is not a double. It yields an empty collection when no
    /// controller or equipment is present.
    /// </summary>
    internal void UpdateAxisControls() =>
        AxisControls = Main.ApplicationController != null && Main.Equipment != null
                       ? new UIObservableCollection<AxisControlViewModel>(((IComposable)Main.ApplicationController.ApplicationController).GetChildComponents()
                             .Where(x => x.GetType().Name == "TraverseProcessController" || x.GetType().Name == "ConvertingProcessController")
                             .Where(x => x.GetAllChildComponents().OfType<IPositioningChannel>().Any())
                             .Select(x => new AxisControlViewModel(x.Name, x.GetAllChildComponents().OfType<IPositioningChannel>().First(), 0,
                                                                   (EquipmentControl)Main.Equipment.Equipment.GetEquipmentControl(),
                                                                   (double)(ReflectionHelper.GetPropertyValue(x, "TraverseLengthMm")!)) { IsInitialized = Main.Equipment.IsInitialized })) // Only consider traversable processes, but not counting-only processes
                       : new UIObservableCollection<AxisControlViewModel>();

    /// <summary>
    /// False when there is no tree. Otherwise it is true if any online, enabled item exposes a
    /// channel or a unit.
    /// </summary>
    private bool AnyReadableOnline()
    {
        return MeasurementConfigurationTree!=null && MeasurementConfigurationTree.Items.Any(i => i.IsOnline && i.IsEnabled && (i.Composable.AsMeasurementChannel != null || i.Composable.AsMeasurementUnit != null));
    }

    private bool AnyWritableOnline()
    {
        return MeasurementConfigurationTree != null && MeasurementConfigurationTree.Items.Any(i => i.IsOnline && i.IsEnabled && i.Composable.AsMeasurementChannel != null && i.Composable.AsMeasurementChannel.IsWritable);
    }

    private bool AnyInternalReferencableOnline()
    {
        // The comparison with true turns a null referencing service into false.
        return MeasurementConfigurationTree != null && MeasurementConfigurationTree.Items.Any(i => i.IsOnline && i.IsEnabled && i.Composable.AsMeasurementUnit != null && _referencingService?.GetSupportedReferenceMeasurementTypes(i.Composable.Name).Any(x => x.Type.HasFlag(ReferenceMeasurementType.Internal)) == true);
    }

    private bool AnyExternalReferencableOnline()
    {
        // True when a unit supports either an External or a Dark reference.
        return MeasurementConfigurationTree != null && MeasurementConfigurationTree.Items.Any(i => i.IsOnline && i.IsEnabled && i.Composable.AsMeasurementUnit != null && (_referencingService?.GetSupportedReferenceMeasurementTypes(i.Composable.Name).Any(x => x.Type.HasFlag(ReferenceMeasurementType.External)) == true || _referencingService?.GetSupportedReferenceMeasurementTypes(i.Composable.Name).Any(x => x.Type.HasFlag(ReferenceMeasurementType.Dark)) == true));
    }

    /// <summary>
    /// Starts the auto-save queue. CanAutoSave records whether that worked, and Read checks it
    /// before queueing; a failure is logged instead of thrown.
    /// </summary>
    internal override void OnLoaded()
    {
        try
        {
            _omcSpectrumAutoSaveQueue = new OMCSpectrumAutoSaveQueue();
            _omcSpectrumAutoSaveQueue.Init();
            _omcSpectrumAutoSaveQueue.Start();
            AutoSaveSpectraConfigurationDialog.CanAutoSave = true;
        }
        catch (Exception e)
        {
            AutoSaveSpectraConfigurationDialog.CanAutoSave = false;
            ErrorLogViewModel.Instance.AddError("Unable to start AutoSave service!", e);
        }
    }

    internal override void OnCleanup()
    {
        // Calling Start while running toggles streaming off.
        if (IsRunning) Start();

        // A queue holding more than 10 items (11 or more) opens the shutdown view on the
        // application thread; 10 or fewer do not.
        if (_omcSpectrumAutoSaveQueue is not null && _omcSpectrumAutoSaveQueue.ItemCount > 10)
        {
            ThreadingOperations.ExecuteOrInvokeInAppThread(() => ShutDownViewModel.Open(_omcSpectrumAutoSaveQueue));
        }
    }

    /// <summary>
    /// Walks every distinct composable depth-first and collects each digital input or output
    /// configuration found among its configuration properties. It groups them by channel id and
    /// gives each digital channel item its list, or null when none refer to it.
    /// </summary>
    internal void UpdateDigitalChannelUsages()
    {
        var usages = new List<DigitalChannelBitSateUsageViewModel>();
        foreach (var composable in Main.Root.DepthFirstTraversal.Distinct())
        {
            // Configuration properties are synced first so the provider's property values are
            // current.
            composable.SyncConfigurationProperties();

            foreach (ObservableComposablePropertyDescriptor config in composable.ConfigurationPropertiesProvider.Properties)
            {
                if (config.Value is DigitalIOConfigurationBase cfg)
                {
                    usages.Add(new DigitalChannelBitSateUsageViewModel(cfg, composable.Composable,
                                                                       new LazyLocalizationString(config.DisplayName ?? config.Name)));
                }
            }
        }

        // The output channel id is used for output configurations and the input channel id
        // otherwise. The cast throws for a DigitalIOConfigurationBase that is neither type.
        var usagesByChannelId = usages
           .GroupBy(x => (x.Model as DigitalOutConfiguration)?.DigitalOutputChannelId ?? ((DigitalInConfiguration)x.Model).DigitalInputChannelId)
           .ToDictionary(x => x.Key, x => x.ToList());

        DigitalChannelList.Items.ForEach(x => x.UpdateUsages(usagesByChannelId.TryGetValue(x.Composable.Composable.UniqueID, out var assocUsages) ? assocUsages : null));
    }

    #endregion
}
