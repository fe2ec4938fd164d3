/*
 * Lets the user pick a service to connect to and tracks progress in a small state machine: Init,
 * then Select, then Connect. On the first Navigate it shows a busy form and, on a background task,
 * either connects to the given auto-connect address or scans for services. The scan then shows the
 * selection form unless a connection has already begun. In Select, a 5-second timer scans again.
 * While auto-connect is on, each scan connects to the default service if it is found and not in
 * use. The actual connect and disconnect are the delegates passed in, and GoBack while connected
 * disconnects and returns to selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Interfaces;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using Update.UpdateApi;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceSelection;

public class ServiceSelectionPageViewModel : HeaderedPageViewModelBase
{
    /// <summary>
    /// Holds one of the InternalStates values. It is read by background tasks, the timer and UI
    /// handlers without any locking.
    /// </summary>
    private int _internalState = InternalStates.Init;

    private readonly IntervalActionHelper _availableServicesRefreshTimer;

    /// <summary>
    /// Set to true only on the first Navigate. Choosing a default or starting any connection sets
    /// it to false, and after that scans never auto-connect.
    /// </summary>
    private bool _autoConnectEnabled;
    private bool _showBusyForm;
    private bool _showSelectServiceForm;
    private bool _isScanning;

    public ServiceSelectionPageViewModel(IServiceConnectionProvider connectionProvider, int expectedProtocolVersion, VersionInfo expectedVersion, MessageDialogHostViewModel dialogHost, Action<IServiceDescription, string> connect, Action disconnect, Action setReadyToShow, string autoConnectAddress)
    {
        ConnectionProvider = connectionProvider;
        ExpectedProtocolVersion = expectedProtocolVersion;
        ExpectedVersion = expectedVersion;
        DialogHost = dialogHost;
        Connect = connect;
        Disconnect = disconnect;
        SetReadyToShow = setReadyToShow;
        AutoConnectAddress = autoConnectAddress;

        // The CanExecute checks read the current selection, so UpdateCommands runs after selection
        // or default changes.
        SetAsDefaultServiceCommand = new RelayCommand(SetAsDefault, SetAsDefaultCanExecute);
        UnsetAsDefaultServiceCommand = new RelayCommand(UnsetAsDefault, UnsetAsDefaultCanExecute);

        // OnManual is passed in as the callback that opens the manual address dialog.
        AvailableServices = new AvailableServicesListViewModel(DialogHost, OnManual, true);
        AvailableServices.SelectedItemChanged += AvailableServicesSelectedItemChanged;
        AvailableServices.ItemClicked += AvailableServicesItemClicked;

        // The state is checked both before and after scanning. Once the page has left Select, the
        // timer turns itself off and no scan is made.
        _availableServicesRefreshTimer = new IntervalActionHelper(TimeSpan.FromSeconds(5), delegate
        {
            _availableServicesRefreshTimer.IsEnabled = _internalState is InternalStates.Select;

            if (_availableServicesRefreshTimer.IsEnabled)
            {
                ScanAvailableServices();
            }

            // Checked again because the state may have changed during the scan, for example if a
            // connection started.
            _availableServicesRefreshTimer.IsEnabled = _internalState is InternalStates.Select;
        });
    }

    public IServiceConnectionProvider ConnectionProvider { get; }
    public int ExpectedProtocolVersion { get; }
    public VersionInfo ExpectedVersion { get; }
    public MessageDialogHostViewModel DialogHost { get; }
    public Action<IServiceDescription, string> Connect { get; }
    public Action Disconnect { get; }
    public Action SetReadyToShow { get; }
    public string AutoConnectAddress { get; }

    public bool ShowBusyForm
    {
        get { return _showBusyForm; }
        private set
        {
            if (value == _showBusyForm) { return; }
            _showBusyForm = value;
            OnPropertyChanged();
        }
    }

    public bool ShowSelectServiceForm
    {
        get { return _showSelectServiceForm; }
        private set
        {
            if (value == _showSelectServiceForm) { return; }
            _showSelectServiceForm = value;
            OnPropertyChanged();
        }
    }

    public AvailableServicesListViewModel AvailableServices { get; }

    private void AvailableServicesSelectedItemChanged(object sender, EventArgs e)
    {
        UpdateCommands();
    }

    /// <summary>
    /// An item marked missing is connected by its computer name, used as an address. Any other item
    /// is connected by its service description.
    /// </summary>
    private void AvailableServicesItemClicked(object sender, AvailableServicesListViewModel.ItemClickedEventArgs e)
    {
        if (e.Item.IsMissing)
        {
            ConnectInternal(null, e.Item.Model.ComputerName);
        }
        else
        {
            ConnectInternal(e.Item.Model, null);
        }
    }

    /// <summary>
    /// Runs on a background thread. The list update, the auto-connect and onCompleted are
    /// marshalled to the UI thread. A failed scan is swallowed, but onCompleted still runs on the
    /// UI thread so the page can leave the busy form.
    /// </summary>
    private void ScanAvailableServices(Action onCompleted = null)
    {
        List<IServiceDescription> services;
        IsScanning = true;
        try
        {
            // ToList takes a fixed snapshot before switching to the UI thread, so the list update
            // and the auto-connect lookup see the same services.
            services = ConnectionProvider.GetAvailableServices().ToList();
            ThreadingOperations.BeginInvokeInAppThread(delegate
            {
                AvailableServices.Update(DefaultService, ConnectionProvider.CurrentService, services, ExpectedProtocolVersion, ExpectedVersion);

                if (_autoConnectEnabled && DefaultService != null)
                {
                    // The default is matched by its Equals method. A service that is found but in
                    // use is not auto-connected.
                    var availableService = services.FirstOrDefault(DefaultService.Equals);

                    if (availableService != null && !availableService.IsInUse)
                    {
                        // The freshly scanned description is stored as the new default before
                        // connecting with it.
                        ConnectInternal(DefaultService = availableService);
                    }
                }

                onCompleted?.Invoke();
            });
        }
        catch
        {
            // Without this, a failed first scan would leave the page stuck on the busy form,
            // because onCompleted is what shows the selection.
            ThreadingOperations.BeginInvokeInAppThread(delegate { onCompleted?.Invoke(); });
		}
		finally
        {
            // Reset as soon as the background part ends, even though the UI-thread update above
            // may still be queued.
            IsScanning = false;
        }
    }

    public bool IsScanning
    {
        get { return _isScanning; }
        set
        {
            if (value == _isScanning) { return; }
            _isScanning = value;
            OnPropertyChanged();
        }
    }

    public ICommand SetAsDefaultServiceCommand { get; }

    /// <summary>
    /// Auto-connect is turned off so that a later scan does not connect at once to the default just
    /// chosen. Exactly the selected item is then marked as default.
    /// </summary>
    private void SetAsDefault()
    {
        var item = AvailableServices.SelectedItem;

        if (item is null)
        {
            return;
        }

        _autoConnectEnabled = false;

        ConnectionProvider.DefaultService = item.Model;

        AvailableServices.Items.ForEach(x => x.IsDefault = x == item);

        UpdateCommands();
    }

    private bool SetAsDefaultCanExecute()
    {
        // With no selection, null == false is false, so the command stays disabled.
        return AvailableServices.SelectedItem?.IsDefault == false;
    }

    public ICommand UnsetAsDefaultServiceCommand { get; }

    /// <summary>
    /// Clears the default both in the provider and on every list item, so no item keeps a stale
    /// mark.
    /// </summary>
    private void UnsetAsDefault()
    {
        if (AvailableServices.SelectedItem is null)
        {
            return;
        }

        ConnectionProvider.DefaultService = null;

        AvailableServices.Items.ForEach(x => x.IsDefault = false);

        UpdateCommands();
    }

    private bool UnsetAsDefaultCanExecute()
    {
        // With no selection this returns false.
        return AvailableServices.SelectedItem?.IsDefault ?? false;
    }

    private void InitPageHeader()
    {
        // The header is built once. ShowSelectService runs again after each GoBack, and this early
        // return keeps the items from being rebuilt.
        if (Header.NavigationBar.HasItems) return;

        Header.NavigationBar.Items = new UIObservableCollection<PageHeaderNavigationBarItemViewModel>
        {
            new()
            {
                Label = "ServiceSelection".ToLocalizableText(),
                IsEnabled = false,
                IsSeparatorVisible = false
            }
        };

        Header.CommandBar.Items = new UIObservableCollection<PageHeaderCommandBarItemViewModel>
        {
            new()
            {
                Command = SetAsDefaultServiceCommand,
                IconKey = "ServiceSelectionSetDefaultIcon",
                LabelKey = "Set default",
            },
            new()
            {
                Command = UnsetAsDefaultServiceCommand,
                IconKey = "ServiceSelectionUnsetDefaultIcon",
                LabelKey = "Unset default",
            },
        };
    }

    public override string NavigateToNameKey { get; } = "ServiceSelection";

    public override void OnBeforeActivate(FrameNavigationArgs args)
    {
        // Only the first Navigate, while the state is still Init, starts the process. Later
        // Navigates change nothing here.
        if (args.NavigationMethod is FrameNavigationMethod.Navigate && _internalState is InternalStates.Init)
        {
            _autoConnectEnabled = true;
            ShowBusyForm = true;
            Task.Factory.StartNew(delegate
            {
                // An auto-connect address skips the scan completely. The busy form stays until the
                // Connect delegate moves the app on.
                if (!string.IsNullOrEmpty(AutoConnectAddress))
                {
                    ConnectInternal(null, AutoConnectAddress);
                }
                else
                {
                    ScanAvailableServices(delegate
                    {
                        // A scan that auto-connected has already set Connect, so the selection
                        // form is not shown.
                        if (_internalState is InternalStates.Connect)
                        {
                            return;
                        }

                        ShowSelectService();
                        SetReadyToShow?.Invoke();
                    });
                }
            });
        }
        else if (args.NavigationMethod == FrameNavigationMethod.GoBack && _internalState is InternalStates.Connect)
        {
            // Going back while connected disconnects first and then returns to Select, which also
            // restarts the refresh timer.
            Disconnect();
            ShowSelectService();
        }
    }

    /// <summary>
    /// Leaving the page clears the selection and stops the timer but keeps the current state.
    /// </summary>
    public override void OnDeactivate(FrameNavigationArgs args)
    {
        AvailableServices.ClearSelection();

        _availableServicesRefreshTimer.IsEnabled = false;
    }

    /// <summary>
    /// Reads and writes go straight to the connection provider, so the default is stored only
    /// there.
    /// </summary>
    private IServiceDescription DefaultService
    {
        get => ConnectionProvider.DefaultService;
        set => ConnectionProvider.DefaultService = value;
    }

    /// <summary>
    /// Ignored while a connection is in progress. Otherwise the address entered in the dialog is
    /// connected by name.
    /// </summary>
    private void OnManual()
    {
        if (_internalState is InternalStates.Connect)
        {
            return;
        }

        DialogHost.ShowTextInputDialog(
            MessageDialogCommonSymbol.New,
            "Manual connect".Localize(),
            "Please enter the IP address or name of the computer to connect to".Localize(),
            address => ConnectInternal(null, address),
            1);
    }

    /// <summary>
    /// Entering Connect before starting the task ignores any further requests from clicks, the
    /// manual dialog, the timer or auto-connect. Only ShowSelectService leaves this state. Connect
    /// itself runs on the thread pool.
    /// </summary>
    private void ConnectInternal(IServiceDescription serviceDescription, string serviceAddress = null)
    {
        if (_internalState is InternalStates.Connect)
        {
            return;
        }

        _internalState = InternalStates.Connect;
        _autoConnectEnabled = false;

        Task.Run(delegate { Connect(serviceDescription, serviceAddress); });
    }

    /// <summary>
    /// Enables the refresh timer last, after the state is already Select, so its callback sees
    /// Select and goes on scanning.
    /// </summary>
    private void ShowSelectService()
    {
        _internalState = InternalStates.Select;
        ShowBusyForm = false;
        ShowSelectServiceForm = true;
        InitPageHeader();
        _availableServicesRefreshTimer.IsEnabled = true;
    }

    /// <summary>
    /// Plain int constants compared with is. The class exists only to group these three values.
    /// </summary>
    private abstract class InternalStates
    {
        public const int Init = 0;
        public const int Select = 1;
        public const int Connect = 2;
    }
}
