using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Data;
using CALREFEN.Composables.UI;
using CALREFEN.Config;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Storage;
using CALREFEN.UI.Base;
using CALREFEN.UI.Data;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.Measurement;
using Application = System.Windows.Application;
using TextBox = System.Windows.Controls.TextBox;
using InputManager = CALREFEN.Toolkit.InputManager;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MainViewModel : ViewModelBase, ILocalizableViewModel
    {
        #region SSM

        private static DriverApplicationManager _externalApplicationManager;
        private static ConfigurationInfo _configurationInfo;

        #endregion Singelton

        #region CALREFENManagement Command Line Support

        private const string SmcCommandLineOption = "-smc";            // runs as SMC
        private const string OmcCommandLineOption = "-omc";            // runs as OMC
        private const string OmcModeAppConfigOption = "OMCMode";            // in order to provide this to our customers, we also need an option in the config file
        private const string NoBrandingCommandLineOption = "-nobranding";

        #endregion CALREFENManagement Command Line Support

        #region Brandable

        public Base.OmcSmcBrandingInfo OmcSmcBrandingInfo { get; }

        #endregion Brandable

        #region Read Only

        private bool _isReadOnlyMode;

        #endregion Read Only

        #region Localizable

        private string _aboutButtonText;

        #endregion Localizable

        #region Application Name Info

        private string _appName;
        private string _appShortName;

        #endregion Application Name Info

        #region Panes

        private ObservableCollection<MainPaneViewModel> _panes;
        private MainPaneViewModel _selectedPane;

        #endregion Panes

        #region Measurements

        private MeasurementPaneViewModel _measurementPane;

        #endregion Measurements

        #region Utilities

        private ComposableUtilities _utilities;

        #endregion Utilities

        #region Configuration
        
        private ObservableComposable _root;
        private ObservableApplicationController _applicationController;
        private PropertyChangedReactor<IEquipment> _applicationControllerEquipmentChangedReactor;
        private ObservableEquipment _equipment;
        private string _configurationTitle;
        private bool _isModified;
        private bool _canSaveAs;
        private bool _isSmc;

        #endregion Configuration

        #if DEBUG
        private bool TestSupportRequest = false;       //change this for special debugging use cases
        #endif


        #region Service Mode

        public bool IsInServiceMode
        {
            get { return App.ServiceMode; }
            set
            {
                if (value == IsInServiceMode)
                    return;

                App.ServiceMode = value;
                OnPropertyChanged();

                if (SelectedPane is ConfigurationPaneViewModel selectedPane)
                {
                    var configurationProperties = selectedPane.PropertyGrid?.Provider?.Composable;
                    if (configurationProperties != null)
                    {
                        configurationProperties.Composable.RefreshConfigurationProperties();
                        configurationProperties.SyncConfigurationProperties();
                    }
                }
                else if (SelectedPane is SMCConfigurationPaneViewModel smcSelectedPane)
                {
                    var configurationProperties = smcSelectedPane.PropertyGrid?.Provider?.Composable;
                    if (configurationProperties != null)
                    {
                        configurationProperties.Composable.RefreshConfigurationProperties();
                        configurationProperties.SyncConfigurationProperties();
                    }
                }
            }
        }

        public RelayCommand ToggleServiceModeCommand { get; }
        private void ToggleServiceMode()
        {
            IsInServiceMode = !IsInServiceMode;
        }

        #endregion Service Mode

        #region Read Only

        public bool IsReadOnlyMode
        {
            get { return _isReadOnlyMode; }
            set
            {
                if (value == _isReadOnlyMode)
                    return;

                _isReadOnlyMode = value;
                OnPropertyChanged();

                if (IsSmc)
                {
                    var configurationPane = Panes.OfType<SMCConfigurationPaneViewModel>().FirstOrDefault();
                    if (configurationPane != null)
                        configurationPane.IsEditable = !_isReadOnlyMode;
                }
                else
                {
                    var configurationPane = Panes.OfType<ConfigurationPaneViewModel>().FirstOrDefault();
                    if (configurationPane != null)
                        configurationPane.IsEditable = !_isReadOnlyMode;
                }

                UpdateCommands();
            }
        }
        #endregion Read Only

        #region Localizable
        public AboutBoxViewModel AboutBox { get; }
        public string AboutButtonText
        {
            get { return _aboutButtonText; }
            set
            {
                if (value == _aboutButtonText)
                    return;

                _aboutButtonText = value;
                OnPropertyChanged();
            }
        }
        private void UpdateAboutButtonText() => AboutButtonText = CALREFEN.Babel.StringExtensions.Localize("About");
        public MessageDialogHostViewModel MessageDialogHost { get; }
        public MessageDialogHostViewModel InputRequestDialogHost { get; }

        #endregion Localizable

        #region Application Name Info

        public string AppName
        {
            get { return _appName; }
            set
            {
                if (value == _appName)
                    return;

                _appName = value;
                OnPropertyChanged();
                this.AboutBox.AppName = _appName;
            }
        }
        private void UpdateAppNames()
        {
            string appName = this.IsSmc ? CALREFEN.Babel.StringExtensions.Localize("TitleSpectrometerConsole") : CALREFEN.Babel.StringExtensions.Localize("TitleCALREFENConsole");
            if (!string.IsNullOrWhiteSpace(this.OmcSmcBrandingInfo?.AdditionalTitle) &&
                !ApplicationSettings.IsCommandLineArgSpecified(NoBrandingCommandLineOption))
            {
                string additionalTitle = " " + 
                    CALREFEN.Babel.StringExtensions.Localize("AdditionalTitelFor") +
                    " " + this.OmcSmcBrandingInfo.AdditionalTitle;
                appName += additionalTitle;
                this.AppShortName = (this.IsSmc ? "SMC" : "OMC") + additionalTitle;
            }
            else
            {
                this.AppShortName = appName;
            }
            this.AppName = appName;
        }

        public string AppShortName
        {
            get { return _appShortName; }
            set
            {
                if (value == _appShortName)
                    return;

                _appShortName = value;
                OnPropertyChanged();
            }
        }

        #endregion Application Name Info

        #region Panes

        public ObservableCollection<MainPaneViewModel> Panes
        {
            get { return _panes; }
            set
            {
                if (value == _panes)
                    return;

                _panes = value;
                OnPropertyChanged();

                MeasurementPane = _panes?.FirstOrDefault(pane => pane is MeasurementPaneViewModel) as MeasurementPaneViewModel;
            }
        }
        public MainPaneViewModel SelectedPane
        {
            get { return _selectedPane; }
            set
            {
                if (value == _selectedPane)
                    return;

                var oldPane = _selectedPane;
                _selectedPane = value;
                OnPropertyChanged();

                oldPane?.NotifyIsSelectedChanged();
                _selectedPane?.NotifyIsSelectedChanged();

                if (SelectedPane is MeasurementPaneViewModel measurementPane && Equipment != null)
                {
                    measurementPane.UpdateAxisControls();
                    Equipment.SyncFullCollections();
                    if (!Equipment.IsInitialized)
                        foreach (MeasurementConfigurationTreeItemViewModel tivm in measurementPane.MeasurementConfigurationTree.Items)
                        {
                            tivm.Composable.Composable.RefreshConfigurationProperties();
                            tivm.Composable.SyncChildComponents();
                        }
                    measurementPane.UpdateDigitalChannelUsages();
                }
                else if (SelectedPane is ConfigurationPaneViewModel configurationPane)
                {
                    configurationPane.PropertyGrid.Provider?.Composable.Composable.RefreshConfigurationProperties();
                    configurationPane.PropertyGrid.Provider?.Composable.SyncConfigurationProperties();
                }

                // update nextPane direction
                if (SelectedPane == null)
                {
                    IsNextPaneForward = true;
                }
                else
                {
                    int index = Panes.IndexOf(SelectedPane);
                    if (Panes.Count > 1 && index == Panes.Count - 1)
                    {
                        IsNextPaneForward = false;
                        return;
                    }
                    if (index == 0)
                    {
                        IsNextPaneForward = true;
                    }
                }
            }
        }

        #endregion Panes

        #region Measurements

        public MeasurementPaneViewModel MeasurementPane
        {
            get { return _measurementPane; }
            set
            {
                if (value == _measurementPane)
                    return;

                _measurementPane = value;
                OnPropertyChanged();
            }
        }

        #endregion Measurements

        #region Configuration

        public ObservableComposable Root
        {
            get { return _root; }
            set
            {
                if (value == _root)
                    return;

                var oldRoot = _root;
                _root = value;
                OnPropertyChanged();

                _utilities = Root != null
                             ? new ComposableUtilities(Root.Composable, ApplicationManager?.TypeProvider ?? new ComposableTypeProvider())
                             : null;

                if (IsSmc)
                {
                    foreach (var configurationPane in Panes.OfType<SMCConfigurationPaneViewModel>())
                        configurationPane.Utilities = _utilities;
                }
                else
                {
                    foreach (var configurationPane in Panes.OfType<ConfigurationPaneViewModel>())
                        configurationPane.Utilities = _utilities;
                }

                foreach (var pane in Panes)
                    pane.OnRootChanged(oldRoot, _root);

                // Unwrap Root, exactly one of these is set or neither
                if (_root?.AsApplicationController != null)
                {
                    ApplicationController = _root.AsApplicationController;
                }
                else if (_root?.AsEquipment != null)
                {
                    ApplicationController = null;
                    Equipment = _root.AsEquipment;
                }
                else
                {
                    ApplicationController = null;
                    Equipment = _root?.ChildComponents.Where(x => x.AsEquipment != null).Select(x => x.AsEquipment).FirstOrDefault();
                }

                SaveConfigurationCommand.Update();
                CanSaveAs = Root != null;
            }
        }
        public ObservableApplicationController ApplicationController
        {
            get { return _applicationController; }
            set
            {
                if (value == _applicationController)
                    return;

                _applicationController = value;
                OnPropertyChanged();
            }
        }
        public ObservableEquipment Equipment
        {
            get { return _equipment; }
            set
            {
                if (value == _equipment)
                    return;

                var oldEquipment = _equipment;
                oldEquipment?.DeInit(); // If the user removes equipment while reading, it does not get deinited automatically.
                _equipment = value;
                OnPropertyChanged();

                foreach (var pane in Panes)
                    pane.OnEquipmentChanged(oldEquipment, _equipment);
            }
        }
        public string ConfigurationTitle
        {
            get { return _configurationTitle; }
            set
            {
                if (value == _configurationTitle)
                    return;
                _configurationTitle = value;
                OnPropertyChanged();
            }
        }
        private void UpdateConfigurationTitle()
        {
            var appInfo = LastConfigurationType == ConfigurationType.Application ?
                GetApplicationInfos().FirstOrDefault(x => x.Information == LastConfigurationPath) :
                null;

            ConfigurationTitle = IsNewConfiguration ?
                CALREFEN.Babel.StringExtensions.Localize("CaptionDefaultNewConfigurationName") :
                LastConfigurationType == ConfigurationType.Application ?
                    appInfo != null ?
                        appInfo.Information + " " + CALREFEN.Babel.StringExtensions.Localize("Configuration") :
                        CALREFEN.Babel.StringExtensions.Localize("Application Configuration") :
                    !string.IsNullOrEmpty(LastConfigurationPath) ?
                        new FileInfo(LastConfigurationPath).Name :
                        CALREFEN.Babel.StringExtensions.Localize("No Configuration");
        }

        #endregion Configuration

        #region App

        #region Close

        public ICommand CloseCommand { get; private set; }

        private void Close()
        {
            PromptProceedWithoutSaving(() =>
            {
                ((MainWindow)Application.Current.Windows.OfType<MainWindow>().FirstOrDefault())?.Close();
            });
        }

        #endregion Close

        #region New Configuration

        public ICommand NewConfigurationCommand { get; private set; }
        private void NewConfiguration(object parameter)
        {
            PromptProceedWithoutSaving(() =>
            {
                var menuPopupItem = (NewMenuPopupItem)parameter;

                Root = ObservableComposable.GetOrCreate(ApplicationManager.CreateNewComposable(menuPopupItem.Kind, menuPopupItem.Type));
                ApplicationManager.UnlockLockedSystemConfiguration();
                if (Root?.Composable is ISubComponentCreator creator)
                {
                    Root.ExecuteLinkAction(creator.CreateChildComponents);
                }

                IsModified = true;
                IsReadOnlyMode = false;
                IsNewConfiguration = true;

                LastConfigurationType = ConfigurationType.File;
                LastConfigurationPath = null;
                LastApplicationInfo = null;

                UpdateConfigurationTitle();

                if (ConfigurationInfo != null)
                {
                    ConfigurationInfo.ConfigurationType = LastConfigurationType;
                    ConfigurationInfo.FilePath = LastConfigurationPath;
                    ConfigurationInfo.HasChanges = true;
                }

                UpdateCommands(UnsetConfigurationTypeCommand);
            });
        }
        public void NewConfiguration(ApplicationInfo applicationInfo, SystemConfigurationTemplateInfo template)
        {
            PromptProceedWithoutSaving(() =>
            {
                IComposable composable;
                if (!IsSmc)
                {
                    composable = ApplicationManager.LoadTemplateSystemConfiguration(applicationInfo, template);
                }
                else
                {
                    IComposable equipment = this.ApplicationManager.LoadTemplateEquipment(applicationInfo, template);
                    composable = equipment;

                }
                Root = ObservableComposable.GetOrCreate(composable);
                ApplicationManager.UnlockLockedSystemConfiguration();

                IsModified = true;
                IsReadOnlyMode = false;
                IsNewConfiguration = true;

                LastConfigurationType = ConfigurationType.File;
                LastConfigurationPath = null;
                LastApplicationInfo = applicationInfo.Clone();

                UpdateConfigurationTitle();

                if (ConfigurationInfo != null)
                {
                    ConfigurationInfo.ConfigurationType = LastConfigurationType;
                    ConfigurationInfo.FilePath = LastConfigurationPath;
                    ConfigurationInfo.HasChanges = true;
                }

                UpdateCommands(UnsetConfigurationTypeCommand);
            });
        }

        #endregion New Configuration

        #region Add Device
        public ICommand AddDeviceCommand { get; private set; }

        private void AddDevice(object parameter)
        {
            string deviceTypeName = (string)parameter;
            if (IsSmc)
            {
                foreach (var smcConfiguration in Panes.OfType<SMCConfigurationPaneViewModel>())
                {
                    smcConfiguration.AddDevice(deviceTypeName);
                    break;
                }
            }
        }
        private bool AddDeviceCanExecute(object parameter)
        {
            if (Panes == null)
                return false;

            if (IsSmc)
            {
                var configurationPane = Panes.OfType<SMCConfigurationPaneViewModel>().FirstOrDefault();

                return configurationPane != null && configurationPane.IsEditable && configurationPane.HasTopEquipment;
            }

            var smcConfigurationPane = Panes.OfType<ConfigurationPaneViewModel>().FirstOrDefault();

            return smcConfigurationPane != null && smcConfigurationPane.IsEditable;
        }

        #endregion Add Device

        #region Import Device
        public ICommand ImportDeviceCommand { get; private set; }

        private void ImportDevice()
        {
            var dlg = new OpenFileDialog
                      {
                          DefaultExt = ".oscx",
                          Filter = CALREFEN.Babel.StringExtensions.Localize("OMC Config Files|*.oscx"),
                          InitialDirectory = ImportAndExtendDirectory
                      };

            if (dlg.ShowDialog() != DialogResult.OK || !CalrefenFile.Exists(dlg.FileName))
                return;


            ImportAndExtendDirectory = Path.GetDirectoryName(dlg.FileName);

            var driverApplicationManager = new DriverApplicationManager();
            var devices = driverApplicationManager.LoadDevices(dlg.FileName).ToArray();

            if (devices.Length == 0)
            {
                MessageDialogHost.ShowDialog(
                    messageDialogStyle: MessageDialogStyle.Notification,
                    title: CALREFEN.Babel.StringExtensions.Localize("No Device found"),
                    message: CALREFEN.Babel.StringExtensions.Localize("Selected configuration file did not contain any devices."),
                    new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                );

                return;
            }

            Action<IDevice[]> importAction = delegate(IDevice[] includedDevices)
            {
                foreach (var device in includedDevices)
                {
                    device.Name = NamingUtility.EnsureUniqueName(device.Name, Equipment.Composable.Composable.GetChildComponents().OfType<IDevice>().Select(x => x.Name));

                    var observableComposable = ObservableComposable.GetOrCreate(device);
                    Equipment.Composable.AddLink(observableComposable);
                    observableComposable.ChangeMeasurementUnitTypeToPelbeVelIfNeccessary(_utilities);
                }

                if (IsSmc)
                {
                    var configurationPane = Panes.OfType<SMCConfigurationPaneViewModel>().First();

                    foreach (var device in includedDevices)
                    {
                        DeviceViewModel viewModel = new DeviceViewModel(ObservableComposable.GetOrCreate(device));
                        configurationPane.Devices.Add(viewModel, includedDevices.Length == 1);
                    }
                }
                else
                {
                    var configurationPane = Panes.OfType<ConfigurationPaneViewModel>().First();
                    ComposableTreeViewModel composableTree = configurationPane.ComposableTree;

                    var rootEquipment = composableTree.RootItem.EnumerateChildrenDepthFirst().First(x => x.Composable.AsEquipment != null);
                    rootEquipment.IsExpanded = true;

                    if (includedDevices.Length == 1)
                    {
                        composableTree.SelectedItem = rootEquipment.Children.First(x => x.Composable.Composable == includedDevices[0]);
                    }
                }

                IsModified = true;
            };

            if (devices.Length == 1)
            {
                importAction(devices);
            }
            else
            {
                SelectDevicesDialogViewModel.Show(devices, importAction, MessageDialogHost, CALREFEN.Babel.StringExtensions.Localize("Please select the devices to import"));
            }
        }
        private bool ImportDeviceCanExecute()
        {
            if (Panes == null)
            {
                return false;
            }
            if (IsSmc)
            {
                var configurationPane = Panes.OfType<SMCConfigurationPaneViewModel>().FirstOrDefault();
                return configurationPane != null && configurationPane.IsEditable && configurationPane.HasTopEquipment;
            }
            var smcConfigurationPane = Panes.OfType<ConfigurationPaneViewModel>().FirstOrDefault();
            return smcConfigurationPane != null && smcConfigurationPane.IsEditable &&
                   smcConfigurationPane.ComposableTree.SelectedComposable?.AsEquipment != null;
        }

        #endregion Import Device

        #region Extend Device
        public ICommand ExtendDeviceFromSpectrometerCommand { get; private set; }

        private void ExtendDeviceFromSpectrometer()
        {
            // target
            var targetDevice = (ISpectrometerDevice)GetSelectedDevice();
            Action afterInit = delegate
            {
                Action action = delegate
                {
                    IDevice compatibleDevice = null;
                    try
                    {
                        compatibleDevice = (IDevice)targetDevice.GetDeviceProfileFromHardware();
                    }
                    catch (Exception ex)
                    {
                        ErrorLogViewModel.Instance.AddError(
                            CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ReadConfigFromSpectrometerFailedErrorDialogCaption"), ex);

                        MessageDialogHost.ShowDialog(
                            MessageDialogStyle.Error,
                            CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ReadConfigFromSpectrometerFailedErrorDialogCaption"),
                            CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ReadConfigFromSpectrometerFailedErrorDialogMessage"),
                            new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), false, true));

                        var enabled = targetDevice.IsEnabled;
                        targetDevice.IsEnabled = true;
                        targetDevice.DeInit();
                        targetDevice.IsEnabled = enabled;
                        return;
                    }

                    if (compatibleDevice != null)
                        ExtendLevel1(targetDevice, compatibleDevice);
                };

                MessageDialogHost.ShowBusyDialog(
                    title: CALREFEN.Babel.StringExtensions.Localize("ReadingDeviceProfileFromHardwareDialogCaption"),
                    message: CALREFEN.Babel.StringExtensions.Localize("ReadingDeviceProfileFromHardwareDialogMessage"),
                    threadAction: action);
            };

            InitDeviceBefore(targetDevice, afterInit);
        }

        private bool CanExtendDeviceFromSpectrometer()
        {
            return ExtendDeviceCanExecute() && (GetSelectedDevice() is ISpectrometerDevice);
        }



        public ICommand ExtendDeviceFromFileCommand { get; private set; }

        private void ExtendDeviceFromFile()
        {
            var dlg = new OpenFileDialog
                      {
                          DefaultExt = ".oscx",
                          Filter = CALREFEN.Babel.StringExtensions.Localize("OMC Config Files|*.oscx"),
                          InitialDirectory = ImportAndExtendDirectory
                      };

            if (dlg.ShowDialog() != DialogResult.OK || !CalrefenFile.Exists(dlg.FileName))
                return;

            ImportAndExtendDirectory = Path.GetDirectoryName(dlg.FileName);

            var driverApplicationManager = new DriverApplicationManager();

            IEquipment sourceConfiguration = driverApplicationManager.LoadEquipment(dlg.FileName);

            var devices = sourceConfiguration.GetChildComponents().OfType<IDevice>().ToArray();

            if (devices.Length == 0)
            {
                MessageDialogHost.ShowDialog(
                    messageDialogStyle: MessageDialogStyle.Notification,
                    title: CALREFEN.Babel.StringExtensions.Localize("No compatible Device found"),
                    message: CALREFEN.Babel.StringExtensions.Localize("Selected configuration file did not contain any device compatible with the selected one."),
                    new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                );

                return;
            }

            var target = GetSelectedDevice();

            if (devices.Length > 1)
            {
                SelectDevicesDialogViewModel.Show(
                    devices,
                    delegate(IDevice device)
                    {
                        this.ExtendLevel1(target, device);
                    },
                    MessageDialogHost,
                    string.Format(
                        CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.SelectDeviceFromConfigDialogMessage"),
                        target.Name),
                    multiSelect: false);
            }
            else
            {
                ExtendLevel1(target, devices[0]);
            }
        }

        private void ExtendLevel1(IDevice targetDevice, IDevice compatibleDevice)
        {
            Action excecuteAfterManualDeInit = delegate
            {
                if (targetDevice.IsInitialized)
                {
                    var enabled = targetDevice.IsEnabled;
                    targetDevice.IsEnabled = true;
                    targetDevice.DeInit();
                    targetDevice.IsEnabled = enabled;
                }
            };

            if (!(targetDevice is ProfiledDevice) && !(compatibleDevice is ProfiledDevice))
            {
                ExtendLevel2(
                    targetDevice,
                    compatibleDevice,
                    CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogMessage1Into1"));
            }
            else if (targetDevice is ProfiledDevice && !(compatibleDevice is ProfiledDevice))
            {
                var targetDevices = ((ProfiledDevice)targetDevice).Devices;

                ExtendLevel2(
                    targetDevice,
                    compatibleDevice,
                    targetDevices.Count > 1 ?
                        CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogMessage1IntoActive") :
                        CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogMessage1Into1"));
            }
            else if (!(targetDevice is ProfiledDevice) && compatibleDevice is ProfiledDevice)
            {
                var sourceDevices = ((ProfiledDevice)compatibleDevice).Devices;

                if (sourceDevices.Count == 1)
                {
                    ExtendLevel2(
                        targetDevice,
                        compatibleDevice,
                        CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogMessage1Into1"));
                }
                else
                {
                    SelectDevicesDialogViewModel.Show(
                        sourceDevices.ToArray(),
                        delegate(IDevice profile)
                        {
                            this.ExtendLevel2(
                                targetDevice,
                                profile,
                                CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogMessage1Into1"));
                        },
                        excecuteAfterManualDeInit,
                        MessageDialogHost,
                        string.Format(
                            CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.SelectProfileFromDeviceDialogMessage"),
                            targetDevice.Name),
                        multiSelect: true);
                }
            }
            else
            {
                var targetDevices = ((ProfiledDevice)targetDevice).Devices;
                var sourceDevices = ((ProfiledDevice)compatibleDevice).Devices;

                var targetProfileList = ((SpectrometerDeviceBase)(ProfiledDevice)targetDevice).ActiveProfileList;
                var sourceProfileList = ((SpectrometerDeviceBase)(ProfiledDevice)compatibleDevice).ActiveProfileList;

                if (sourceDevices.Count == 1)
                {
                    ExtendLevel2(
                        targetDevice,
                        sourceDevices[0],
                        targetDevices.Count > 1 ?
                            CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogMessage1IntoActive") :
                            CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogMessage1Into1"));
                }
                else if (
                    targetDevices.Count == sourceDevices.Count &&
                    targetProfileList != null && sourceProfileList != null &&
                    targetProfileList.SequenceEqual(sourceProfileList)
                    )
                {
                    ExtendLevel2(
                        targetDevice,
                        compatibleDevice,
                        CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogMessageXIntoX"));
                }
                else
                {
                    SelectDevicesDialogViewModel.Show(
                        sourceDevices.ToArray(),
                        delegate(IDevice profile)
                        {
                            this.ExtendLevel2(
                                targetDevice,
                                profile,
                                targetDevices.Count == 1 ?
                                    CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogMessage1Into1") :
                                    CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogMessage1IntoActive"));
                        },
                        excecuteAfterManualDeInit,
                        MessageDialogHost,
                        string.Format(
                            CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.SelectProfileFromDeviceDialogMessage"),
                            targetDevice.Name),
                        multiSelect: true);
                }
            }
        }

        private void ExtendLevel2(IDevice targetDevice, IDevice compatibleDevice, string successMessage)
        {
            if (targetDevice.IsInitialized)
            {
                ExtendDeviceAfterInit(targetDevice, compatibleDevice, successMessage);
            }
            else
            {
                ExtendDeviceInit(targetDevice, compatibleDevice, successMessage);
            }
        }

        private void ExtendDeviceInit(IDevice targetDevice, IDevice compatibleDevice, string successMessage)
        {
            Action postAction = () => ExtendDeviceAfterInit(targetDevice, compatibleDevice, successMessage);
            InitDeviceBefore(targetDevice, postAction);
        }

        private void InitDeviceBefore(IDevice device, Action afterInitAction)
        {

            Action action = delegate
            {
                var enabled = device.IsEnabled;

                ISpectrometerDevice spectrometer = device as ISpectrometerDevice;

                bool checkProfileCompatibility = spectrometer?.CheckProfileCompatibility ?? true;

                bool deInitAfter = false;
                try
                {
                    device.IsEnabled = true;
                    if (spectrometer != null)
                    {
                        spectrometer.CheckProfileCompatibility = false;
                    }
                    device.Init();

                    device.IsEnabled = enabled;
                    afterInitAction();
                }
                catch (AlreadyInUseException aiue)
                {
                    ErrorLogViewModel.Instance.AddError(CALREFEN.Babel.StringExtensions.Localize("Device already in use"), aiue);

                    MessageDialogHost.ShowDialog(
                        messageDialogStyle: MessageDialogStyle.Error,
                        title: CALREFEN.Babel.StringExtensions.Localize("Device already in use"),
                        message: CALREFEN.Babel.StringExtensions.Localize("Please ensure that the selected device will not be used before trying again."),
                        new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), false, true));
                }
                catch (Exception ex)
                {
                    deInitAfter = true;
                    ErrorLogViewModel.Instance.AddError(CALREFEN.Babel.StringExtensions.Localize("Could not initialize Device"), ex);

                    MessageDialogHost.ShowDialog(
                        messageDialogStyle: MessageDialogStyle.Error,
                        title: CALREFEN.Babel.StringExtensions.Localize("Could not initialize Device"),
                        message: CALREFEN.Babel.StringExtensions.Localize("Initialization of the selected device failed.\nPlease make sure the device is connected and powered on."),
                        new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Try again"), (Action)delegate { this.InitDeviceBefore(device, afterInitAction); }, true, false, true),
                        new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), false, true));
                }
                finally
                {
                    if (deInitAfter)
                    {
                        device.DeInit();
                    }

                    device.IsEnabled = enabled;
                    if (spectrometer != null)
                    {
                        spectrometer.CheckProfileCompatibility = checkProfileCompatibility;
                    }
                }
            };

            MessageDialogHost.ShowBusyDialog(
                title: CALREFEN.Babel.StringExtensions.Localize("InitializingDeviceDialogCaption"),
                message: CALREFEN.Babel.StringExtensions.Localize("InitializingDeviceDialogMessage"),
                threadAction: action);
        }

        private void ExtendDeviceAfterInit(IDevice targetDevice, IDevice compatibleDevice, string successMessage)
        {
            Action backgroundAction = delegate
            {
                try
                {
                    if (compatibleDevice == null)
                    {
                        MessageDialogHost.ShowDialog(
                            messageDialogStyle: MessageDialogStyle.Error,
                            title: CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ReadConfigFromSpectrometerFailedErrorDialogCaption"),
                            message: CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ReadConfigFromSpectrometerFailedErrorDialogMessage"),
                            new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), false, true)
                        );

                        return;
                    }

                    targetDevice.ImportCompensationFromDevice(compatibleDevice);
                    ObservableComposable.GetOrCreate(targetDevice).SyncConfigurationProperties();
                    IsModified = true;

                    MessageDialogHost.ShowDialog(
                        messageDialogStyle: MessageDialogStyle.Error,
                        title: CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogCaption"),
                        message: successMessage,
                        new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                    );

                }
                catch (Exception ex)
                {
                    ErrorLogViewModel.Instance.AddError(CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportFailedDialogCaption"), ex);

                    MessageDialogHost.ShowDialog(
                        messageDialogStyle: MessageDialogStyle.Error,
                        title: CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportFailedDialogCaption"),
                        message: CALREFEN.Babel.StringExtensions.Localize("GalmeDor.ImportSettingsDialog.ImportFailedDialogMessage"),
                        new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                    );
                }
                finally
                {
                    var enabled = targetDevice.IsEnabled;
                    targetDevice.IsEnabled = true;
                    targetDevice.DeInit();
                    targetDevice.IsEnabled = enabled;
                }
            };

            MessageDialogHost.ShowBusyDialog(
                title: CALREFEN.Babel.StringExtensions.Localize("ExtendingDeviceDialogCaption"),
                message: CALREFEN.Babel.StringExtensions.Localize("ExtendingDeviceDialogMessage"),
                threadAction: backgroundAction
            );
        }
        private bool ExtendDeviceCanExecute()
        {
            return GetSelectedDevice() != null && (!IsSmc || Panes.OfType<SMCConfigurationPaneViewModel>().First().IsEditable);
        }

        #endregion Extend Device

        #region Get Selected Composable/Device

        private IComposable GetSelectedComposable()
        {
            if (Panes == null)
            {
                return null;
            }
            if (IsSmc)
            {
                var configurationPane = Panes.OfType<SMCConfigurationPaneViewModel>().FirstOrDefault();
                return configurationPane?.Devices?.SelectedItem?.ObservableComposable.Composable;
            }
            var smcConfigurationPane = Panes.OfType<ConfigurationPaneViewModel>().FirstOrDefault();
            return smcConfigurationPane?.ComposableTree.SelectedComposable?.Composable;
        }

        private IDevice GetSelectedDevice()
        {
            if (Panes == null)
            {
                return null;
            }

            if (IsSmc)
            {
                var configurationPane = Panes.OfType<SMCConfigurationPaneViewModel>().FirstOrDefault();
                return configurationPane?.Devices?.SelectedItem?.ObservableComposable.Composable as IDevice;
            }
            var smcConfigurationPane = Panes.OfType<ConfigurationPaneViewModel>().FirstOrDefault();
            return smcConfigurationPane?.ComposableTree.SelectedComposable?.Composable as IDevice;
        }
        #endregion Get Selected Composable/Device

        #region Device Info

        public ICommand DisplayDeviceInfoCommand { get; private set; }

        private void DisplayDeviceInfo()
        {
            var device = (ISpectrometerDevice)GetSelectedDevice();

            Action action = delegate
            {
                MainViewModel.FirmwareAction(device, () => DisplayDeviceInfoDialog(device));
            };

            MessageDialogHost.ShowBusyDialog(
                title: CALREFEN.Babel.StringExtensions.Localize("GetDeviceInfoBusyDialogCaption"),
                message: CALREFEN.Babel.StringExtensions.Localize("GetDeviceInfoBusyDialogMessage"),
                threadAction: action
            );
        }

        private static void FirmwareAction(ISpectrometerDevice device, Action afterInitAction)
        {
            afterInitAction();
        }

        private void DisplayDeviceInfoDialog(ISpectrometerDevice device)
        {
            var listSubComponents = device.ListSubComponentsForDeviceInformation;
            try
            {
                device.ListSubComponentsForDeviceInformation = true;
                List<CALREFEN.Common.Data.DeviceHardwareInfo> deviceInfos = device.GetDeviceInfoFromHardware();

                var errorfreeInfos = deviceInfos.Where(x => string.IsNullOrEmpty(x.Exception) && x.HasValidHardwareInfo).ToList();
                if (!errorfreeInfos.Any())
                {
                    var exception = deviceInfos.FirstOrDefault(x => !string.IsNullOrEmpty(x.Exception))?.Exception ?? "";

                    MessageDialogHost.ShowDialog(
                        messageDialogStyle: MessageDialogStyle.Notification,
                        title: CALREFEN.Babel.StringExtensions.Localize("Could not fetch device information"),
                        message: CALREFEN.Babel.StringExtensions.Localize(exception),
                        MessageDialogButtonViewModel.Ok
                    );
                }
                else
                {
                    var selectEntries = errorfreeInfos
                            .Select(x => new SelectEntry
                            {
                                Name = x.ProductName,
                                Description = "(" + x.DeviceAddress + ")",
                                Data = x
                            }).ToList();

                    Action<SelectEntry> infoDialogAction = delegate(SelectEntry entry)
                    {
                        var viewModel = new DeviceInfoDialogViewModel(
                            this,
                            deviceInfos,
                            entry.Data as CALREFEN.Common.Data.DeviceHardwareInfo);

                        MessageDialogHost.ShowDialog(viewModel);
                    };

                    if (deviceInfos.Count == 1 || ! App.ServiceMode)
                    {
                        infoDialogAction(selectEntries[0]);
                    }
                    else
                    {
                        SelectEntryDialogViewModel.Show(
                            selectEntries,
                            infoDialogAction, 
                            MessageDialogHost, 
                            CALREFEN.Babel.StringExtensions.Localize("Please select one entry"));
                    }
                }
            }
            catch (Exception e)
            {
                MessageDialogHost.ShowDialog(
                    messageDialogStyle: MessageDialogStyle.Notification,
                    title: CALREFEN.Babel.StringExtensions.Localize("Could not fetch device information"),
                    message: CALREFEN.Babel.StringExtensions.Localize(e.Message),
                    MessageDialogButtonViewModel.Ok
                );
            }
            finally
            {
                device.ListSubComponentsForDeviceInformation = listSubComponents;
            }
        }

        private bool DisplayDeviceInfoCanExecute()
        {
            return GetSelectedDevice() is ISpectrometerDevice && (!IsSmc || Panes.OfType<SMCConfigurationPaneViewModel>().First().IsEditable);
        }

        public ICommand WriteFirmwareToFileCommand { get; private set; }

        private void WriteFirmwareToFile()
        {
            var device = (ISpectrometerDevice)GetSelectedDevice();

            var dlg = new SaveFileDialog
                      {
                          DefaultExt = ".ini",
                          Filter = CALREFEN.Babel.StringExtensions.Localize("Ini Files|*.ini"),
                          InitialDirectory = WriteFirmwareToFileDirectory,
                          FileName = FileSystemUtility.EncodeFilename(device.Name)
                      };

            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            WriteFirmwareToFileDirectory = Path.GetDirectoryName(dlg.FileName);

            Action action = delegate
                            {
                                MainViewModel.FirmwareAction(device, () => WriteFirmwareToFile(device, dlg.FileName));
                            };

            MessageDialogHost.ShowBusyDialog(title: CALREFEN.Babel.StringExtensions.Localize("Firmware"), message: CALREFEN.Babel.StringExtensions.Localize("Fetching device information..."), threadAction: action);
        }

        private void WriteFirmwareToFile(ISpectrometerDevice device, string filename)
        {
            try
            {
                device.GetDeviceInfo(filename);
                ProcessStart.OpenFileInExplorer(filename);
            }
            catch (Exception ex)
            {
                MessageDialogHost.ShowDialog(
                    messageDialogStyle: MessageDialogStyle.Notification,
                    title: CALREFEN.Babel.StringExtensions.Localize("Error while fetching device information.\nPlease make sure the configuration is compatible."),
                    message: ex.Message,
                    new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                );
            }
        }

        private bool WriteFirmwareToFileCanExecute()
        {
            return GetSelectedDevice() is ISpectrometerDevice && (!IsSmc || Panes.OfType<SMCConfigurationPaneViewModel>().First().IsEditable);
        }
        #endregion Device Info

        #region Update Firmware

        public void UpdateFirmwareFromFile(DeviceInfoDialogViewModel current, List<CALREFEN.Common.Data.DeviceHardwareInfo> updateFromInfos, FirmwareUpdateMode mode = FirmwareUpdateMode.Initial)
        {
            ISpectrometerDevice device = (ISpectrometerDevice)GetSelectedDevice();

            var dlg = new OpenFileDialog
            {
                DefaultExt = ".fwx",
                Filter = CALREFEN.Babel.StringExtensions.Localize("Firmware Files|*.fwx;*.fwxm"),
                InitialDirectory = UpdateFirmwareFromFileDirectory
            };

            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            UpdateFirmwareFromFileDirectory = Path.GetDirectoryName(dlg.FileName);

            var tolerance = ToleranceLevel.Error;
            var bestMatches = device.GetBestHardwareInfoMatch(dlg.FileName, updateFromInfos, out tolerance, App.ServiceMode);
            if (tolerance != ToleranceLevel.Ok)
            {
                // invalid firmware file

                var style = MessageDialogStyle.Error;
                var styleCaption = "DeviceUpdateReadFirmwareBundleErrorDialogCaption";
                var styleMessage = "DeviceUpdateReadFirmwareBundleErrorDialogMessage";

                if (tolerance == ToleranceLevel.Warning)
                {
                    // different firmwareversions
                    style = MessageDialogStyle.Warning;
                    styleCaption = "DeviceUpdateReadFirmwareBundleWarningDialogCaption";
                }

                MessageDialogHost.ShowDialog(
                    messageDialogStyle: style,
                    title: CALREFEN.Babel.StringExtensions.Localize(styleCaption),
                    message: string.Format(CALREFEN.Babel.StringExtensions.Localize(styleMessage), bestMatches[0].Exception),
                    MessageDialogButtonViewModel.Ok
                );

                return;
            }

            DeviceInfoDialogViewModel infoDialogViewModel = new DeviceInfoDialogViewModel(this, bestMatches, bestMatches[0]);
            infoDialogViewModel.PreviousPanelViewModel = current;

            MessageDialogHost.ShowDialog(
                messageDialog:
                    new DeviceUpdateConfirmationDialogViewModel(
                        current,
                        infoDialogViewModel,
                        MessageDialogHost,
                        delegate
                        {
                            var title = CALREFEN.Babel.StringExtensions.Localize("UpdateFirmwareBusyDialogCaption");
                            var message = CALREFEN.Babel.StringExtensions.Localize("UpdateFirmwareBusyDialogMessage");
                            Action<ProgressDialogViewModel> action = dialog => this.UpdateFirmwareFromFile(dialog, device, dlg.FileName, bestMatches, mode);
                            MessageDialogHost.ShowProgressDialog(title, message, action);
                        },
                        delegate
                        {
                            MessageDialogHost.ShowDialog(current);
                        }));
        }

        private void UpdateFirmwareFromFile(ProgressDialogViewModel progressDialog, ISpectrometerDevice device, string fileName, List<CALREFEN.Common.Data.DeviceHardwareInfo> bestMatches, FirmwareUpdateMode mode)
        {
            List<string> tmpFiles = new List<string>();

            try
            {
                for (int i = 0; i < bestMatches.Count; i++)
                {
                    CALREFEN.Common.Data.DeviceHardwareInfo info = bestMatches[i];

                    string tempFwFilePath = device.CopyFwToTempPath(fileName, info.FirmwareFileNameWithoutPath);
                    tmpFiles.Add(tempFwFilePath);

                    bool retry;
                    int retries = 0;
                    do
                    {
                        retry = false;
                        try
                        {
                            device.UpdateFirmwareFromFwxFile(tempFwFilePath, progressDialog, !IsInServiceMode, info.ConnectionType, info.DeviceAddress, info.DeviceSerial, mode);
                        }
                        catch (NotInitializedException)
                        {
                            retry = retries++ <= 3 && i > 0;
                            // Not sure yet why this happens, seems to be some kind of timing issue,
                            // so just hack around this by retrying a few times...
                            // Firmware upload restarts device, and it can take a second or two
                            if (!retry)
                                throw;
                        }
                    } while (retry);
                }

                MessageDialogHost.ShowDialog(
                    messageDialogStyle: MessageDialogStyle.Notification,
                    title: CALREFEN.Babel.StringExtensions.Localize("DeviceUpdateUpdateSuccessDialogCaption"),
                    message: CALREFEN.Babel.StringExtensions.Localize("DeviceUpdateUpdateSuccessDialogMessage"),
                    MessageDialogButtonViewModel.Ok
                );
            }
            catch (Exception ex)
            {
                ErrorLogViewModel.Instance.AddError(CALREFEN.Babel.StringExtensions.Localize("Unexpected error while updating device"), ex);

                MessageDialogHost.ShowDialog(
                    messageDialogStyle: MessageDialogStyle.Error,
                    title: CALREFEN.Babel.StringExtensions.Localize("DeviceUpdateUpdateErrorDialogCaption"),
                    message: string.Format(CALREFEN.Babel.StringExtensions.Localize("DeviceUpdateUpdateErrorDialogMessage"), ex.GetLocalizableMessage()),
                    MessageDialogButtonViewModel.Ok
                );
            }
            finally
            {
                foreach (string tempFwFilePath in tmpFiles)
                {
                    // remove temp file
                    if (CalrefenFile.Exists(tempFwFilePath))
                        CalrefenFile.Delete(tempFwFilePath);
                }
            }
        }


        public bool UpdateFirmwareFromFileCanExecute()
        {
            return GetSelectedDevice() is ISpectrometerDevice && (!IsSmc || Panes.OfType<SMCConfigurationPaneViewModel>().First().IsEditable);
        }
        #endregion Update Firmware

        #region Configuration

        #region Configuration - Device Management
        #region Change Device IP Address
        public ICommand ChangeDeviceIPAddressCommand { get; private set; }
        private void ChangeDeviceIPAddress()
        {
            ChangeDeviceIPAddressDialogViewModel.Show((IDeviceAddressHandling)GetSelectedComposable(), MessageDialogHost, this);
        }
        private bool ChangeDeviceIPAddressCanExecute()
        {
            var device = GetSelectedComposable() as IDeviceAddressHandling;
            if (device != null)
            {
                if (!IsSmc || Panes.OfType<SMCConfigurationPaneViewModel>().First().IsEditable)
                {
                    return device.CanChangeDeviceAddress;
                }
            }
            return false;
        }
        #endregion Change Device IP Addres

        #region Scan For Devices
        public ICommand ScanForDevicesCommand { get; private set; }

        private void ScanForDevices()
        {
            if (IsSmc)
            {
                var configurationPane = Panes.OfType<SMCConfigurationPaneViewModel>().First();
                ScanForDevicesDialogViewModel.Show(configurationPane.HasTopEquipment && configurationPane.IsEditable, configurationPane.IsEditable, MessageDialogHost, this);
            }
            else
            {
                var configurationPane = Panes.OfType<ConfigurationPaneViewModel>().First();
                ScanForDevicesDialogViewModel.Show(configurationPane.IsEditable, configurationPane.IsEditable, MessageDialogHost, this);
            }
        }
        #endregion Scan For Devices
        
        #endregion Configuration - Device Management

        #region Test Configuration

        public RelayCommand TestConfigurationCommand { get; private set; }
        private void TestConfiguration()
        {
            Action action = delegate
            {
                try
                {
                    if (Equipment.IsInitialized)
                        Equipment.DeInit();

                    try
                    {
                        Equipment.Init();
                        if (Equipment.IsInitialized)
                        {
                            foreach (var spectrometer in Equipment.Equipment.MeasurementUnitFullCollection.OfType<ISpectralMeasurementUnit>().Where(x => x.IsParentDeviceEnabled()))
                            {
                                if (spectrometer.AvailableOperationBehavior.Contains(SpectralOperationBehavior.Calibrate))
                                {
                                    spectrometer.OperationBehaviour = SpectralOperationBehavior.Calibrate;
                                    spectrometer.Read();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Equipment.ForceDeInit();
                        throw;
                    }

                    if (Equipment.IsInitialized)
                    {
                        Equipment.DeInit();
                    }

                    var configurationPane = Panes.OfType<SMCConfigurationPaneViewModel>().First();
                    var selectedDevice = configurationPane.Devices.SelectedItem;

                    ThreadingOperations.BeginInvokeInAppThread(new Action(() =>
                                                                           {
                                                                               configurationPane.Devices.SelectedItem = null;
                                                                           }));
                    ThreadingOperations.BeginInvokeInAppThread(new Action(() =>
                                                                           {
                                                                               configurationPane.Devices.SelectedItem = selectedDevice;
                                                                           }));
                    
                    MessageDialogHost.ShowDialog(
                        messageDialogStyle: MessageDialogStyle.Error,
                        title: CALREFEN.Babel.StringExtensions.Localize("TestConfigurationSuccessDialogCaption"),
                        message: CALREFEN.Babel.StringExtensions.Localize("TestConfigurationSuccessDialogMessage"),
                        new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                        );
                }
                catch (Exception exception)
                {
                    ErrorLogViewModel.Instance.AddError(null, exception);
                }
            };
            MessageDialogHost.ShowBusyDialog(title: CALREFEN.Babel.StringExtensions.Localize("TestConfigurationBusyDialogCaption"), message: CALREFEN.Babel.StringExtensions.Localize("TestConfigurationBusyDialogMessage"), threadAction: action);
        }

        private bool TestConfigurationCanExecute()
        {
            return IsSmc && Panes.OfType<SMCConfigurationPaneViewModel>().First().Devices.HasItems;
        }
        #endregion Test Configuration

        #region Open Configuration

        public ICommand OpenConfigurationCommand { get; private set; }
        public void OpenConfiguration()
        {
            PromptProceedWithoutSaving(PrepareConfigReload);
        }

        public void OpenConfiguration(ApplicationInfo applicationInfo)
        {
            PromptProceedWithoutSaving(() => PerformApplicationConfigReload(applicationInfo));
        }

        private void HandleIncompleteLoading()
        {
            IsLoadingIncomplete = ApplicationManager.ListNotSupportedComposables.Any();
            if (!IsLoadingIncomplete || IsInServiceMode)
            {
                return;
            }

            string msg = "";
            foreach (ComposableConfiguration composableNotSupported in ApplicationManager.ListNotSupportedComposables)
            {
                if (!string.IsNullOrEmpty(msg))
                {
                    msg += Environment.NewLine;
                }
                msg += string.Format(CALREFEN.Babel.StringExtensions.Localize("MissingComposablePluginText3"), composableNotSupported.Name, composableNotSupported.LoadedComposableKind, composableNotSupported.ComposableType);
            }

            MessageDialogHost.ShowDialog(
                messageDialogStyle: MessageDialogStyle.Warning,
                title: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationIncomplete"),
                message: msg,
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                );
        }

        internal void PerformApplicationConfigReload(ApplicationInfo applicationInfo)
        {
            var configFileName = ApplicationManager.CalrefenConfigRepo.GetAppSpecificSystemConfigurationFileName(applicationInfo);

            if (ApplicationManager.TryLockSystemConfiguration(configFileName))
            {
                PerformApplicationConfigReloadInternal(applicationInfo, readOnly: false);
                return;
            }

            MessageDialogHost.ShowDialog(
                messageDialogStyle: MessageDialogStyle.Warning,
                title: CALREFEN.Babel.StringExtensions.ToLocalizableText("LockedConfigLoadErrorDialogCaption"),
                message: CALREFEN.Babel.StringExtensions.ToLocalizableText("LockedConfigLoadErrorDialogMessage"),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), () => PerformApplicationConfigReloadInternal(applicationInfo, readOnly: true), false, false, true),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Try again"), () => PerformApplicationConfigReload(applicationInfo), false, false, true),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), isDefault: true, isCancel: true)
            );
        }

        private void PerformApplicationConfigReloadInternal(ApplicationInfo applicationInfo, bool readOnly)
        {
            try
            {
                IComposable composable;
                if (!IsSmc)
                {
                    composable = ApplicationManager.LoadAppSpecificSystemConfiguration(applicationInfo, this.IsInServiceMode);
                }
                else
                {
                    IComposable equipment = ApplicationManager.LoadAppSpecificEquipment(applicationInfo);
                    composable = equipment;
                }

                Root = ObservableComposable.GetOrCreate(composable);

                IsModified = false;
                IsReadOnlyMode = readOnly;
                IsNewConfiguration = false;

                LastConfigurationType = ConfigurationType.Application;
                LastConfigurationPath = applicationInfo.Information;
                LastApplicationInfo = applicationInfo.Clone();

                RegisterRecentConfiguration(new RecentConfigurationInfo(applicationInfo.Clone()));

                UpdateConfigurationTitle();

                if (ConfigurationInfo != null)
                {
                    ConfigurationInfo.ConfigurationType = LastConfigurationType;
                    ConfigurationInfo.ApplicationInfo = LastApplicationInfo;
                    ConfigurationInfo.HasChanges = true;
                }

                UpdateCommands(UnsetConfigurationTypeCommand);
                HandleIncompleteLoading();
            }
            catch (MissingComposablePluginException e)
            {
                ShowMissingComposablePluginWarning(e);
            }
        }


        private void RegisterRecentConfiguration(RecentConfigurationInfo recentConfigurationInfo)
        {
            var configurations = Settings.Default.RecentConfigurations ?? (Settings.Default.RecentConfigurations = new RecentConfigurations());
            var files = configurations.Files;

            var existingEntry = files.FirstOrDefault(x => x.Equals(recentConfigurationInfo));
            if (existingEntry != null)
            {
                files.Remove(existingEntry);
                files.Insert(0, existingEntry);
            }
            else
            {
                files.Insert(0, recentConfigurationInfo);
                while (files.Count > 12)
                {
                    files.RemoveAt(files.Count - 1);
                }
            }

            Settings.Default.Save();
            if (IsSmc)
            {
                Panes.OfType<SMCConfigurationPaneViewModel>().First().OpenRecentMenu.UpdateCommands();
            }
            else
            {
                Panes.OfType<ConfigurationPaneViewModel>().First().OpenRecentMenu.UpdateCommands();
            }
        }

        public static bool CanOpenConfiguration(string fileName)
        {
            return fileName.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase) ||
                   fileName.EndsWith(".oscx", StringComparison.InvariantCultureIgnoreCase);
        }

        public void PrepareConfigReload()
        {
            var dlg = new OpenFileDialog
            {
                DefaultExt = ".oscx",
                Filter = CALREFEN.Babel.StringExtensions.Localize("OMC Config Files|*.oscx|XML Files|*.xml|All Files|*.*"),
                InitialDirectory = OpenAndSaveDirectory
            };

            if (dlg.ShowDialog() != DialogResult.OK || !CalrefenFile.Exists(dlg.FileName))
                return;

            this.OpenAndSaveDirectory = Path.GetDirectoryName(dlg.FileName);
            PerformConfigReload(dlg.FileName);
        }

        public void PerformConfigReload(string fileName)
        {
            if (ApplicationManager.TryLockSystemConfiguration(fileName))
            {
                PerformConfigReloadInternal(fileName, readOnly: false);
                return;
            }

            MessageDialogHost.ShowDialog(
                messageDialogStyle: MessageDialogStyle.Warning,
                title: CALREFEN.Babel.StringExtensions.ToLocalizableText("LockedConfigLoadErrorDialogCaption"),
                message: CALREFEN.Babel.StringExtensions.ToLocalizableText("LockedConfigLoadErrorDialogMessage"),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), () => PerformConfigReloadInternal(fileName, readOnly: true), false, false, true),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Try again"), () => PerformConfigReload(fileName), false, false, true),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), isDefault: true, isCancel: true)
            );
        }

        private void PerformConfigReloadInternal(string fileName, bool readOnly)
        {
            try
            {
                if (IsSmc)
                {
                    var equipment = ApplicationManager.LoadEquipment(fileName);
                    Root = ObservableComposable.GetOrCreate(equipment);
                }
                else 
                {
                    var composable = ApplicationManager.LoadSystemConfigurationFromFile(fileName, false, this.IsInServiceMode);
                    Root = ObservableComposable.GetOrCreate(composable);
                }

                IsModified = false;
                IsReadOnlyMode = readOnly;
                IsNewConfiguration = false;

                LastConfigurationType = ConfigurationType.File;
                LastConfigurationPath = fileName;
                LastApplicationInfo = null;

                RegisterRecentConfiguration(new RecentConfigurationInfo(fileName));

                UpdateConfigurationTitle();

                if (ConfigurationInfo != null)
                {
                    ConfigurationInfo.ConfigurationType = LastConfigurationType;
                    ConfigurationInfo.FilePath = LastConfigurationPath;
                    ConfigurationInfo.HasChanges = true;
                }

                UpdateCommands(UnsetConfigurationTypeCommand);
                HandleIncompleteLoading();
            }
            catch (MissingComposablePluginException e)
            {
                ErrorLogViewModel.Instance.AddError("Loading Configuration failed.", e);
                ShowMissingComposablePluginWarning(e);
            }
        }
        public ICommand OpenCommonConfigurationCommand { get; }
        private void OpenCommonConfiguration(object parameter)
        {
            PromptProceedWithoutSaving(PerformCommonConfigReload);
        }

        private void PerformCommonConfigReload()
        {
            try
            {
                IsModified = false;
                IsNewConfiguration = false;

                LastConfigurationType = ConfigurationType.Unknown;
                LastConfigurationPath = null;

                UpdateConfigurationTitle();

                if (ConfigurationInfo != null)
                {
                    ConfigurationInfo.ConfigurationType = LastConfigurationType;
                    ConfigurationInfo.HasChanges = true;
                }

                UpdateCommands(UnsetConfigurationTypeCommand);
            }
            catch (Exception e)
            {
                ErrorLogViewModel.Instance.AddError("Loading Common Configuration failed.", e);
                MessageDialogHost.ShowDialog(
                    messageDialogStyle: MessageDialogStyle.Warning,
                    title: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationWarning"),
                    message: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationError"),
                    new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                );
            }
        }

        #endregion Open Configuration

        #region IsModified
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (value == _isModified)
                    return;
                
                _isModified = value;
                OnPropertyChanged();
                if (! IsModified)
                {
                    foreach (var pane in this.Panes)
                    {
                        pane.IsModified = false;
                    }
                }


                UpdateConfigurationTitle();
            }
        }
        #endregion IsModified

        public bool IsLoadingIncomplete { get; set; }

        #region Save Configuration
        public RelayCommand SaveConfigurationCommand { get; }

        private void SaveConfiguration()
        {
            var isAppSpecificConfiguration = LastConfigurationType == ConfigurationType.Application;
            var configFileName = isAppSpecificConfiguration ?
                ApplicationManager.CalrefenConfigRepo.GetAppSpecificSystemConfigurationFileName(GetApplicationInfos().First(x => x.Information == LastConfigurationPath)) :
                LastConfigurationPath;

            if (ApplicationManager.TryLockSystemConfiguration(configFileName))
            {
                SaveConfigurationInternal();
                return;
            }

            MessageDialogHost.ShowDialog(
                messageDialogStyle: MessageDialogStyle.Notification,
                title: CALREFEN.Babel.StringExtensions.ToLocalizableText("LockedConfigSaveErrorDialogCaption"),
                message: CALREFEN.Babel.StringExtensions.ToLocalizableText("LockedConfigSaveErrorDialogMessage"),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Try again"), SaveConfiguration, false, false, true),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), isDefault: true, isCancel: true)
            );
        }

        private void SaveConfigurationInternal()
        {
            ThreadingOperations.ExecuteOrInvokeInAppThread(() =>
                                                            {
                                                                Window mainWindow = Application.Current.MainWindow;

                                                                if (mainWindow == null)
                                                                    return;

                                                                TextBox focusedTextBox = FocusManager.GetFocusedElement(mainWindow) as TextBox;
                                                                BindingExpression be = focusedTextBox?.GetBindingExpression(TextBox.TextProperty);
                                                                be?.UpdateSource();
                                                            });

            if (LastConfigurationType == ConfigurationType.Application)
            {

                var appInfo = GetApplicationInfos().First(x => x.Information == LastConfigurationPath);
                ApplicationManager.CalrefenConfigRepo.BackupAppSpecificSystemConfigurationFile(appInfo);
                if (IsSmc)
                {
                    ApplicationManager.SaveAppSpecificEquipment(appInfo, Root.Composable as IEquipment);
                }
                else
                {
                    ApplicationManager.SaveAppSpecificSystemConfiguration(appInfo, Root.Composable);
                }

                if (ConfigurationInfo != null)
                {
                    ConfigurationInfo.ConfigurationType = LastConfigurationType;
                    ConfigurationInfo.ApplicationInfo = appInfo.Clone();
                    ConfigurationInfo.HasChanges = true;
                }
            }
            else
            {
                ApplicationManager.SaveSystemConfigurationToFile(LastConfigurationPath, Root.Composable);
                if (ConfigurationInfo != null)
                {
                    ConfigurationInfo.ConfigurationType = LastConfigurationType;
                    ConfigurationInfo.FilePath = LastConfigurationPath;
                    ConfigurationInfo.HasChanges = true;
                }
            }

            IsModified = false;
            IsReadOnlyMode = false;
        }

        public void SaveConfiguration(ApplicationInfo applicationInfo)
        {
            var configFileName = ApplicationManager.CalrefenConfigRepo.GetAppSpecificSystemConfigurationFileName(applicationInfo);

            if (ApplicationManager.TryLockSystemConfiguration(configFileName))
            {
                SaveConfigurationInternal(applicationInfo);
                return;
            }

            MessageDialogHost.ShowDialog(
                messageDialogStyle: MessageDialogStyle.Notification,
                title: CALREFEN.Babel.StringExtensions.ToLocalizableText("LockedConfigSaveErrorDialogCaption"),
                message: CALREFEN.Babel.StringExtensions.ToLocalizableText("LockedConfigSaveErrorDialogMessage"),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Try again"), () => SaveConfiguration(applicationInfo), false, false, true),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), isDefault: true, isCancel: true)
            );
        }

        private void SaveConfigurationInternal(ApplicationInfo applicationInfo)
        {
            ApplicationManager.CalrefenConfigRepo.BackupAppSpecificSystemConfigurationFile(applicationInfo);

            if (IsSmc)
            {
                ApplicationManager.SaveAppSpecificEquipment(applicationInfo, Root.Composable as IEquipment);
            }
            else
            {
                ApplicationManager.SaveAppSpecificSystemConfiguration(applicationInfo, Root.Composable);
            }

            IsModified = false;
            IsReadOnlyMode = false;
            IsNewConfiguration = false;

            LastConfigurationType = ConfigurationType.Application;
            LastConfigurationPath = applicationInfo.Information;

            RegisterRecentConfiguration(new RecentConfigurationInfo(applicationInfo.Clone()));

            UpdateConfigurationTitle();

            if (ConfigurationInfo != null)
            {
                ConfigurationInfo.ConfigurationType = LastConfigurationType;
                ConfigurationInfo.ApplicationInfo = applicationInfo.Clone();
                ConfigurationInfo.HasChanges = true;
            }

            UpdateCommands(SaveConfigurationCommand, ReloadConfigurationCommand);
        }

        private bool CanSaveConfiguration()
        {
            return !IsReadOnlyMode && !IsNewConfiguration && !IsLoadingIncomplete && Root != null;
        }
        #endregion Save Configuration

        #region Reload Configuration
        public RelayCommand ReloadConfigurationCommand { get; }

        private void ReloadConfiguration()
        {
            switch (LastConfigurationType)
            {
                case ConfigurationType.Application:
                    PerformApplicationConfigReload(this.GetApplicationInfos().First(x => x.Information == LastConfigurationPath));
                    break;

                case ConfigurationType.File:
                    PerformConfigReload(LastConfigurationPath);
                    break;
            }
        }
        private bool CanReloadConfiguration()
        {
            return !IsNewConfiguration && Root != null;
        }
        #endregion Reload Configuration

        #region Save As Configuration
        public bool CanSaveAs
        {
            get { return _canSaveAs; }
            set
            {
                if (value == _canSaveAs)
                    return;
                _canSaveAs = value;
                OnPropertyChanged();

                UpdateCommands(SaveAsConfigurationCommand, ReloadConfigurationCommand);
            }
        }
        public RelayCommand SaveAsConfigurationCommand { get; }

        private void SaveAsConfiguration()
        {
            var dlg = new SaveFileDialog
            {
                FileName = Root.Composable.Name,
                DefaultExt = ".oscx",
                Filter = CALREFEN.Babel.StringExtensions.Localize("OMC Config Files|*.oscx|XML Files|*.xml|All Files|*.*"),
                InitialDirectory = OpenAndSaveDirectory
            };

            // was not accessible in some situation
            System.Windows.Forms.DialogResult result = DialogResult.Cancel;
            Application.Current.Dispatcher.Invoke(() => result = dlg.ShowDialog());
            if (result != DialogResult.OK)
                return;

            SaveAsConfiguration(dlg.FileName);
        }

        private void SaveAsConfiguration(string fileName)
        {
            if (ApplicationManager.TryLockSystemConfiguration(fileName))
            {
                SaveAsConfigurationInternal(fileName);
                return;
            }

            MessageDialogHost.ShowDialog(
                messageDialogStyle: MessageDialogStyle.Notification,
                title: CALREFEN.Babel.StringExtensions.ToLocalizableText("LockedConfigSaveErrorDialogCaption"),
                message: CALREFEN.Babel.StringExtensions.ToLocalizableText("LockedConfigSaveErrorDialogMessage"),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Try again"), () => SaveAsConfiguration(), false, false, true),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), isDefault: true, isCancel: true)
            );
        }

        private void SaveAsConfigurationInternal(string fileName)
        {
            OpenAndSaveDirectory = Path.GetDirectoryName(fileName);

            ApplicationManager.SaveSystemConfigurationToFile(fileName, Root.Composable);
            IsModified = false;
            IsReadOnlyMode = false;
            IsNewConfiguration = false;

            LastConfigurationType = ConfigurationType.File;
            LastConfigurationPath = fileName;

            RegisterRecentConfiguration(new RecentConfigurationInfo(fileName));

            UpdateConfigurationTitle();

            if (ConfigurationInfo != null)
            {
                ConfigurationInfo.ConfigurationType = LastConfigurationType;
                ConfigurationInfo.FilePath = LastConfigurationPath;
                ConfigurationInfo.HasChanges = true;
            }

            UpdateCommands(SaveConfigurationCommand, ReloadConfigurationCommand, UnsetConfigurationTypeCommand);
        }
        private bool CanSaveAsConfiguration()
        {
            return Root != null;
        }
        #endregion Save As Configuration

        #region Unset Configuration Type
        public ICommand UnsetConfigurationTypeCommand { get; }

        private void UnsetConfigurationType()
        {
            Action deleteAction = delegate
            {
                if (LastConfigurationType == ConfigurationType.Application)
                {
                    ApplicationInfo appInfo = GetApplicationInfos().First(x => x.Information == LastConfigurationPath);
                    ApplicationManager.RemoveAppSpecificSystemConfiguration(appInfo);
                    ApplicationManager.UnlockLockedSystemConfiguration();
                }

                IsNewConfiguration = true;
                IsModified = true;

                LastConfigurationType = ConfigurationType.File;
                LastConfigurationPath = null;

                UpdateConfigurationTitle();

                if (ConfigurationInfo != null)
                {
                    ConfigurationInfo.ConfigurationType = LastConfigurationType;
                    ConfigurationInfo.FilePath = LastConfigurationPath;
                    ConfigurationInfo.HasChanges = true;
                }

                UpdateCommands(SaveConfigurationCommand, ReloadConfigurationCommand, UnsetConfigurationTypeCommand);
            };
            
            MessageDialogHost.ShowDialog(messageDialogStyle: MessageDialogStyle.YesNoCancel, title: CALREFEN.Babel.StringExtensions.Localize("Delete Configuration"),
                                         message: "Are you sure you want to delete '" + ConfigurationTitle + "'.",
                                         new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Delete"), deleteAction, false, false, true),
                                         new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), isDefault: true, isCancel: true));
        }
        private bool UnsetConfigurationTypeCanExecute()
        {
            return !IsReadOnlyMode && !IsNewConfiguration && Root != null && (LastConfigurationType == ConfigurationType.Unknown || LastConfigurationType == ConfigurationType.Application);
        }
        #endregion Unset Configuration Type

        #endregion Configuration

        #endregion App

        #region Navigation

        public ICommand GotoNextPaneCommand { get; private set; }
        private void GotoNextPane(object parameter)
        {
            if (Panes.Count < 2)
            {
                return;
            }
            int index = Panes.IndexOf(SelectedPane);
            int targetIndex = IsNextPaneForward ? System.Math.Min(index+1, Panes.Count - 1) : System.Math.Max(0, index -1);
            SelectedPane = Panes[targetIndex];
        }

        private bool _isNextPaneForward = true;
        public bool IsNextPaneForward
        {
            get { return _isNextPaneForward; }
            set
            {
                if (value == _isNextPaneForward)
                    return;

                _isNextPaneForward = value;
                OnPropertyChanged();
            }
        }

        #endregion Navigation

        #region User Settings

        public string OpenAndSaveDirectory
        {
            get { return Settings.Default.OpenAndSaveDirectory; }
            set
            {
                if (value == OpenAndSaveDirectory)
                    return;

                Settings.Default.OpenAndSaveDirectory = value;
                Settings.Default.Save();
                OnPropertyChanged();
            }
        }

        public string ImportAndExtendDirectory
        {
            get { return Settings.Default.ImportAndExtendDirectory; }
            set
            {
                if (value == ImportAndExtendDirectory)
                    return;

                Settings.Default.ImportAndExtendDirectory = value;
                Settings.Default.Save();
                OnPropertyChanged();
            }
        }
        public string WriteFirmwareToFileDirectory
        {
            get { return Settings.Default.WriteFirmwareToFileDirectory; }
            set
            {
                if (value == WriteFirmwareToFileDirectory)
                    return;

                Settings.Default.WriteFirmwareToFileDirectory = value;
                Settings.Default.Save();
                OnPropertyChanged();
            }
        }
        public string UpdateFirmwareFromFileDirectory
        {
            get { return Settings.Default.UpdateFirmwareFromFileDirectory; }
            set
            {
                if (value == UpdateFirmwareFromFileDirectory)
                    return;

                Settings.Default.UpdateFirmwareFromFileDirectory = value;
                Settings.Default.Save();
                OnPropertyChanged();
            }
        }

        public ConfigurationType LastConfigurationType
        {
            get { return !string.IsNullOrEmpty(LastConfigurationPath) ? Settings.Default.LastConfigurationType : ConfigurationType.Unknown; }
            set
            {
                if (value == LastConfigurationType)
                    return;

                Settings.Default.LastConfigurationType = value;
                Settings.Default.Save();
                OnPropertyChanged();

                UpdateCommands(UnsetConfigurationTypeCommand);
            }
        }
        public string LastConfigurationPath
        {
            get { return Settings.Default.LastConfigurationPath; }
            set
            {
                if (value == LastConfigurationPath)
                    return;

                Settings.Default.LastConfigurationPath = value;
                Settings.Default.Save();
                OnPropertyChanged();
            }
        }
        public ApplicationInfo LastApplicationInfo { get; set; }

        public bool IsNewConfiguration { get; set; }
        #endregion User Settings

        public void Loaded()
        {
            if (Panes != null)
                foreach (var pane in Panes)
                {
                    pane.OnLoaded();
                }
        }
        public void CleanUp()
        {
            if (Panes != null)
                foreach (var pane in Panes)
                {
                    pane.OnCleanup();
                }

            Equipment = null;
            Root = null;
            _externalApplicationManager = null;
            _configurationInfo = null;
            _instance = null;
        }

        static MainViewModel()
        {
            // adjust chart update frequency
            ControlledUpdateFrequencyViewModelBase.MaxPropertyChangedNotificationDeliveryFrequency = 30;
            ControlledUpdateFrequencyViewModelBase.StartPropertyNotificationDeliveryThread();
        }

        private static MainViewModel _instance;

        public static MainViewModel Instance
        {
            get
            {
                return _instance ??= new MainViewModel();
            }
        }

        public bool IsSmc
        {
            get { return _isSmc; }
            set
            {
                if (value == _isSmc)
                    return;
                _isSmc = value;
                OnPropertyChanged();
            }
        }

        public DriverApplicationManager ApplicationManager { get; }

        public CultureSelectorViewModel CultureSelector { get; private set; }

        public static ConfigurationInfo ConfigurationInfo
        {
            get { return _configurationInfo; }
            set { _configurationInfo = value; }
        }

        /// <summary>
        /// Sets an external DriverApplicationManager (SSM)
        /// </summary>
        /// <returns>The external DriverApplicationManager</returns>
        public static DriverApplicationManager ExternalApplicationManager
        {
            get { return _externalApplicationManager; }
            set { _externalApplicationManager = value; }
        }

        public static bool IsNet45OrNewer()
        {
            // Class "ReflectionContext" exists from .NET 4.5 onwards.
            return Type.GetType("System.Reflection.ReflectionContext", false) != null;
        }

        public string CurrentConfigFileName
        {
            get
            {
                if (this.LastConfigurationType == ConfigurationType.Application)
                {
                    return this.ApplicationManager.CalrefenConfigRepo.GetAppSpecificSystemConfigurationFileName(this.LastApplicationInfo);
                }
                return this.LastConfigurationPath;
            }
        }

        private MainViewModel()
        {
            #region SSM

            if (ExternalApplicationManager != null)
            {
                //use direct access to external ApplicationManager for SSM
                ApplicationManager = ExternalApplicationManager;
            }
#if DEBUG
            else if (TestSupportRequest)
            {
                // path is are fixed in debug mode - device dlls are not copied to userdata, so they will not load

                var appDataPath =
                    @"c:\dev\Tickets\SupportRequest\temp_SupportRequest_InProcess_2018 - 08 - 29T17_24_27.ipsr\AppData";
                var appConfigPath = @"c:\dev\Tickets\SupportRequest\temp_SupportRequest_InProcess_2018 - 08 - 29T17_24_27.ipsr\AppConfig";

                ApplicationManager = new DriverApplicationManager(appDataPath, appConfigPath);
            }
#endif
            else
            {
                ApplicationManager = new DriverApplicationManager();
            }


#endregion SSM


            CultureSelector = new CultureSelectorViewModel();
            AboutBox = new AboutBoxViewModel(AboutBoxViewModel.VersionFormat.MultiLine, "FOSS.txt");

            MessageDialogHost = new MessageDialogHostViewModel();
            InputRequestDialogHost = new MessageDialogHostViewModel();

            var inputManager = new InputManager();
            ServiceLocator.Add(inputManager);
            var inputRequestList = new DialogListViewModel(inputManager, InputRequestDialogHost, InputRequestScope.AfterChanges);
            inputManager.RequestsChanged += (s, e) => ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() => inputRequestList.Update());

            // ensure >= 32 threads are available, which is now a maximum for normal behaviour

            ThreadPool.GetMinThreads(out var workerMin, out var ioMin);
            ThreadPool.GetMaxThreads(out var workerMax, out var ioMax);

            if (workerMin == 1 && ! IsNet45OrNewer())
            {
                Logger.Information("Skipping ThreadPool boost, because single core cpu was detected and .NET 4.5 is not available.", false);
            }
            else
            {
                workerMin = System.Math.Max(workerMin, System.Math.Min(workerMax, 32));
                ThreadPool.SetMinThreads(workerMin, workerMin);
                ThreadPool.GetMinThreads(out workerMin, out ioMin);
            }


            #region Service Mode

            ToggleServiceModeCommand = new RelayCommand(ToggleServiceMode);

            #endregion Service Mode

            #region App

            CloseCommand = new RelayCommand(Close);

            NewConfigurationCommand = new RelayCommand(NewConfiguration);
            AddDeviceCommand = new RelayCommand(AddDevice, AddDeviceCanExecute);
            ImportDeviceCommand = new RelayCommand(ImportDevice, ImportDeviceCanExecute);

            ExtendDeviceFromFileCommand = new RelayCommand(ExtendDeviceFromFile, ExtendDeviceCanExecute);
            ExtendDeviceFromSpectrometerCommand = new RelayCommand(ExtendDeviceFromSpectrometer, CanExtendDeviceFromSpectrometer);

            WriteFirmwareToFileCommand = new RelayCommand(WriteFirmwareToFile, WriteFirmwareToFileCanExecute);
            DisplayDeviceInfoCommand = new RelayCommand(DisplayDeviceInfo, DisplayDeviceInfoCanExecute);
            
            ChangeDeviceIPAddressCommand = new RelayCommand(ChangeDeviceIPAddress, ChangeDeviceIPAddressCanExecute);
            ScanForDevicesCommand = new RelayCommand(ScanForDevices);

            TestConfigurationCommand = new RelayCommand(TestConfiguration, TestConfigurationCanExecute);

            OpenConfigurationCommand = new RelayCommand(delegate(object p) { OpenConfiguration(); });
            OpenCommonConfigurationCommand = new RelayCommand(OpenCommonConfiguration);
            ReloadConfigurationCommand = new RelayCommand(ReloadConfiguration, CanReloadConfiguration);
            SaveConfigurationCommand = new RelayCommand(delegate { SaveConfiguration(); }, p => CanSaveConfiguration());
            SaveAsConfigurationCommand = new RelayCommand(SaveAsConfiguration, CanSaveAsConfiguration);
            UnsetConfigurationTypeCommand = new RelayCommand(UnsetConfigurationType, UnsetConfigurationTypeCanExecute);

            #endregion App

            GotoNextPaneCommand = new RelayCommand(GotoNextPane);
            BetaBanner.Visibility = Visibility.Collapsed;

            IsSmc = false;
            if (ExternalApplicationManager != null)
            {
                IsSmc = ConfigurationInfo == null || ConfigurationInfo.IsSmc;
                IsInServiceMode = ConfigurationInfo?.IsInServiceMode ?? false;
            }
            else
            {
                var omcModeFromConfig = ApplicationSettings.GetAppSetting(OmcModeAppConfigOption);
                if (omcModeFromConfig != null)
                {
                    if (omcModeFromConfig.ToLower().Equals("omc"))
                        this.IsSmc = false;
                    if (omcModeFromConfig.ToLower().Equals("smc"))
                        this.IsSmc = true;
                }
                if (ApplicationSettings.IsCommandLineArgSpecified(SmcCommandLineOption))
                    this.IsSmc = true;
                if (ApplicationSettings.IsCommandLineArgSpecified(MainViewModel.OmcCommandLineOption))
                    this.IsSmc = false;
            }

            this.OmcSmcBrandingInfo = new Base.OmcSmcBrandingInfo(this.IsSmc);
            if (this.OmcSmcBrandingInfo.AdditionalComposableAssemblies != null)
            {
                Framework.ResetStaticAssemblies();
                foreach (var additionalDirectory in this.OmcSmcBrandingInfo.AdditionalComposableAssemblies)
                {
                    var wildcardSplit = additionalDirectory.Split("**", StringSplitOptions.None);
                    var baseDirectory = Path.GetFullPath(wildcardSplit[0]);
                    var assemblyPath = baseDirectory;
                    if (wildcardSplit.Length == 2 && Directory.Exists(baseDirectory))
                    {
                        // search for matching assembly (additionalDirectory + wildcardSplit[1])
                        assemblyPath = Directory.EnumerateDirectories(baseDirectory, "*", SearchOption.AllDirectories)
                                                    .OrderBy(x => x)
                                                    .ToList()
                                                    .Select(dir => Path.Combine(dir, wildcardSplit[1].Substring(1, wildcardSplit[1].Length - 1)))
                                                    .Where(File.Exists)
                                                    .OrderByDescending(x => new FileInfo(x).LastWriteTimeUtc)
                                                    .FirstOrDefault();
                    }

                    if (File.Exists(assemblyPath))
                    {
                        foreach (var additionalLibraryPath in
                            Directory.GetFiles(Path.GetDirectoryName(assemblyPath), "CALREFEN.*.dll"))
                        {
                            Framework.LoadAndReflectAssembly(additionalLibraryPath, Path.GetFileName(additionalLibraryPath));
                        }
                        Framework.LoadAndReflectAssembly(assemblyPath, Path.GetFileName(assemblyPath));
                    }
                }
                this.ApplicationManager.RefreshTypeProvider();
            }

            if (this.IsSmc)
            {
                this.Panes = new ObservableCollection<MainPaneViewModel>
                {
                    new SMCConfigurationPaneViewModel(this) {Name = "Configure", Color = (Color) ColorConverter.ConvertFromString("#2c579b")},
                };
            }
            else
            {
                this.Panes = new ObservableCollection<MainPaneViewModel>
                {
                    new ConfigurationPaneViewModel(this) {Name = "Configure", Color = (Color) ColorConverter.ConvertFromString("#2c579b")},
                    new MeasurementPaneViewModel(this) {Name = "Measure", Color = (Color) ColorConverter.ConvertFromString("#217345")},
                };
            }
            SelectedPane = Panes[0];

            OnCultureChanged();

            _applicationControllerEquipmentChangedReactor = new PropertyChangedReactor<IEquipment>(this, nameof(ApplicationController) + "." + nameof(ApplicationController.Equipment), (r, ov, nv) =>
            {
                var equipment = ObservableComposable.GetOrCreate(ApplicationController?.Equipment);
                Equipment = equipment?.AsEquipment;
            });

            ThreadingOperations.BeginInvokeInAppThread(new Action(OnFirstStart));
        }

        private void OnFirstStart()
        {
            if (ConfigurationInfo != null)
            {
                switch (ConfigurationInfo.ConfigurationType)
                {
                    case ConfigurationType.Unknown:
                        OpenCommonConfigurationCommand.Execute(null);
                        ConfigurationInfo.HasChanges = false;
                        break;

                    case ConfigurationType.Application:

                        try
                        {
                            if (ConfigurationInfo.ApplicationInfo != null)
                            {
                                ApplicationInfo appInfo = ApplicationManager.GetRegisteredApplications().GetApplicationInfoWithoutPatchComparison(ConfigurationInfo.ApplicationInfo);

                                if (appInfo != null)
                                {
                                    OpenConfiguration(appInfo);
                                    ConfigurationInfo.HasChanges = false;
                                }
                                else
                                {
                                    MessageDialogHost.ShowDialog(
                                        messageDialogStyle: MessageDialogStyle.Warning,
                                        title: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationWarning"),
                                        message: CALREFEN.Babel.StringExtensions.Localize("MessageApplicationSpecificConfigurationError") + Environment.NewLine + Environment.NewLine +
                                                 $"'{(string.IsNullOrWhiteSpace(ConfigurationInfo.ApplicationInfo.DisplayName) ? ConfigurationInfo.ApplicationInfo.Name : ConfigurationInfo.ApplicationInfo.DisplayName)} {ConfigurationInfo.ApplicationInfo.MajorVersion}.{ConfigurationInfo.ApplicationInfo.MinorVersion}'",
                                        new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                                        );
                                    OpenCommonConfigurationCommand.Execute(null);
                                }
                            }
                            else
                            {
                                OpenCommonConfigurationCommand.Execute(null);
                            }
                        }
                        catch (MissingComposablePluginException e)
                        {
                            ErrorLogViewModel.Instance.AddError("Loading Configuration failed.", e);
                            ShowMissingComposablePluginWarning(e);
                        }
                        break;


                    case ConfigurationType.File:

                        try
                        {
                            PerformConfigReload(ConfigurationInfo.FilePath);
                            OpenAndSaveDirectory = Path.GetDirectoryName(ConfigurationInfo.FilePath);
                            ConfigurationInfo.HasChanges = false;
                        }
                        catch (FileNotFoundException)
                        {
                            MessageDialogHost.ShowDialog(
                                messageDialogStyle: MessageDialogStyle.Warning,
                                title: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationWarning"),
                                message: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationNotFound") + Environment.NewLine + Environment.NewLine + "'" + ConfigurationInfo.FilePath + "'",
                                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), () => OpenCommonConfigurationCommand.Execute(null), false, false, true)
                            );
                        }
                        catch (MissingComposablePluginException e)
                        {
                            ErrorLogViewModel.Instance.AddError("Loading Configuration failed.", e);
                            ShowMissingComposablePluginWarning(e);
                        }
                        catch (Exception e)
                        {
                            ErrorLogViewModel.Instance.AddError("Loading Configuration failed.", e);
                            MessageDialogHost.ShowDialog(
                                messageDialogStyle: MessageDialogStyle.Warning,
                                title: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationWarning"),
                                message: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationError") + Environment.NewLine + Environment.NewLine + "'" + ConfigurationInfo.FilePath + "'",
                                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                                );
                        }
                        break;
                }
            }
            else
            {
                string startupFile = ((App) Application.Current).InitialFileToLoad;
                string startupConfigPath = App.InitialConfigurationPathToLoad;
                string lastFileToLoad = String.IsNullOrEmpty(startupFile) ? Settings.Default.LastConfigurationPath : startupFile;

                if (!String.IsNullOrEmpty(startupConfigPath))
                {
                    var findFilterConfigurationPath = String.IsNullOrEmpty(startupConfigPath) ? this.LastConfigurationPath : startupConfigPath;
                    var appInfo = GetApplicationInfos().FirstOrDefault(x => x.Information == findFilterConfigurationPath);
                    if (appInfo != null)
                        OpenConfiguration(appInfo);
                    else
                        OpenCommonConfigurationCommand.Execute(null);
                }
                else if (!String.IsNullOrEmpty(lastFileToLoad))
                {
                    try
                    {
                        if (string.IsNullOrEmpty(startupFile) && LastConfigurationType == ConfigurationType.Application)
                        {
                            var appInfo = GetApplicationInfos().FirstOrDefault(x => x.Information == LastConfigurationPath);

                            if (appInfo != null)
                                OpenConfiguration(appInfo);
                            else
                                OpenCommonConfigurationCommand.Execute(null);
                        }
                        else
                        {
                            PerformConfigReload(lastFileToLoad);
                            OpenAndSaveDirectory = Path.GetDirectoryName(lastFileToLoad);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        MessageDialogHost.ShowDialog(
                            messageDialogStyle: MessageDialogStyle.Warning,
                            title: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationWarning"),
                            message: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationNotFound") + Environment.NewLine + Environment.NewLine + "'" + lastFileToLoad + "'",
                            new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), () => OpenCommonConfigurationCommand.Execute(null), false, false, true)
                        );
                    }
                    catch (MissingComposablePluginException e)
                    {
                        ErrorLogViewModel.Instance.AddError("Loading Configuration failed.", e);
                        ShowMissingComposablePluginWarning(e);
                    }
                    catch (Exception e)
                    {
                        ErrorLogViewModel.Instance.AddError("Loading Configuration failed.", e);
                        MessageDialogHost.ShowDialog(
                            messageDialogStyle: MessageDialogStyle.Warning,
                            title: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationWarning"),
                            message: CALREFEN.Babel.StringExtensions.Localize("MessageConfigurationError") + Environment.NewLine + Environment.NewLine + "'" + lastFileToLoad + "'",
                            new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
                        );
                    }
                }
                else
                {
                    OpenCommonConfigurationCommand.Execute(null);
                }
            }

            // Preload monster
            Task.Factory.StartNew(() => new GalmeDorLicenseManager());
        }

        private void ShowMissingComposablePluginWarning(MissingComposablePluginException err)
        {
            IComposableType type = ApplicationManager.TypeProvider.GetTypes(err.ComposableType)?.FirstOrDefault();

            MessageDialogHost.ShowDialog(
                messageDialogStyle: MessageDialogStyle.Warning,
                title: CALREFEN.Babel.StringExtensions.Localize("MissingComposablePluginCaption"),
                message:
                    type != null
                        ? string.Format(CALREFEN.Babel.StringExtensions.Localize("MissingComposablePluginText1"), CALREFEN.Babel.StringExtensions.Localize(type.DisplayName))
                        : err.Message + Environment.NewLine + CALREFEN.Babel.StringExtensions.Localize("MissingComposablePluginText2"),
                new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"), true, true)
            );
        }

        internal void PromptProceedWithoutSaving(Action yesAction)
        {
            if (IsModified)
            {
                Action saveAction = delegate
                {
                    if (IsNewConfiguration)
                        SaveAsConfiguration();
                    else
                        SaveConfiguration();

                    if (!IsModified)
                        yesAction();
                };

                MessageDialogHost.ShowDialog(messageDialogStyle: MessageDialogStyle.YesNoCancel, title: CALREFEN.Babel.StringExtensions.Localize("MessageConfigChanged"),
                                             message: CALREFEN.Babel.StringExtensions.Localize("MessageProceedWithoutSaving"),
                                             new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Save"), saveAction, false, false, true),
                                             new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("DontSave"), yesAction, false, false, true),
                                             new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("Cancel"), isDefault: true, isCancel: true));
            }
            else
                yesAction();
        }

        public IEnumerable<ApplicationInfo> GetApplicationInfos(
            CALREFEN.GalmeDor.Base.OmcSmcBrandingInfo.FilterMode filterMode = CALREFEN.GalmeDor.Base.OmcSmcBrandingInfo.FilterMode.All)
        {
            IEnumerable<ApplicationInfo> infos = ApplicationManager.GetRegisteredApplications().ActiveApplicationInfos;

            switch (filterMode)
            {
                case CALREFEN.GalmeDor.Base.OmcSmcBrandingInfo.FilterMode.None:
                    infos = new List<ApplicationInfo>();
                    break;

                case CALREFEN.GalmeDor.Base.OmcSmcBrandingInfo.FilterMode.Filter:
                    if (this.OmcSmcBrandingInfo?.ApplicationFilter?.Count > 0 &&
                        !ApplicationSettings.IsCommandLineArgSpecified(NoBrandingCommandLineOption))
                    {
                        infos = ApplicationManager.GetRegisteredApplications().ActiveApplicationInfos.Where(x => this.OmcSmcBrandingInfo.ApplicationFilter.Contains(x.Name));
                    }
                    break;

                case CALREFEN.GalmeDor.Base.OmcSmcBrandingInfo.FilterMode.All:
                    break;

                default:
                    throw new NotSupportedException("OmcSmcBrandingInfo.FilterMode not supported");
            }

            return infos;
        }

        private void OnCultureChanged()
        {
            UpdateAppNames();
            UpdateAboutButtonText();
            UpdateConfigurationTitle();

            if (IsSmc)
                Panes.OfType<SMCConfigurationPaneViewModel>().FirstOrDefault()?.Localize();
            else
                Panes.OfType<ConfigurationPaneViewModel>().FirstOrDefault()?.Localize();
        }

        public void Localize()
        {
            this.OnCultureChanged();
        }
    }
}
