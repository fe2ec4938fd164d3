/*
 * Page model for editing device settings. It builds a device tree from the provider's system
 * equipment parameters, shows a details pane matching the selected tree node, and marks the page
 * modified when that pane raises Modified. Saving writes the tree's model back through the
 * provider. If measurement is running, the user must first confirm a stop, which runs in a busy
 * dialog that polls until the control provider reports idle. While the page is active, a
 * one-second timer rereads the parameters and pushes them into the details pane and the tree. Tree
 * rebuilds, pane swaps and timer refreshes each take _updateLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Referencing;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Control;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common;
using CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory;
using CALREFEN.UI.WPF.ViewModels.Popup;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings;

public class DeviceSettingsPageViewModel : HeaderedPageViewModelBase, IDevicePropertiesPage
{
    public IEquipmentParameterProvider EquipmentParameterProvider { get; }

    public IControlProvider ControlProvider { get; }

    /// <summary>
    /// Optional hook set after construction. When it is set, stopping a single system before a
    /// device action calls it instead of ControlProvider.RequestStop.
    /// </summary>
    public Action<string> PauseProcessController { get; set; }

    public Action<string> ContinueProcessController { get; set; }

    /// <summary>
    /// Handed to the device tree on every timer refresh together with the control provider.
    /// </summary>
    public Func<string, bool> IsProcessControllerPaused { get; set; }

    public IReferencingControl ReferencingControl { get; }

    /// <summary>
    /// Forwarded into each DevicePropertiesViewModel built for a unit node, and reached from there
    /// by the lamp entries' reset command.
    /// </summary>
    public string ResetLampHoursAction { get; }

    public string ChangeDeviceCalibrationAction { get; }

    public MessageDialogHostViewModel DialogHost { get; }

    public Popup.PopupHostViewModel PopupHost { get; }

    public DeviceTreeViewModel Devices { get; }

    private DeviceSettingsDetailsViewModelBase _details;
    /// <summary>
    /// The setter moves the Modified subscription from the old pane to the new one, so only the
    /// pane on screen can set IsModified. Assigning the same instance does nothing; assigning null
    /// only unsubscribes.
    /// </summary>
    public DeviceSettingsDetailsViewModelBase Details
    {
        get => _details;
        private set
        {
            if (value == _details)
            {
                return;
            }

            if (_details != null)
            {
                _details.Modified -= OnDetailsModified;
            }

            _details = value;

            OnPropertyChanged();

            if (_details != null)
            {
                _details.Modified += OnDetailsModified;
            }
        }
    }

    /// <summary>
    /// Serializes tree rebuilds, pane replacement and the timer refresh. The refresh can also start
    /// on the thread pool through Task.Factory.StartNew. Monitor locks are re-entrant, so a nested
    /// take on the same thread does not block.
    /// </summary>
    private readonly object _updateLock = new();

    private bool _isModified;
    /// <summary>
    /// Set by pane edits, cleared by save and reload. Each real change refreshes SaveCommand, whose
    /// can-execute check is this flag.
    /// </summary>
    public bool IsModified
    {
        get => _isModified;
        private set
        {
            if (value == _isModified)
            {
                return;
            }

            _isModified = value;
            OnPropertyChanged();
            UpdateCommands(SaveCommand);
        }
    }

    public ICommand SaveCommand
    {
        get;
    }

    /// <summary>
    /// When nothing is running, the save happens immediately. Otherwise the method only opens a
    /// stop-and-save confirmation and returns without waiting for the answer. Either way the
    /// returned task is already completed with true.
    /// </summary>
    public Task<bool> SaveAsync()
    {
        if (!ControlProvider.GetIsRunning())
        {
            SaveInternal();
        }
        else
        {
            // OK runs StopAndSave; the Cancel button is given no action.
            DialogHost.ShowDialog(new MessageDialogViewModel(MessageDialogStyle.OkCancel,
                                                             "SaveIcon",
                                                             "Save".Localize(),
                                                             "StopBeforeSaveDeviceSettingsDialogMessage".Localize(),
                                                             (ViewModelBase)null,
                                                             new[]
                                                             {
                                                                     new MessageDialogButtonViewModel("OK".Localize(),
                                                                                                      StopAndSave,
                                                                                                      false,
                                                                                                      false,
                                                                                                      true),
                                                                     new MessageDialogButtonViewModel("Cancel".Localize(),
                                                                                                      true,
                                                                                                      true)
                                                             }));
        }

        return Task.FromResult(true);
    }

    /// <summary>
    /// Writes the whole tree model, not just the visible pane, and clears the modified flag. It
    /// then walks every unit node depth first and re-initialises each DevicePropertiesViewModel
    /// pane that asks for it after a save.
    /// </summary>
    private void SaveInternal()
    {
        EquipmentParameterProvider.SetSystemEquipmentParameter(Devices.Model);
        IsModified = false;
        foreach (var unitItem in Devices.EnumerateItemsDepthFirst()
                                        .OfType<DeviceTreeUnitItemViewModel>())
        {
            if (unitItem.Details is DevicePropertiesViewModel device
             && device.ReInitRequiredAfterSave)
            {
                // Wait blocks until that re-init finishes, so SaveInternal returns only after
                // every pending re-init on the walk has completed.
                device.ReInitAfterSaveAsync().Wait();
            }
        }
    }

    private void StopAndSave()
    {
        // Hands SaveInternal to the busy dialog as the action that follows the stop work.
        StopAllMeasurementSystems(() => SaveInternal());
    }

    /// <summary>
    /// Passes null rather than a system name to RequestStop and polls the parameterless
    /// GetIsRunning, unlike the per-system stop inside ExecuteDeviceAction. The polling loop has no
    /// time limit; it ends only when GetIsRunning reports false, checking every 5 ms.
    /// </summary>
    private void StopAllMeasurementSystems(Action afterAction)
    {
        DialogHost.ShowBusyDialog("StoppingMeasurementBusyDialogCaption".Localize(),
                                  "StoppingMeasurementBusyDialogMessage".Localize(),
                                  () =>
                                  {
                                      ControlProvider.RequestStop(null);
                                      while (ControlProvider.GetIsRunning())
                                      {
                                          Thread.Sleep(5);
                                      }
                                  },
                                  afterAction,
                                  500);
    }

    public ICommand GotoReferenceHistoryPageCommand
    {
        get;
    }

    public void GotoReferenceHistoryPage()
    {
        Frame.RequestNavigate(new ReferenceHistoryPageViewModel(ReferencingControl, DialogHost, PopupHost));
    }

    /// <summary>
    /// The reference history command is enabled only when a referencing control was supplied.
    /// </summary>
    public bool CanGotoReferenceHistoryPage()
    {
        return ReferencingControl != null;
    }

    /// <summary>
    /// Builds the tree from the current parameters, routes selection changes to UpdateDetails and
    /// fills the page header. The command bar order matters: UpdateDetails rebinds the command of
    /// item 0, the reference history button, on every selection. The final UpdateDetails picks a
    /// pane for whatever the new tree already has selected.
    /// </summary>
    public DeviceSettingsPageViewModel(IEquipmentParameterProvider equipmentParameterProvider,
                                       IControlProvider controlProvider,
                                       IReferencingControl referencingControl,
                                       string resetLampHoursAction,
                                       string changeDeviceCalibrationAction,
                                       MessageDialogHostViewModel dialogHost,
                                       Popup.PopupHostViewModel popupHost)
    {
        ResetLampHoursAction = resetLampHoursAction;
        ChangeDeviceCalibrationAction = changeDeviceCalibrationAction;
        EquipmentParameterProvider = equipmentParameterProvider;
        ControlProvider = controlProvider;
        ReferencingControl = referencingControl;
        DialogHost = dialogHost;
        PopupHost = popupHost;
        Devices = new DeviceTreeViewModel(EquipmentParameterProvider.GetSystemEquipmentParameter(),
                                          true,
                                          true,
                                          null);
        Devices.SelectedItemChanged += OnDevicesSelectedItemChanged;
        GotoReferenceHistoryPageCommand = new RelayCommand(GotoReferenceHistoryPage, CanGotoReferenceHistoryPage);
        // SaveAsync returns an already completed task, so Wait returns as soon as the synchronous
        // save or dialog call is done.
        SaveCommand = new RelayCommand(() => SaveAsync().Wait(), () => IsModified);
        Header.NavigationBar.Items = new UIObservableCollection<PageHeaderNavigationBarItemViewModel>
                                     {
                                             new PageHeaderNavigationBarHomeItemViewModel(),
                                             new PageHeaderNavigationBarItemViewModel
                                             {
                                                 Label = "DeviceSettings".ToLocalizableText(),
                                                 IsEnabled = false
                                             }
                                     };
        Header.CommandBar.Items = new UIObservableCollection<PageHeaderCommandBarItemViewModel>
                                  {
                                          new PageHeaderCommandBarItemViewModel
                                          {
                                                  LabelKey = "ReferenceHistory",
                                                  IconKey = "ReferenceHistoryIcon",
                                                  Command = GotoReferenceHistoryPageCommand
                                          },
                                          new PageHeaderCommandBarItemViewModel
                                          {
                                                  LabelKey = "Save",
                                                  IconKey = "SaveIcon",
                                                  Command = SaveCommand
                                          }
                                  };
        UpdateDetails();
    }

    /// <summary>
    /// Only a cancellable back navigation with unsaved edits brings up a prompt, and that prompt is
    /// waited on synchronously. When idle, saving goes through SaveAsync; when running, a
    /// stop-specific message and StopAndSave are used. Discarding calls Reload in both cases. In
    /// this prompt branch the update timer keeps running. Every other deactivation ends the timer.
    /// </summary>
    public override void OnDeactivate(FrameNavigationArgs args)
    {
        if (args.NavigationMethod == FrameNavigationMethod.GoBack
         && args.CanCancel
         && IsModified)
        {
            if (!ControlProvider.GetIsRunning())
            {
                this.PromptForSaveAsync(DialogHost,
                                        args,
                                        () => SaveAsync().Wait(),
                                        Reload).Wait();
            }
            else
            {
                PromptForSaveAsync(DialogHost,
                                   "Do you want to stop measurements and save your changes?".Localize(),
                                   "Stop & Save".Localize(),
                                   args,
                                   StopAndSave,
                                   Reload).Wait();
            }
        }
        else
        {
            // Clearing the field makes the next OnBeforeActivate create a new timer.
            _updateTimer?.Finish(false);
            _updateTimer = null;
        }
    }

    /// <summary>
    /// Discards edits. It clears the flag and, when the provider is a CachingConfigurationProvider,
    /// drops its cache so the next read is fresh. It then rebuilds the tree from the stored
    /// parameters. Unlike the other rebuilds, it does not take _updateLock.
    /// </summary>
    private void Reload()
    {
        IsModified = false;
        (EquipmentParameterProvider as CachingConfigurationProvider)?.ResetSystemEquipmentParameterCache();
        Devices.Update(EquipmentParameterProvider.GetSystemEquipmentParameter(),
                       true,
                       true,
                       null);
    }

    /// <summary>
    /// Every selection change builds a fresh pane. Swapping panes does not reset IsModified.
    /// </summary>
    private void OnDevicesSelectedItemChanged(object sender, EventArgs e)
    {
        UpdateDetails();
    }
    /// <summary>
    /// Null until the first activation and again after a deactivation that ends it.
    /// </summary>
    private IntervalActionHelper _updateTimer;
    /// <summary>
    /// Prepares the page before it shows. It clears the cache and rebuilds the tree while keeping
    /// the selected position. It creates the one-second timer if none exists, then triggers one
    /// refresh right away instead of waiting for the first tick.
    /// </summary>
    public override void OnBeforeActivate(FrameNavigationArgs args)
    {
        (EquipmentParameterProvider as CachingConfigurationProvider)?.ResetSystemEquipmentParameterCache();

        lock(_updateLock)
        {
            // The selected node's index path is captured before the rebuild and resolved against
            // the new tree afterwards, so the node at the same position is selected and expanded
            // again.
            var selectedIndizes = Devices.GetSelectedPath();
            Devices.SelectedItem = null;
            Devices.Update(EquipmentParameterProvider.GetSystemEquipmentParameter(),
                          true,
                          true,
                          null);
            Devices.SelectAndExpandTo(Devices.GetItemForPath(selectedIndizes));

            if (_updateTimer == null)
            {
                var updateInterval = 1d;

                // IsEnabled = true starts the periodic OnUpdateTimerElapsed calls at
                // TimeSpan.FromSeconds(1).
                _updateTimer = new IntervalActionHelper(TimeSpan.FromSeconds(updateInterval), OnUpdateTimerElapsed) {IsEnabled = true};
            }

            // This immediate refresh runs on the thread pool and waits on _updateLock until this
            // method leaves its lock block.
            Task.Factory.StartNew(OnUpdateTimerElapsed);
        }
    }

    /// <summary>
    /// Chooses the pane by node type. A unit gets a DevicePropertiesViewModel; a chamber or the all
    /// node gets a ProcessControllersPropertiesViewModel; any other node, or no selection, gets
    /// none. Command bar item 0 is rebound to match each case.
    /// </summary>
    private void UpdateDetails()
    {
        lock(_updateLock)
        {
            if (Devices.SelectedItem is DeviceTreeUnitItemViewModel unitItem)
            {
                // A unit's parent must be a chamber node, otherwise the cast throws
                // InvalidCastException. The chamber's name and initialisation state are passed
                // along with this page as the pane's parent.
                var props = new DevicePropertiesViewModel(this,
                                                          unitItem.Model,
                                                          ((DeviceTreeChamberItemViewModel)unitItem.ParentItem).Model.Name,
                                                          unitItem.ParentItem.IsInitialized,
                                                          OnInitDeinitOrChangeProfile,
                                                          EquipmentParameterProvider,
                                                          ControlProvider,
                                                          ReferencingControl,
                                                          ResetLampHoursAction,
                                                          ChangeDeviceCalibrationAction,
                                                          DialogHost,
                                                          PopupHost);
                Details = props;
                // For a unit, the reference history button runs the pane's own command instead of
                // the page's.
                Header.CommandBar.Items[0].Command = props.GotoReferenceHistoryPageCommand;
            }
            else if (Devices.SelectedItem is DeviceTreeChamberItemViewModel chamberItem)
            {
                // The fourth argument is true only when no all node sits among the tree's
                // top-level items.
                Details = new ProcessControllersPropertiesViewModel(new List<GroupedEquipmentParameters> {chamberItem.Model},
                                                                    chamberItem.Header,
                                                                    this,
                                                                    !Devices.Items.OfType<DeviceTreeAllItemViewModel>().Any(),
                                                                    ChangeDeviceCalibrationAction);

                Header.CommandBar.Items[0].Command = GotoReferenceHistoryPageCommand;
            }
            else if (Devices.SelectedItem is DeviceTreeAllItemViewModel allItem)
            {
                // For the all node, every group is passed and the fourth argument is always true.
                Details = new ProcessControllersPropertiesViewModel(allItem.Model.Groups.ToList(),
                                                                    allItem.Header,
                                                                    this,
                                                                    true,
                                                                    ChangeDeviceCalibrationAction);
                Header.CommandBar.Items[0].Command = GotoReferenceHistoryPageCommand;
            }
            else
            {
                Details = null;
                // With the command cleared, the reference history button has nothing to run.
                Header.CommandBar.Items[0].Command = null;
            }
        }
    }

    /// <summary>
    /// Callback handed to each DevicePropertiesViewModel. It rebuilds the tree from fresh
    /// parameters and reselects the unit whose DeviceName matches the pane's model. If none
    /// matches, FirstOrDefault yields null and that null is what SelectAndExpandTo receives.
    /// </summary>
    private void OnInitDeinitOrChangeProfile(DevicePropertiesViewModel props)
    {
        lock(_updateLock)
        {
            Devices.SelectedItem = null;
            Devices.Update(EquipmentParameterProvider.GetSystemEquipmentParameter(),
                           true,
                           true,
                           null);
            Devices.SelectAndExpandTo(Devices.EnumerateItemsDepthFirst()
                                             .OfType<DeviceTreeUnitItemViewModel>()
                                             .FirstOrDefault(x => x.Model.DeviceName == props.Model.DeviceName));
        }
    }

    private void OnDetailsModified(object sender, EventArgs e)
    {
        IsModified = true;
    }

    public override string NavigateToNameKey => "DeviceSettings";

    /// <summary>
    /// Periodic refresh. It clears the cache so the read is fresh, then gives one parameter
    /// snapshot both to the current pane and to the tree; the tree also receives the control
    /// provider and the pause query. Because it holds _updateLock, it cannot overlap a rebuild or
    /// pane swap done under the same lock.
    /// </summary>
    private void OnUpdateTimerElapsed()
    {
        lock(_updateLock)
        {
            (EquipmentParameterProvider as CachingConfigurationProvider)?.ResetSystemEquipmentParameterCache();
            var equipmentParameter = EquipmentParameterProvider.GetSystemEquipmentParameter();
            // Details is read inside the lock, so this is the pane UpdateDetails set most
            // recently.
            Details?.OnUpdateTimerElapsed(equipmentParameter);
            Devices.OnUpdateTimerElapsed(ControlProvider,
                                         IsProcessControllerPaused,
                                         equipmentParameter);
        }
    }

    /// <summary>
    /// Runs a device action only when the named system is idle and, if asked, the page has been
    /// saved. If the system is running, OK stops it and then calls this method again with the same
    /// arguments, so all checks repeat. If a save is required and edits exist, OK saves and then
    /// calls again. Cancel runs cancelAction in both dialogs.
    /// </summary>
    public void ExecuteDeviceAction(string measurementSystemName,
                                    Action deviceAction,
                                    Action cancelAction = null,
                                    bool saveBeforeIfModified = false)
    {
        if (ControlProvider.GetIsRunning(measurementSystemName))
        {
            DialogHost.ShowDialog(new MessageDialogViewModel(MessageDialogStyle.OkCancel,
                                                             "MeasurementSystemIcon",
                                                             UserInterface.IsInProcess
                                                                     ? "StopMeasurementBeforeDeviceActionDialogCaption".Localize()
                                                                     : string.Format("StopMeasurementBeforeDeviceActionDialogCaptionWithMeasurementSystemName".Localize(), measurementSystemName),
                                                             "StopMeasurementBeforeDeviceActionDialogMessage".Localize(),
                                                             (ViewModelBase)null,
                                                             new[]
                                                             {
                                                                     new MessageDialogButtonViewModel("OK".Localize(),
                                                                                                      () => StopMeasurementSystem(() => ExecuteDeviceAction(measurementSystemName,
                                                                                                                                                            deviceAction,
                                                                                                                                                            cancelAction,
                                                                                                                                                            saveBeforeIfModified)),
                                                                                                      false,
                                                                                                      false,
                                                                                                      true),
                                                                     new MessageDialogButtonViewModel("Cancel".Localize(),
                                                                                                      cancelAction,
                                                                                                      true,
                                                                                                      true,
                                                                                                      true)
                                                             }));
        }
        else if (saveBeforeIfModified
              && IsModified)
        {
            DialogHost.ShowDialog(new MessageDialogViewModel(MessageDialogStyle.OkCancel,
                                                             "SaveIcon",
                                                             "SaveBeforeExecutingDeviceActionDialogCaption".Localize(),
                                                             "SaveBeforeExecutingDeviceActionDialogMessage".Localize(),
                                                             (ViewModelBase)null,
                                                             new[]
                                                             {
                                                                     new MessageDialogButtonViewModel("OK".Localize(),
                                                                                                      async () =>
                                                                                                      {
                                                                                                          // The retry below drops saveBeforeIfModified, so
                                                                                                          // unsaved edits no longer block the action. A false
                                                                                                          // result from SaveAsync runs cancelAction instead.
                                                                                                          var saveSuccessful = await SaveAsync();
                                                                                                          if (saveSuccessful)
                                                                                                          {
                                                                                                              ExecuteDeviceAction(measurementSystemName,
                                                                                                                                  deviceAction,
                                                                                                                                  cancelAction);
                                                                                                          }
                                                                                                          else
                                                                                                          {
                                                                                                              cancelAction?.Invoke();
                                                                                                          }
                                                                                                      },
                                                                                                      false,
                                                                                                      false,
                                                                                                      true),
                                                                     new MessageDialogButtonViewModel("Cancel".Localize(),
                                                                                                      cancelAction,
                                                                                                      true,
                                                                                                      true,
                                                                                                      true)
                                                             }));
        }
        else
        {
            // Reached only when the named system is idle and no save is pending. The action runs
            // synchronously on the caller's thread.
            deviceAction();
        }

        // Stops only the named system, through PauseProcessController when it is set and otherwise
        // through RequestStop with that name. It then polls that system's GetIsRunning every 5 ms
        // with no time limit. afterAction is the ExecuteDeviceAction retry.
        void StopMeasurementSystem(Action afterAction)
        {
            DialogHost.ShowBusyDialog("StoppingMeasurementBusyDialogCaption".Localize(),
                                      "StoppingMeasurementBusyDialogMessage".Localize(),
                                      () =>
                                      {
                                          if (PauseProcessController != null)
                                          {
                                              PauseProcessController(measurementSystemName);
                                          }
                                          else
                                          {
                                              ControlProvider.RequestStop(measurementSystemName);
                                          }

                                          while (ControlProvider.GetIsRunning(measurementSystemName))
                                          {
                                              Thread.Sleep(5);
                                          }
                                      },
                                      afterAction,
                                      500);
        }
    }
}
