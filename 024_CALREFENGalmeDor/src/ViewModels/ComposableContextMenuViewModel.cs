/*
 * Builds and serves the context menu for one composable in a tree, given that composable and the
 * parent it is shown under. Rebuild clears Items and, on the dispatcher thread, refills it with
 * entries grouped by separators: Add New and Add Existing submenus built from the composable's
 * links, then change-type and rename entries, device commands, composable actions, and Remove and
 * Move entries. Each entry carries one of this class's commands plus a parameter. The command
 * handlers then act on Composable and ParentComposable: they link new or existing children,
 * unlink, reorder, retype, rename, or run an action behind a busy dialog. IsEditable decides
 * whether editing entries appear or only the actions meant for the initialized state. Setting
 * IsEditable rebuilds the menu, while SetContext and the Composable setters do not.
 */
using Microsoft.Win32;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.UI;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.UI;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CALREFEN.GalmeDor.ViewModels;

public class ComposableContextMenuViewModel : ViewModelBase
{
    /// <summary>
    /// Builder and store used to create new composables, resolve type names and list candidates;
    /// Rebuild leaves the menu empty while this is null.
    /// </summary>
    private ComposableUtilities _utilities;

    public ComposableUtilities Utilities
    {
        get => this._utilities;
        set
        {
            if (value == this._utilities)
        return;
            this._utilities = value;
            this.OnPropertyChanged(nameof (Utilities));
        }
    }

    /// <summary>
    /// Host for the add-name and rename dialogs; composable actions use the main view model's
    /// dialog host instead.
    /// </summary>
    public MessageDialogHostViewModel DialogHost { get; set; }

    private ObservableComposable _composable;

    public ObservableComposable Composable
    {
        get => this._composable;
        set
        {
            if (value == this._composable)
        return;
            this._composable = value;
            this.OnPropertyChanged(nameof (Composable));
        }
    }

    private ObservableComposable _parentComposable;

    public ObservableComposable ParentComposable
    {
        get => this._parentComposable;
        set
        {
            if (value == this._parentComposable)
        return;
            this._parentComposable = value;
            this.OnPropertyChanged(nameof (ParentComposable));
        }
    }

    /// <summary>
    /// Updates both context values and raises a change notification only for the value that
    /// actually differs, so no duplicate events are sent. Items is not refilled here; Rebuild has
    /// to run before the menu reflects the new context.
    /// </summary>
    public void SetContext(ObservableComposable composable, ObservableComposable parentComposable)
  {
    if (parentComposable == this._parentComposable && composable == this._composable)
      return;
    if (composable != this._composable)
    {
      this._composable = composable;
      this.OnPropertyChanged("Composable");
    }
    if (parentComposable != this._parentComposable)
    {
      this._parentComposable = parentComposable;
      this.OnPropertyChanged("ParentComposable");
    }
  }

  public ICommand AddNewCommand { get; set; }

  /// <summary>
  /// Only menu entries built by AddItems carry an AddNewCommandParameter, so any other parameter
  /// disables the command.
  /// </summary>
  protected virtual bool AddNewCommandCanExecute(object parameter) => parameter is ComposableContextMenuViewModel.AddNewCommandParameter;

  /// <summary>
  /// Creates a fresh composable from the builder type named by the parameter's kind and type.
  /// Non-device composables and the customized spectrometer type are linked at once. Other devices
  /// are linked only when the base-name dialog is accepted, and they are renamed afterwards, so
  /// OnAfterAddNewCommandExecuted sees them before the rename.
  /// </summary>
  protected virtual void AddNewCommandExecuted(object parameter)
  {
    ComposableContextMenuViewModel.AddNewCommandParameter addNewCommandParameter = (ComposableContextMenuViewModel.AddNewCommandParameter) parameter;
    ObservableComposable composable = ObservableComposable.GetOrCreate(this.Utilities.Builder.GetType(addNewCommandParameter.Kind, addNewCommandParameter.Type).Create());
    if (composable.Composable is IDevice)
    {
      if (addNewCommandParameter.Type == "Spectrometer.Customized")
      {
        this.DoAdd(composable);
      }
      else
      {
        // The suggested base name is the localized display name of the device type; the names of
        // all devices already in the store are passed to the dialog with it.
        string suggestedName = new DeviceInfo(composable.Composable.ComposableType, this.Utilities.Builder).DisplayName.Localize();
        IEnumerable<string> source = this.Utilities.Store.GetAllChildComponents().Where<IComposable>(x => x.ComposableKind == ComposableKind.Device).Select<IComposable, string>(x => x.Name);
        this.DialogHost.ShowAddNewNameInputDialog(null, "Add Template".Localize(), "Enter base name for the composables in the template".Localize(), text =>
        {
          this.DoAdd(composable);
          composable.RenameComposite(text);
        }, suggestedName, source);
      }
    }
    else
      this.DoAdd(composable);
  }

  /// <summary>
  /// Hook called at the end of every DoAdd, after the child exists and any sub-components have been
  /// created; it is empty here.
  /// </summary>
  protected virtual void OnAfterAddNewCommandExecuted(ObservableComposable composable)
  {
  }

  /// <summary>
  /// Links the new composable under the current one first, so the later steps work on a composable
  /// that is already part of the tree.
  /// </summary>
  private void DoAdd(ObservableComposable composable)
  {
    this.Composable.AddLink(composable);
    // Composables that create their own children do so now, and SyncChildComponents then updates
    // the observable wrapper to match the created children.
    if ((composable.Composable as ISubComponentCreator) != null)
    {
      ((ISubComponentCreator) composable.Composable).CreateChildComponents();
      composable.SyncChildComponents();
    }
    this.Composable.ChangeMeasurementUnitTypeToPelbeVelIfNeccessary(this.Utilities);
    this.OnAfterAddNewCommandExecuted(composable);
  }

  public ICommand AddExistingCommand { get; set; }

  /// <summary>
  /// Entries under Add Existing pass the IComposable itself as the parameter.
  /// </summary>
  protected virtual bool AddExistingCommandCanExecute(object parameter) => parameter is IComposable;

  protected virtual void AddExistingCommandExecuted(object parameter) => this.AddExistingCommandExecutedInternal(parameter);

  /// <summary>
  /// Returns the linked wrapper, or null when the chosen composable's wrapper is the current one,
  /// so a composable is never linked under itself.
  /// </summary>
  protected virtual ObservableComposable AddExistingCommandExecutedInternal(object parameter)
  {
    ObservableComposable existingComposable = ObservableComposable.GetOrCreate((IComposable) parameter);
    if (existingComposable == this.Composable)
      return null;
    this.Composable.AddLink(existingComposable);
    return existingComposable;
  }

  public ICommand ImportDeviceCommand { get; set; }

  public ICommand ExtendDeviceFromFileCommand { get; set; }

  public ICommand ExtendDeviceFromSpectrometerCommand { get; set; }

  public ICommand DisplayDeviceInfoCommand { get; set; }
  public ICommand ChangeDeviceIPAddressCommand { get; private set; }
  public ICommand ScanForDevicesCommand { get; private set; }

    public ICommand ExecuteComposableActionCommand { get; private set; }

  /// <summary>
  /// Runs a composable action inside the busy dialog and then reports the result. The current
  /// composable and dialog host are copied into locals first, so the lambda keeps working on them
  /// even if Composable changes before it runs.
  /// </summary>
  private void ExecuteComposableAction(IComposableAction composableAction)
  {
    MessageDialogHostViewModel dialogHost = MainViewModel.Instance.MessageDialogHost;
    ObservableComposable composable = this.Composable;
    _ = this.Composable.Composable;
    Action action =
      () =>
      {
        // All failures, including those from syncing and saving, end in the catch block, which
        // logs the error and shows it.
        try
        {
          IComposableActionParameter parameter = null;
          // Only actions that declare ServiceModeActionParameter receive a parameter, carrying the
          // current service-mode flag; every other action is run through the parameterless
          // Execute.
          if (composableAction.ParameterType == typeof (ServiceModeActionParameter))
            parameter = new ServiceModeActionParameter(App.ServiceMode);
          IComposableActionResult composableActionResult = parameter == null ? composableAction.Execute() : composableAction.Execute(parameter);
          // A null result means there is nothing to sync, mark or show.
          if (composableActionResult == null)
            return;
          // The action may have changed children and configuration, so the wrapper is resynced
          // before the result is evaluated.
          composable.SyncChildComponents(true);
          // Synchronize properties.
          composable.SyncConfigurationProperties();
          // SetIsModified is a virtual hook and does nothing in this class.
          if (composableActionResult.IsConfigurationModified)
            this.SetIsModified();
          IComposableActionMessageResult actionMessageResult = composableActionResult as IComposableActionMessageResult;
          IComposableActionFileResult acionFileResult = composableActionResult as IComposableActionFileResult;
          // Without a message caption no dialog is shown; the only follow-up is the optional save
          // of a file result.
          if (actionMessageResult == null || actionMessageResult.Caption == null)
          {
            bool? isEmpty = acionFileResult?.File?.IsEmpty;
            // Defaulting to true treats a missing file result, or a missing file, as empty. For
            // example, a plain result with no file skips the save prompt entirely.
            bool valueOrDefault = isEmpty.GetValueOrDefault(true);
            if (!valueOrDefault)
            {
              var win32Ui = Framework.Create<IWin32UiExtensions>();
              var owner = win32Ui.GetForegroundWindow();
              var path = win32Ui.SelectFile("Save as...".Localize(), "OMC Config Files (*.oscx)|*.oscx|All Files (*.*)|*.*".Localize(), acionFileResult?.File.Name, "oscx", false, owner);

              // An empty path, as returned when the save dialog is cancelled, saves nothing.
              if (!string.IsNullOrEmpty(path))
                acionFileResult?.File.Save(path);
            }              
            return;
          }
          // Message and caption are localized only when they are encoded localizable text;
          // otherwise they are shown as given.
          string localizedMessage = actionMessageResult.Message.IsEncodedLocalizableText() ? actionMessageResult.Message.Localize() : actionMessageResult.Message;
          List<MessageDialogButtonViewModel> buttonViewModelList = new List<MessageDialogButtonViewModel>()
          {
            new MessageDialogButtonViewModel("OK".Localize(), true, true)
          };
          // The copy button is offered only for a non-empty message, and the save button only when
          // a file is attached.
          if (!string.IsNullOrEmpty(localizedMessage))
            buttonViewModelList.Add(new MessageDialogButtonViewModel("Copy to Clipboard".Localize(), () => Clipboard.SetText(localizedMessage)));
          if (acionFileResult?.File != null)
            buttonViewModelList.Add(new MessageDialogButtonViewModel("Save attached data".Localize(), () => acionFileResult.File.Save(dialogHost)));
          // A successful result gets the affirmative style; an unsuccessful one gets the
          // affirmative-and-negative style.
          dialogHost.ShowDialog(composableActionResult.IsSuccessful ? MessageDialogStyle.Affirmative : MessageDialogStyle.AffirmativeAndNegative, actionMessageResult.Caption.IsEncodedLocalizableText() ? actionMessageResult.Caption.Localize() : actionMessageResult.Caption, localizedMessage, buttonViewModelList.ToArray());
        }
        catch (Exception ex)
        {
          // Actions invoked through reflection wrap their failure, so the inner exception is
          // unwrapped to log and show the real cause.
          if (ex is System.Reflection.TargetInvocationException invocationException)
            ex = invocationException.InnerException;
          ErrorLogViewModel.Instance.AddError("ExecuteComposableActionFailed".Localize(), ex);
          dialogHost.ShowDialog(MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, "ExecuteComposableActionFailed".Localize(), ex.GetLocalizableMessage().ToString(), new MessageDialogButtonViewModel("OK".Localize(), true, true));
        }
      };
    // The action is handed to the busy dialog, with the action's display name and description as
    // title and text, each localized when encoded.
    dialogHost.ShowBusyDialog(composableAction.DisplayName.IsEncodedLocalizableText() ? composableAction.DisplayName.Localize() : composableAction.DisplayName, composableAction.Description.IsEncodedLocalizableText() ? composableAction.Description.Localize() : composableAction.Description, action);
  }

  public ICommand RemoveCommand { get; set; }

  /// <summary>
  /// Removal needs a parent to unlink from, and it is allowed only while the menu is editable.
  /// </summary>
  protected virtual bool RemoveCommandCanExecute(object parameter) => this.ParentComposable != null && this.IsEditable;

  protected virtual void RemoveCommandExecuted(object parameter) => ComposableContextMenuViewModel.RemoveCommandInternal(this.Composable, this.ParentComposable);

  /// <summary>
  /// Unlinks current from parent. For a plain device removed from equipment, it also detaches the
  /// device's children from their non-device parents and removes the device from all of its
  /// remaining parents.
  /// </summary>
  protected static void RemoveCommandInternal(ObservableComposable current, ObservableComposable parent)
  {
    // Both profiled checks are taken before RemoveLink, because afterwards ParentComponents no
    // longer reflects the link being removed.
    bool hasProfiled = current.Composable.ParentComponents.Values.Any(p => p is ProfiledDevice);
    bool currentProfiled = current.Composable is ProfiledDevice;
    parent.RemoveLink(current);
    // Only a device under equipment, with neither itself nor any parent being a ProfiledDevice,
    // goes on to the deeper cleanup; every other case stops after the single unlink.
    if (!(current.Composable is IDevice) || !(parent.Composable is IEquipment) || hasProfiled || currentProfiled)
      return;
    // The children and parent sets are copied with ToArray before looping, so RemoveLink does not
    // change a collection while it is being enumerated.
    foreach (ObservableComposable child in current.ChildComponents.ToArray<ObservableComposable>())
    {
      foreach (ObservableComposable parentComposable in child.Composable.ParentComponents.Values.Select<IComposable, ObservableComposable>(ObservableComposable.GetOrCreate).ToArray<ObservableComposable>())
      {
        // Device parents keep their link to the child; only links from non-device parents are
        // removed.
        if (!(parentComposable.Composable is IDevice))
          parentComposable.RemoveLink(child);
      }
    }
    foreach (ObservableComposable parentComposable in current.Composable.ParentComponents.Values.Select<IComposable, ObservableComposable>(ObservableComposable.GetOrCreate).ToArray<ObservableComposable>())
      parentComposable.RemoveLink(current);
  }

  public ICommand ChangeTypeCommand { get; set; }

  /// <summary>
  /// Changing the type relies on the parent links for the allowed types, so a root composable
  /// cannot be retyped.
  /// </summary>
  protected virtual bool ChangeTypeCommandCanExecute(object parameter) => this.ParentComposable != null;

  protected virtual void ChangeTypeCommandExecuted(object parameter) => this.Composable.ChangeType(parameter, this.Utilities);

  public ICommand RecursiveRenameCommand { get; set; }

  protected virtual bool RecursiveRenameCommandCanExecute(object parameter) => this.Composable != null && this.DialogHost != null;

  protected virtual void RecursiveRenameCommandExecuted(object parameter) => this.RecursiveRenameInternal(this.Composable, null);

  /// <summary>
  /// Shows the rename dialog for the given composable. On accept it renames the hierarchy through
  /// RenameComposite, then calls renamedAction if one was supplied.
  /// </summary>
  protected virtual void RecursiveRenameInternal(ObservableComposable composable, Action renamedAction)
  {
    Action<string> onAcceptAction = text =>
    {
      composable.RenameComposite(text);
      if (renamedAction == null)
        return;
      renamedAction();
    };
    if (composable.Composable is IDevice)
    {
      // Devices are checked against the names of all other devices in the store; the composable's
      // own name is excluded, so keeping the current name does not count as a clash.
      IEnumerable<string> source = Utilities.Store.GetAllChildComponents().Where<IComposable>(x => x.ComposableKind == ComposableKind.Device).Where<IComposable>(x => x != composable.Composable).Select<IComposable, string>(x => x.Name);
      this.DialogHost.ShowRenameNameInputDialog(null, "Rename Recursive".Localize(), "Enter a new base name for the hierarchy of composables".Localize(), onAcceptAction, composable.Name, source);
    }
    else
      this.DialogHost.ShowTextInputDialog("Rename Recursive".Localize(), "Enter a new base name for the hierarchy of composables".Localize(), onAcceptAction, composable.Name, 1);
  }

  public ICommand MoveUpCommand { get; set; }

  protected virtual bool MoveUpCommandCanExecute(object parameter) => this.ParentComposable != null;

  /// <summary>
  /// Reordering happens within the parent's links, which is why both move commands need
  /// ParentComposable.
  /// </summary>
  protected virtual void MoveUpCommandExecuted(object parameter) => this.ParentComposable.MoveLinkUp(this.Composable);

  public ICommand MoveDownCommand { get; set; }

  protected virtual bool MoveDownCommandCanExecute(object parameter) => this.ParentComposable != null;

  protected virtual void MoveDownCommandExecuted(object parameter) => this.ParentComposable.MoveLinkDown(this.Composable);

  public ObservableCollection<ComposableContextMenuItemViewModel> Items { get; private set; }

  /// <summary>
  /// Calls from other threads are re-posted to the dispatcher and return right away, so Items is
  /// only changed on the application's dispatcher thread.
  /// </summary>
  public void Rebuild()
  {
    if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
    {
      Application.Current.Dispatcher.BeginInvoke((Delegate) new Action(this.Rebuild));
    }
    else
    {
      // Items is cleared before the null checks, so a missing composable or missing utilities
      // leave an empty menu rather than stale entries.
      this.Items.Clear();
      if (this.Composable == null || this._utilities == null)
        return;
      this.AddItems();
    }
  }

  /// <summary>
  /// Appends one entry per action, each bound to ExecuteComposableActionCommand with the action as
  /// its parameter. lastItemCount marks where the current group started: a separator is added only
  /// when items were appended since then. For example, with lastItemCount 0 and three items present
  /// a separator is inserted, but with no items yet none is added, so the menu never starts with a
  /// separator or shows two in a row.
  /// </summary>
  private void AddComposableActions(IReadOnlyCollection<IComposableActionDescription> composableActions, ref int lastItemCount)
  {
    if (!composableActions.Any<IComposableActionDescription>())
      return;
    if (lastItemCount != this.Items.Count)
      this.Items.Add(new ComposableContextMenuItemViewModel()
      {
        IsSeparator = true
      });
    lastItemCount = this.Items.Count;
    foreach (IComposableActionDescription composableAction in composableActions)
      this.Items.Add(new ComposableContextMenuItemViewModel()
      {
        Header = new LazyLocalizationString(composableAction.DisplayName),
        Command = this.ExecuteComposableActionCommand,
        CommandParameter = composableAction
      });
  }

  /// <summary>
  /// Fills Items in a fixed order. Read-only menus show only the actions marked for the initialized
  /// state. Editable menus show, in this order: add submenus, equipment commands, change-type and
  /// rename, device commands, the remaining actions, and for non-root composables Remove and Move.
  /// </summary>
  protected virtual void AddItems()
  {
    int lastItemCount = 0;
    // An action is listed only when it is visible, and, when it is service-mode-only, only while
    // the application is in service mode.
    List<IComposableAction> contextMenuActions = this.Composable.Composable.GetComposableActions().Where<IComposableAction>(x => x.IsVisible && (!x.IsServiceModeOnly || App.ServiceMode)).ToList<IComposableAction>();
    if (!this.IsEditable)
    {
      this.AddComposableActions(contextMenuActions.Where<IComposableAction>(x => x.InInitializedStateOnly).ToList<IComposableAction>(), ref lastItemCount);
    }
    else
    {
      ComposableContextMenuItemViewModel addNewMenuItem = new ComposableContextMenuItemViewModel()
      {
        Header = "Add New".ToLocalizableText()
      };
      ComposableContextMenuItemViewModel addExistingMenuItem = new ComposableContextMenuItemViewModel()
      {
        Header = "Add Existing".ToLocalizableText()
      };
      // Links that cannot take another child, or that have kind None, get no submenus; the others
      // are processed in SortOrder.
      foreach (IComposableLink composableLink in this.Composable.Composable.ComposableLinks.Where<IComposableLink>(l => l.CanAddLink() && l.Kind != ComposableKind.None).OrderBy<IComposableLink, int>(l => l.SortOrder))
      {
        if (this.AddNewCommand != null)
        {
          ComposableContextMenuTypedItemViewModel contextMenuItemViewModel = new ComposableContextMenuTypedItemViewModel()
          {
            Header = composableLink.Kind.ToString().ToLocalizableText(),
            ComposableKind = composableLink.Kind
          };
          List<string> availableComposableTypes = this.GetAvailableComposableTypes(composableLink);
          IEnumerable<ComposableContextMenuItemViewModel> collection;
          // Device types are grouped by DisplayCategory into one submenu per category, each
          // holding its types sorted by header.
          if (composableLink.Kind == ComposableKind.Device)
          {
            Dictionary<ComposableContextMenuTypedItemViewModel, ComposableContextMenuTypedItemViewModel[]> dictionary = availableComposableTypes.Select<string, DeviceInfo>(x => new DeviceInfo(x, this.Utilities.Builder)).GroupBy<DeviceInfo, string>(x => x.DisplayCategory).ToDictionary<IGrouping<string, DeviceInfo>, ComposableContextMenuTypedItemViewModel, ComposableContextMenuTypedItemViewModel[]>(x => new ComposableContextMenuTypedItemViewModel()
            {
              Header = x.Key.ToLocalizableText(),
              ComposableKind = composableLink.Kind
            }, x => x.Select<DeviceInfo, ComposableContextMenuTypedItemViewModel>(y => new ComposableContextMenuTypedItemViewModel()
            {
              Header = y.DisplayName.ToLocalizableText(),
              ComposableKind = composableLink.Kind,
              Type = y.DeviceDescription,
              Command = this.AddNewCommand,
              CommandParameter = new ComposableContextMenuViewModel.AddNewCommandParameter()
              {
                Kind = composableLink.Kind,
                Type = y.DeviceDescription
              }
            }).OrderBy<ComposableContextMenuTypedItemViewModel, string>(y => y.Header.ToString()).ToArray<ComposableContextMenuTypedItemViewModel>());
            // Under a ProfiledDevice link, device types that cannot be resolved, or that are
            // themselves ProfiledDevice types, are left out.
            bool isProfiled = composableLink.Composable is ProfiledDevice;
            foreach (KeyValuePair<ComposableContextMenuTypedItemViewModel, ComposableContextMenuTypedItemViewModel[]> keyValuePair in dictionary)
            {
              foreach (ComposableContextMenuTypedItemViewModel contextMenuTypedItemViewModel in keyValuePair.Value)
              {
                if (isProfiled && contextMenuTypedItemViewModel.ComposableKind == ComposableKind.Device)
                {
                  IComposableType type = this._utilities.Builder.GetType(contextMenuTypedItemViewModel.ComposableKind, contextMenuTypedItemViewModel.Type);
                  if (type == null || typeof (ProfiledDevice).IsAssignableFrom(type.Type))
                    continue;
                }
                keyValuePair.Key.Items.Add(contextMenuTypedItemViewModel);
              }
            }
            collection = dictionary.Keys.OrderBy<ComposableContextMenuTypedItemViewModel, string>(x => x.Header.ToString());
          }
          else
            collection = availableComposableTypes.Select<string, ComposableContextMenuTypedItemViewModel>(x => new ComposableContextMenuTypedItemViewModel()
            {
              Header = this._utilities.Builder.GetTypes(x)[0].DisplayName.ToLocalizableText(),
              ComposableKind = composableLink.Kind,
              Type = x,
              Command = this.AddNewCommand,
              CommandParameter = new ComposableContextMenuViewModel.AddNewCommandParameter()
              {
                Kind = composableLink.Kind,
                Type = x
              }
            }).OrderBy<ComposableContextMenuTypedItemViewModel, string>(x => x.Header.ToString());
          // A kind submenu is added only when it has at least one type to offer.
          if (collection.Any<ComposableContextMenuItemViewModel>())
          {
            foreach (ComposableContextMenuItemViewModel childItem in collection)
              contextMenuItemViewModel.Items.Add(childItem);
            addNewMenuItem.Items.Add(contextMenuItemViewModel);
          }
        }
        if (this.AddExistingCommand != null)
        {
          ComposableContextMenuTypedItemViewModel contextMenuItemViewModel = new ComposableContextMenuTypedItemViewModel()
          {
            Header = composableLink.Kind.ToString().ToLocalizableText(),
            ComposableKind = composableLink.Kind
          };
          // Candidates must have the link's kind, one of its compatible type names when any are
          // set, not already be children, and pass CanAddExisting; they are sorted by name.
          List<IComposable> list = this._utilities.Store.GetAllChildComponents().Where<IComposable>(x => x.ComposableKind == composableLink.Kind && composableLink.Kind != ComposableKind.None && (composableLink.CompatibleNames == null || ((IEnumerable<string>) composableLink.CompatibleNames).Contains<string>(x.ComposableType))).Except<IComposable>(this.Composable.Composable.GetChildComponents()).Where<IComposable>(c => this.Composable.Composable.CanAddExisting(c)).OrderBy<IComposable, string>(c => c.Name).ToList<IComposable>();
          foreach (IComposable existingComposable in list)
          {
            LazyLocalizationString localizationString = null;
            // When another candidate has the same name, the entry gets a SubHeader. It holds only
            // the part of the first root path that tells this candidate apart from its namesakes.
            List<IComposable> namesakes = list.Where<IComposable>(x => x != existingComposable && x.Name == existingComposable.Name).ToList<IComposable>();
            // Include more path items whenever a composable with the same name exists.
            if (namesakes.Count > 0)
            {
                // Each path is the name sequence of the first entry from GetPathsToRoots,
                // reversed; a composable without a path yields an empty array.
                var existingPaths = namesakes.Select(x => x.GetPathsToRoots().FirstOrDefault()?.Select(c => c.Name).Reverse().ToArray() ?? Array.Empty<string>()).ToArray();
                List<string> minimalPath = (existingComposable.GetPathsToRoots().FirstOrDefault()?.Select(x => x.Name).Reverse().ToArray() ?? Array.Empty<string>()).ToList();

                int iterations = 0;

                // Remove irrelevant portion from beginning.
                while (minimalPath.Count > 0 && existingPaths.All(x => x.Length > iterations && x[iterations] == minimalPath[0]))
                {
                    minimalPath.RemoveAt(0);
                    iterations++;
                }

                // Remove irrelevant portion from end.
                iterations = 0;
                // Trailing names shared by every namesake path are dropped the same way. In the
                // example, Cam goes next, and RackB stops the loop because it differs from RackA,
                // leaving RackA.
                while (minimalPath.Count > 0 && existingPaths.All(x => x.Length > iterations && x[x.Length - 1 - iterations] == minimalPath[minimalPath.Count - 1]))
                {
                    minimalPath.RemoveAt(minimalPath.Count - 1);
                    iterations++;
                }

                // The remaining names are joined with dots into "in RackA"; when nothing remains,
                // the entry has no SubHeader.
                if (minimalPath.Count > 0)
                  localizationString = new LocalizableText(false, "in {0}", minimalPath.JoinToLocalizableText("."));
            }
            contextMenuItemViewModel.Items.Add(new ComposableContextMenuTypedItemViewModel()
            {
              Header = new LazyLocalizationString(existingComposable.Name),
              SubHeader = localizationString,
              ComposableKind = existingComposable.ComposableKind,
              Type = existingComposable.ComposableType,
              Command = this.AddExistingCommand,
              CommandParameter = existingComposable
            });
          }
          if (contextMenuItemViewModel.Items.Any<ComposableContextMenuItemViewModel>())
            addExistingMenuItem.Items.Add(contextMenuItemViewModel);
        }
      }
      if (addNewMenuItem.Items.Any<ComposableContextMenuItemViewModel>())
      {
        // When only one kind submenu exists, its children are lifted directly into Add New. For
        // example, a composable with only a device link shows the device categories one level
        // higher.
        if (addNewMenuItem.Items.Count == 1 && addNewMenuItem.Items[0].Items.Any<ComposableContextMenuItemViewModel>())
        {
          ComposableContextMenuItemViewModel menuItemViewModel = addNewMenuItem.Items[0];
          addNewMenuItem.Items.Remove(menuItemViewModel);
          foreach (ComposableContextMenuItemViewModel entry in menuItemViewModel.Items)
            addNewMenuItem.Items.Add(entry);
        }
        this.Items.Add(addNewMenuItem);
      }
      if (addExistingMenuItem.Items.Any<ComposableContextMenuItemViewModel>())
      {
        if (addExistingMenuItem.Items.Count == 1 && addExistingMenuItem.Items[0].Items.Any<ComposableContextMenuItemViewModel>())
        {
          ComposableContextMenuItemViewModel menuItemViewModel = addExistingMenuItem.Items[0];
          addExistingMenuItem.Items.Remove(menuItemViewModel);
          foreach (ComposableContextMenuItemViewModel entry in menuItemViewModel.Items)
            addExistingMenuItem.Items.Add(entry);
        }
        this.Items.Add(addExistingMenuItem);
      }
      // Import and Scan are offered only on equipment.
      if (this.ImportDeviceCommand != null && this.Composable.Composable is IEquipment)
        this.Items.Add(new ComposableContextMenuItemViewModel()
        {
          Header = "Import Device...".ToLocalizableText(),
          Command = this.ImportDeviceCommand
        });
      if (this.ScanForDevicesCommand != null && this.Composable.Composable is IEquipment)
        this.Items.Add(new ComposableContextMenuItemViewModel()
        {
          Header = "Scan...".ToLocalizableText(),
          Command = this.ScanForDevicesCommand
        });
      // Since && binds tighter than ||, this group is started when a retype is possible under a
      // parent, or whenever the rename command exists.
      if (this.ChangeTypeCommand != null && this.ParentComposable != null || this.RecursiveRenameCommand != null)
      {
        if (lastItemCount != this.Items.Count)
          this.Items.Add(new ComposableContextMenuItemViewModel()
          {
            IsSeparator = true
          });
        lastItemCount = this.Items.Count;
        // Devices are not offered a type change.
        if (this.ChangeTypeCommand != null && this.ParentComposable != null && !(this.Composable.Composable is IDevice))
        {
          ComposableContextMenuItemViewModel contextMenuItemViewModel = new ComposableContextMenuItemViewModel()
          {
            Header = "Change Type".ToLocalizableText()
          };
          // Each parent yields the types its link to this composable allows. These sets are
          // intersected, and the current type is then removed. For example, {X, Y, Z} from one
          // parent and {Y, Z} from another give {Y, Z}; with the current type Y, only Z is listed.
          List<IEnumerable<string>> list = this.Composable.Composable.ParentComponents.Values.Select<IComposable, IComposableLink>(parent => ComposableReflector.GetComposableLink(parent, this.Composable.Composable)).Select<IComposableLink, IEnumerable<string>>(link => this.GetAvailableComposableTypes(link).AsEnumerable<string>()).ToList<IEnumerable<string>>();
          if (list.Any<IEnumerable<string>>())
          {
            foreach (ComposableContextMenuTypedItemViewModel typeItem in list.Skip<IEnumerable<string>>(1).Aggregate<IEnumerable<string>, IEnumerable<string>>(list.First<IEnumerable<string>>(), (current, av) => current.Intersect<string>(av)).Except<string>(new string[1]
            {
              this.Composable.Composable.ComposableType
            }).Select<string, ComposableContextMenuTypedItemViewModel>(type => new ComposableContextMenuTypedItemViewModel()
            {
              Header = this._utilities.Builder.GetTypes(type)[0].DisplayName.ToLocalizableText(),
              ComposableKind = this.Composable.Composable.ComposableKind,
              Type = type,
              Command = this.ChangeTypeCommand,
              CommandParameter = type
            }).OrderBy<ComposableContextMenuTypedItemViewModel, string>(x => x.Header.ToString()))
              contextMenuItemViewModel.Items.Add(typeItem);
            if (contextMenuItemViewModel.Items.Any<ComposableContextMenuItemViewModel>())
              this.Items.Add(contextMenuItemViewModel);
          }
        }
        if (this.RecursiveRenameCommand != null)
          this.Items.Add(new ComposableContextMenuItemViewModel()
          {
            Header = "Rename Recursive...".ToLocalizableText(),
            Command = this.RecursiveRenameCommand
          });
      }
      // The device commands below only forward to the main view model and are shown by the
      // composable's capabilities: devices, spectrometers, or address handling.
      if (this.ExtendDeviceFromFileCommand != null && this.Composable.Composable is IDevice)
        this.Items.Add(new ComposableContextMenuItemViewModel()
        {
          Header = "Extend from file...".ToLocalizableText(),
          Command = this.ExtendDeviceFromFileCommand
        });
      if (this.ExtendDeviceFromSpectrometerCommand != null && this.Composable.Composable is ISpectrometerDevice)
        this.Items.Add(new ComposableContextMenuItemViewModel()
        {
          Header = "Extend from spectrometer...".ToLocalizableText(),
          Command = this.ExtendDeviceFromSpectrometerCommand
        });

      if (this.ChangeDeviceIPAddressCommand != null && this.Composable.Composable is IDeviceAddressHandling)
        this.Items.Add(new ComposableContextMenuItemViewModel()
        {
          Header = "Change IP Address...".ToLocalizableText(),
          Command = this.ChangeDeviceIPAddressCommand
        });
      if (this.DisplayDeviceInfoCommand != null && this.Composable.Composable is ISpectrometerDevice)
        this.Items.Add(new ComposableContextMenuItemViewModel()
        {
          Header = "DisplayDeviceInfo...".ToLocalizableText(),
          Command = this.DisplayDeviceInfoCommand
        });
      // Actions not restricted to the initialized state come after the device commands, in their
      // own separated group.
      this.AddComposableActions(contextMenuActions.Where<IComposableAction>(x => !x.InInitializedStateOnly).ToList<IComposableAction>(), ref lastItemCount);
      // A root composable has no parent to unlink from or reorder within, so the menu ends here.
      if (this.ParentComposable == null)
        return;
      if (lastItemCount != this.Items.Count)
        this.Items.Add(new ComposableContextMenuItemViewModel()
        {
          IsSeparator = true
        });
      lastItemCount = this.Items.Count;
      if (this.RemoveCommand != null)
        this.Items.Add(new ComposableContextMenuItemViewModel()
        {
          Header = "Remove".ToLocalizableText(),
          Command = this.RemoveCommand,
          CommandParameter = this.ParentComposable
        });
      // Move entries are offered only when the parent reports that the link can actually move in
      // that direction.
      bool canMoveUp = this.MoveUpCommand != null && this.ParentComposable.Composable.CanMoveLinkUp(this.Composable.Composable);
      bool canMoveDown = this.MoveDownCommand != null && this.ParentComposable.Composable.CanMoveLinkDown(this.Composable.Composable);
      if (!canMoveUp && !canMoveDown)
        return;
      // lastItemCount is not updated after this separator because no further groups follow.
      if (lastItemCount != this.Items.Count)
        this.Items.Add(new ComposableContextMenuItemViewModel()
        {
          IsSeparator = true
        });
      if (canMoveUp)
        this.Items.Add(new ComposableContextMenuItemViewModel()
        {
          Header = "Move Up".ToLocalizableText(),
          Command = this.MoveUpCommand,
          CommandParameter = this.ParentComposable
        });
      if (!canMoveDown)
        return;
      this.Items.Add(new ComposableContextMenuItemViewModel()
      {
        Header = "Move Down".ToLocalizableText(),
        Command = this.MoveDownCommand,
        CommandParameter = this.ParentComposable
      });
    }
  }

  /// <summary>
  /// Lists the type names offered for a link. A null link yields an empty list. Otherwise the
  /// kind's types pass the include and exclude filters from the main view model's branding info,
  /// service-mode-only types are dropped outside service mode, and a non-empty CompatibleNames list
  /// narrows the result further.
  /// </summary>
  private List<string> GetAvailableComposableTypes(IComposableLink link)
  {
    if (link == null)
      return new List<string>();
    var supportedDevices = link.Kind.GetTypes(_utilities.Builder, MainViewModel.Instance.OmcSmcBrandingInfo.ComposableTypeIncludeFilter?.ToArray(),
      MainViewModel.Instance.OmcSmcBrandingInfo.ComposableTypeExcludeFilter?.ToArray());
    if (!App.ServiceMode)
      supportedDevices = supportedDevices.Where<IComposableType>(x => !x.ServiceModeOnly).ToArray<IComposableType>();

    return link.CompatibleNames == null || link.CompatibleNames.Length == 0 ? supportedDevices.Select<IComposableType, string>(x => x.Name).ToList<string>() : supportedDevices.Select<IComposableType, string>(x => x.Name).Where<string>(type => link.CompatibleNames.Contains<string>(type)).ToList<string>();
  }

  /// <summary>
  /// Changing the value rebuilds the menu and refreshes RemoveCommand, whose CanExecute depends on
  /// this flag.
  /// </summary>
  public bool IsEditable
  {
    get => this._isEditable;
    set
    {
      if (value == this._isEditable)
        return;
      this._isEditable = value;
      this.OnPropertyChanged(nameof (IsEditable));
      this.Rebuild();
      this.UpdateCommands(new ICommand[1]
      {
        this.RemoveCommand
      });
    }
  }

  /// <summary>
  /// Menus start editable.
  /// </summary>
  private bool _isEditable = true;

  /// <summary>
  /// The local commands are bound to the virtual handlers, so subclasses can change their
  /// behaviour. The device commands forward to the main view model's commands and look them up on
  /// each call.
  /// </summary>
  public ComposableContextMenuViewModel()
  {
    this.Items = new ObservableCollection<ComposableContextMenuItemViewModel>();
    this.AddNewCommand = new RelayCommand(new Action<object>(this.AddNewCommandExecuted), new Func<object, bool>(this.AddNewCommandCanExecute));
    this.AddExistingCommand = new RelayCommand(new Action<object>(this.AddExistingCommandExecuted), new Func<object, bool>(this.AddExistingCommandCanExecute));
    this.ChangeTypeCommand = new RelayCommand(new Action<object>(this.ChangeTypeCommandExecuted), new Func<object, bool>(this.ChangeTypeCommandCanExecute));
    this.RecursiveRenameCommand = new RelayCommand(new Action<object>(this.RecursiveRenameCommandExecuted), new Func<object, bool>(this.RecursiveRenameCommandCanExecute));
    this.RemoveCommand = new RelayCommand(new Action<object>(this.RemoveCommandExecuted), new Func<object, bool>(this.RemoveCommandCanExecute));
    this.MoveUpCommand = new RelayCommand(new Action<object>(this.MoveUpCommandExecuted), new Func<object, bool>(this.MoveUpCommandCanExecute));
    this.MoveDownCommand = new RelayCommand(new Action<object>(this.MoveDownCommandExecuted), new Func<object, bool>(this.MoveDownCommandCanExecute));
    this.ImportDeviceCommand = new RelayCommand(p => MainViewModel.Instance.ImportDeviceCommand.Execute(p), p => MainViewModel.Instance.ImportDeviceCommand.CanExecute(p));
    this.ExtendDeviceFromFileCommand = new RelayCommand(p => MainViewModel.Instance.ExtendDeviceFromFileCommand.Execute(p), p => MainViewModel.Instance.ExtendDeviceFromFileCommand.CanExecute(p));
    this.ExtendDeviceFromSpectrometerCommand = new RelayCommand(p => MainViewModel.Instance.ExtendDeviceFromSpectrometerCommand.Execute(p), p => MainViewModel.Instance.ExtendDeviceFromSpectrometerCommand.CanExecute(p));
    this.DisplayDeviceInfoCommand = new RelayCommand(p => MainViewModel.Instance.DisplayDeviceInfoCommand.Execute(p), p => MainViewModel.Instance.DisplayDeviceInfoCommand.CanExecute(p));

    this.ChangeDeviceIPAddressCommand = new RelayCommand(p => MainViewModel.Instance.ChangeDeviceIPAddressCommand.Execute(p),
         p => MainViewModel.Instance.ChangeDeviceIPAddressCommand.CanExecute(p));

    this.ScanForDevicesCommand = new RelayCommand(p => MainViewModel.Instance.ScanForDevicesCommand.Execute(p),
         p => MainViewModel.Instance.ScanForDevicesCommand.CanExecute(p));
    
    
    this.ExecuteComposableActionCommand = new RelayCommand(parameter => this.ExecuteComposableAction((IComposableAction) parameter));
  }

  /// <summary>
  /// Hook called after an action reports a modified configuration; it does nothing in this class.
  /// </summary>
  protected virtual void SetIsModified()
  {
  }

  /// <summary>
  /// Parameter carried by Add New entries: the link kind and the type name used to look up the
  /// builder type.
  /// </summary>
  protected class AddNewCommandParameter
  {
    public ComposableKind Kind;
    public string Type;
  }
}
