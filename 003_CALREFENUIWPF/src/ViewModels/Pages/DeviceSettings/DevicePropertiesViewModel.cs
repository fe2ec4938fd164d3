/*
 * Backs the settings page of one measurement device. The constructor reads a UnitParameter once
 * and works out which page sections exist and what the user may do. It then wires commands for
 * init, deinit, profile change, referencing, integration-time determination and user calibration.
 * Spectral models get integration-time and glass-detection state; resistance models get a smaller
 * referencing and glass-detection set. Edits write straight into the model's arrays and module
 * parameters and call InvokeModified. A periodic OnUpdateTimerElapsed call refreshes command
 * states, read-only integration times, lamp, calibration and reference displays under _updateLock,
 * which edits and determination calls also take.
 */
using CALREFEN;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Exceptions;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Data;
using CALREFEN.Driver.Data;
using CALREFEN.Licensing;
using CALREFEN.Math.Calculation;
using CALREFEN.Modules.LVDT;
using CALREFEN.Platform.Windows;
using CALREFEN.Referencing;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.LocalizedSource;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory;
using CALREFEN.UI.WPF.ViewModels.Popup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.Windows.Controls.ChartView;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings
{
    /// <summary>
    /// The view model of the pages for device properties
    /// </summary>
    public class DevicePropertiesViewModel : DeviceSettingsDetailsViewModelBase, ILocalizableViewModel
    {
        /// <summary>
        /// Serial display built by UpdateTitleAndDeviceSerial; it is null for non-spectral models
        /// or a blank serial, so the view can hide the row.
        /// </summary>
        private ModelCheckResultViewModel _serialNumberDisplay;
        private string _title;

        private bool _hasLampsSection;
        private List<LampInfoViewModel> _lampInfos;

        private bool _hasWaveTraceSection;
        private string _range1Label;
        private string _range2Label;
        /// <summary>
        /// _range1Type and _range2Type are written only by CreateIntegrationTimesSection. A null
        /// type means that range does not exist on the device, and HasRange1/HasRange2 read these
        /// fields directly.
        /// </summary>
        private SpectralRange? _range1Type;
        private SpectralRange? _range2Type;
        /// <summary>
        /// One source per range for transmission and reflection, taken from the first channel of
        /// each type. A field stays null when the channel has no source in that range, which drives
        /// the Has*Source flags and makes the getters return 0.
        /// </summary>
        private SpectrumSourceParameter _transmissionRange1Source;
        private SpectrumSourceParameter _transmissionRange2Source;
        private SpectrumSourceParameter _reflectionRange1Source;
        private SpectrumSourceParameter _reflectionRange2Source;
        /// <summary>
        /// Bypass keeps arrays because bypass sources of one range are gathered from every channel
        /// and grouped. Several modules can therefore share a range, and the setters clamp against
        /// the limits of all of them.
        /// </summary>
        private SpectrumSourceParameter[] _bypassRange1Sources;
        private SpectrumSourceParameter[] _bypassRange2Sources;
        private bool _canEditIntegrationTimesAndAverages;
        private bool _hasSampleMeasurementSection;
        private bool _hasSampleIntegrationTimesSection;
        private bool _hasEditableSampleIntegrationTimesSection;
        private bool _hasEditableSampleIntegrationTimesForBypass;
        private bool _hasSynchronizedSampleIntegrationTimesSection;
        private bool _hasEditableSynchronizedSampleIntegrationTimesSection;
        private bool _hasEditableSampleAverageSection;
        private bool _hasEditableSynchronizedSampleAverageSection;
        /// <summary>
        /// Serializes cancelling a sample determination with its cleanup; the external
        /// determination uses a separate lock of its own.
        /// </summary>
        private readonly object _autoCalculateSampleIntegrationTimesLock = new object();
        private bool _canAutoCalculateIntegrationTimes;
        private bool _hasExternalIntegrationTimesSection;
        private bool _hasEditableExternalIntegrationTimesSection;
        private bool _isSequentialBypass;
        private readonly object _autoCalculateExternalIntegrationTimesLock = new object();
        private bool _canAutoCalculateExternalIntegrationTimes;
        private bool _hasGlassDetectionSection;
        private string _monitoredWavelengthDescription;
        /// <summary>
        /// First module of the spectral model when it is a Garmerio source parameter, otherwise
        /// null. Every glass-detection property reads and writes this object directly. It is
        /// assigned only in the constructor's spectral branch.
        /// </summary>
        private readonly GarmerioSpectrumSourceParameterBase _garmerioSpectrumSourceParameter;
        private bool _hasExternalReferenceSection;
        private bool _hasAutomaticExternalReferenceSection;
        private bool _hasExtendedAutomaticExternalReferenceSection;
        /// <summary>
        /// The _supports flags and _canReferenceInternalInPrinciple are set once in the constructor
        /// from the referencing control's supported measurement types. They keep their default
        /// false when the group was not initialized or no referencing control was given.
        /// </summary>
        private readonly bool _supportsWhiteReference;
        private LazyLocalizationString _referenceWhiteButtonText;
        private readonly bool _supportsBlackOrBlankReference;
        private LazyLocalizationString _referenceBlackOrBlankButtonText;
        private readonly bool _supportsExternalReference;
        private bool _hasInternalReferenceSection;
        private bool _hasAutomaticInternalReferenceSection;
        private bool _hasExtendedAutomaticInternalReferenceSection;
        private bool _automaticInternalReferencingEnabled;
        private bool _automaticExternalReferencingEnabled;
        /// <summary>
        /// Spectral model this view model edits. CreateIntegrationTimesSection sets it once, and
        /// every integration-time and average accessor then reads it. It stays null for
        /// non-spectral models; the ranges then stay null too and the getters return 0.
        /// </summary>
        private SpectralUnitParameter _spectralUnitParamter;
        /// <summary>
        /// Holds the model-based part of CanInit; the CanInit getter adds the group check on top of
        /// it.
        /// </summary>
        private bool _canInit;
        private readonly bool _canReferenceInternalInPrinciple;
        private bool _hasUserCalibrationSection;
        private bool _canExecuteUserCalibration;
        private bool _hasTrends;
        /// <summary>
        /// Shared by OnUpdateTimerElapsed, Update, SetIntegrationTime, DetermineIntegrationTime and
        /// GetBufferedIntegrationTimeDeterminationEventArgs, so polling does not interleave with
        /// integration-time edits or determination calls.
        /// </summary>
        private object _updateLock = new object();
        /// <summary>
        /// Whether the parent group was initialized when this view model was built; it is fixed and
        /// gates init, referencing, determination and lamp-trend queries.
        /// </summary>
        private readonly bool _groupIsInitialized;

        #region General

        private bool _hasGeneralSection;
        /// <summary>
        /// True while a device is being deinitialized, reinitialized or switched to another
        /// profile. OnUpdateTimerElapsed returns at once while it is set, so the timer does not
        /// poll a device that is briefly down.
        /// </summary>
        private bool _isChangingProfile;

        /// <summary>
        /// Creates <see cref="DevicePropertiesViewModel"/>
        /// </summary>
        /// <param name="page">The page</param>
        /// <param name="model">The current state of the device parameters</param>
        /// <param name="measurementSystemName">Current device group name</param>
        /// <param name="groupIsInitialized">Indicates if parent <see cref="DeviceGroupPropertiesViewModel.IsInitialized"/></param>
        /// <param name="onInitDeinitOrChangeProfile">Callback invoked after the device was initialized, deinitialized or its profile changed.</param>
        /// <param name="equipmentParameterProvider">Provider to equipment parameters.</param>
        /// <param name="controlProvider">Provider to control the system.</param>
        /// <param name="referencingControl">Provider to referencing control.</param>
        /// <param name="resetLampHoursAction">Action id for resetting lamp hours.</param>
        /// <param name="changeDeviceCalibrationAction">Action id for change device calibration.</param>
        /// <param name="dialogHost">The current message dialog host view model.</param>
        /// <param name="popupHost">The current popup host view model.</param>
        public DevicePropertiesViewModel(IDevicePropertiesPage page, UnitParameter model, string measurementSystemName, bool groupIsInitialized,
            Action<DevicePropertiesViewModel> onInitDeinitOrChangeProfile, IEquipmentParameterProvider equipmentParameterProvider, IControlProvider controlProvider, IReferencingControl referencingControl,
            string resetLampHoursAction, string changeDeviceCalibrationAction, MessageDialogHostViewModel dialogHost, Popup.PopupHostViewModel popupHost)
        {
            Page = page;
            ResetLampHoursAction = resetLampHoursAction;
            ChangeDeviceCalibrationAction = changeDeviceCalibrationAction;
            _groupIsInitialized = groupIsInitialized;

            Model = model;

            MeasurementSystemName = measurementSystemName;
            OnInitDeinitOrChangeProfile = onInitDeinitOrChangeProfile;

            EquipmentParameterProvider = equipmentParameterProvider;
            ControlProvider = controlProvider;
            ReferencingControl = referencingControl;

            DialogHost = dialogHost;
            PopupHost = popupHost;

            // Both state view models are created before any early return, so bindings always find
            // an object whether or not the referencing sections are shown.
            ExternalReferenceState = new ReferenceMeasurementStateViewModel();
            InternalReferenceState = new ReferenceMeasurementStateViewModel();

            // Supported reference measurement types are queried only when the group is initialized
            // and a referencing control exists. Otherwise the list is null, the two button texts
            // stay unset and every _supports flag keeps its default of false.
            var referenceMeasurementTypes = _groupIsInitialized && (referencingControl != null)
                    ? referencingControl.GetSupportedMeasurementTypes(MeasurementSystemName, new[] { model.SourceName }).ToList()
                    : null;

            if (referenceMeasurementTypes != null)
            {
                // For each condition the first matching type supplies the button caption. If the
                // device offers no type for that condition, a generic localized caption is used
                // instead.
                var maxRef = referenceMeasurementTypes.FirstOrDefault(x => x.ReferenceConditionType == ReferenceConditionType.Maximum);
                ReferenceWhiteButtonText = maxRef?.ReferenceMeasurementName.ToLocalizableText() ?? "GenericMaximumReferenceName".ToLocalizableText();

                var minRef = referenceMeasurementTypes.FirstOrDefault(x => x.ReferenceConditionType == ReferenceConditionType.Minimum);
                ReferenceBlackOrBlankButtonText = minRef?.ReferenceMeasurementName.ToLocalizableText() ?? "GenericMinimumReferenceName".ToLocalizableText();

                _supportsWhiteReference = referenceMeasurementTypes.Any(x => x.ReferenceConditionType == ReferenceConditionType.Maximum);
                _supportsBlackOrBlankReference = referenceMeasurementTypes.Any(x => x.ReferenceConditionType == ReferenceConditionType.Minimum);
                // The combined external reference needs both a maximum and a minimum condition.
                // For example, a device that offers only a Maximum type gets
                // _supportsWhiteReference true but _supportsExternalReference false, so only the
                // white-condition command can run.
                _supportsExternalReference = _supportsWhiteReference && _supportsBlackOrBlankReference;
                _canReferenceInternalInPrinciple = referenceMeasurementTypes.Any(x => x.Type == ReferenceMeasurementType.Internal);
            }

            // The three external reference commands save pending modifications first
            // (saveBeforeIfModified is true). Their Can* properties also poll the referencing
            // service, so the commands are disabled while a referencing operation runs.
            ReferenceExternalCommand = new RelayCommand(() => ExecuteDeviceAction(ReferenceExternal, null, true), () => CanReferenceExternal);
            ReferenceWhiteConditionCommand = new RelayCommand(() => ExecuteDeviceAction(ReferenceWhiteCondition, null, true), () => CanReferenceExternalMaximum);
            ReferenceBlackOrBlankConditionCommand = new RelayCommand(() => ExecuteDeviceAction(ReferenceExternalBlackOrBlank, null, true), () => CanReferenceExternalMinimum);
            // User calibration uses a UACRelayCommand tied to the ChangeDeviceCalibrationAction
            // id, in addition to the CanExecuteUserCalibration flag that Update refreshes.
            ExecuteUserCalibrationCommand = new UACRelayCommand(ChangeDeviceCalibrationAction, ExecuteUserCalibration, () => CanExecuteUserCalibration);
            // All charts start hidden; Update makes them visible only after a trend with data has
            // produced a path.
            InternalReferenceTrend = new SCSimpleDateTimeValueChartViewModel { IsVisible = false };
            ExternalReferenceTrend = new SCSimpleDateTimeValueChartViewModel { IsVisible = false };
            ExternalReferenceMultiTrend = new SCDualDateTimeValueChartViewModel { IsVisible = false };

            // The spectral and resistance branches are independent checks. If each conversion
            // yields a model, both branches run, and values the resistance branch assigns later
            // replace the spectral ones.
            var spectralModel = model.ToSpectralUnitParameter();
            if (spectralModel != null)
            {
                // isInitialized also accepts a model that is complete but not yet initialized. The
                // integration-time, sample and glass-detection sections can therefore show before
                // initialization, while referencing, init/deinit and profile flags use
                // IsInitialized alone.
                var isInitialized = spectralModel.IsInitialized || spectralModel.IsComplete;

                IsSpectralUnit = true;
                // Sequential bypass is recognised by the alternating source/bypass operation
                // behaviour. While it is set, bypass rows drop out of the sample integration-time
                // editors and the auto-determination dialog is told about it.
                IsSequentialBypass = spectralModel.AvailableOperationBehaviours.Contains(SpectralOperationBehavior.source_bypass_alternating);

                // The automatic referencing sections need an initialized device and equipment
                // support for that reference type. The external one also needs the model to allow
                // external referencing.
                HasAutomaticInternalReferenceSection = spectralModel.IsInitialized && equipmentParameterProvider.SupportsAutomaticReferenceMeasurement(measurementSystemName, spectralModel.SourceName, ReferenceMeasurementType.Internal);
                HasAutomaticExternalReferenceSection = spectralModel.IsInitialized && equipmentParameterProvider.SupportsAutomaticReferenceMeasurement(measurementSystemName, spectralModel.SourceName, ReferenceMeasurementType.External) && spectralModel.AllowExternalReferencing;


                AutomaticInternalReferencingEnabled = spectralModel.AutomaticInternalReferenceMeasurement;
                AutomaticExternalReferencingEnabled = spectralModel.AutomaticExternalReferenceMeasurement;

                // Cannot reference internally if settings do not permit it although the device supports internal referencing
                HasExtendedAutomaticInternalReferenceSection = referencingControl != null && spectralModel.IsInitialized && _canReferenceInternalInPrinciple;
                // The extended external section appears when either condition type is supported,
                // whereas the combined ReferenceExternalCommand needs both.
                HasExtendedAutomaticExternalReferenceSection = referencingControl != null && spectralModel.IsInitialized && spectralModel.AllowExternalReferencing && (_supportsWhiteReference || _supportsBlackOrBlankReference);

                // These flags simply mirror the extended sections; nothing recomputes them after
                // construction.
                ShowInternalReferenceState = HasExtendedAutomaticInternalReferenceSection;
                ShowExternalReferenceState = HasExtendedAutomaticExternalReferenceSection;

                // Cannot init if already initialized or group state is too early or some licence is missing
                CanInit = !spectralModel.IsInitialized && spectralModel.IsEnabled && spectralModel.IsDeviceEnabled;
                // Cannot deinit if currently not initialized
                CanDeinit = (spectralModel.IsInitialized && ReferencingControl != null) || (spectralModel.IsInitialized && LicenseManagerBase.Instance.IsLicensed(new LicenseFeature("MI_OSS_IP_M_cg_Thinfilm", "2.0")));

                // Profiles can be switched only when at least two are offered. For example, a
                // single profile gives canChange false, which disables the command and hides the
                // section. The section also needs a named active profile and an initialized
                // device.
                var canChange = spectralModel.AvailableDeviceProfiles != null && spectralModel.AvailableDeviceProfiles.Length >= 2;
                CanChangeProfile = canChange && spectralModel.IsEnabled;
                HasProfilesSection = canChange && !string.IsNullOrEmpty(spectralModel.ActiveDeviceProfile) && spectralModel.IsInitialized;
                ActiveProfile = new LazyLocalizationString(spectralModel.ActiveDeviceProfile.ToLocalizableText());

                // The general section is computed before the wave trace state.
                // HasWaveTraceSection's setter recomputes it whenever that flag changes, so both
                // orders give the same result.
                UpdateHasGeneralSection();
                UpdateWaveTraceSection(model);

                // Worked cases for an initialized model. SynchronizeMeasurements false with manual
                // time true gives the plain section and its editable form. Synchronized with
                // manual false gives only the read-only synchronized section. Synchronized with
                // manual true gives only the editable synchronized section.
                HasSampleIntegrationTimesSection = isInitialized && !spectralModel.SynchronizeMeasurements;
                HasEditableSampleIntegrationTimesSection = HasSampleIntegrationTimesSection && spectralModel.SampleMeasurementUseManualIntegrationTime;

                HasSynchronizedSampleIntegrationTimesSection = isInitialized && !spectralModel.SampleMeasurementUseManualIntegrationTime && spectralModel.SynchronizeMeasurements;
                HasEditableSynchronizedSampleIntegrationTimesSection = isInitialized && spectralModel.SampleMeasurementUseManualIntegrationTime && spectralModel.SynchronizeMeasurements;

                // Per-channel bypass editors are hidden in sequential bypass mode, even when the
                // sample section itself is editable.
                HasEditableSampleIntegrationTimesForBypass = HasEditableSampleIntegrationTimesSection && !IsSequentialBypass;

                // Average editing appears only in the Garmerio user interface, and only when some
                // sample time section is visible.
                HasEditableSampleAvarageSection = isInitialized && (HasSampleIntegrationTimesSection || HasEditableSampleIntegrationTimesSection || HasSynchronizedSampleIntegrationTimesSection || HasEditableSynchronizedSampleIntegrationTimesSection) && !spectralModel.SynchronizeMeasurements && UserInterface.IsGarmerio;

                // Synchronized counterpart of the average editor, with the same visibility test
                // but for synchronized measurements. The SynchronizeMeasurements condition is
                // opposite in the two, so at most one average editor shows.
                HasEditableSynchronizedSampleAverageSection = isInitialized && (HasSampleIntegrationTimesSection || HasEditableSampleIntegrationTimesSection || HasSynchronizedSampleIntegrationTimesSection || HasEditableSynchronizedSampleIntegrationTimesSection) && spectralModel.SynchronizeMeasurements && UserInterface.IsGarmerio;

                // The sample section is the union of its six sub-sections, so it disappears only
                // when all of them are hidden.
                HasSampleMeasurementSection = isInitialized && (HasSampleIntegrationTimesSection || HasEditableSampleIntegrationTimesSection || HasSynchronizedSampleIntegrationTimesSection || HasEditableSynchronizedSampleIntegrationTimesSection || HasEditableSampleAvarageSection || HasEditableSynchronizedSampleAverageSection);

                // External integration times show whenever external referencing is allowed. They
                // are editable only when they are not determined automatically on external
                // referencing, and then their bypass row also depends on sequential bypass.
                HasExternalIntegrationTimesSection = isInitialized && spectralModel.AllowExternalReferencing;
                HasEditableExternalIntegrationTimesSection = HasExternalIntegrationTimesSection && !spectralModel.DetermineIntegrationTimeOnExternalReference;
                HasEditableExternalIntegrationTimesForBypass = HasEditableExternalIntegrationTimesSection && !IsSequentialBypass;

                HasInternalReferenceSection = HasAutomaticInternalReferenceSection || HasExtendedAutomaticInternalReferenceSection;

                // Reference averages are edited in the external section when external referencing
                // is allowed. Otherwise they move to the internal section if that exists. The
                // internal flag requires the external one to be false, so the editor never appears
                // in both.
                HasEditableReferenceAverageSectionInExternalReferencingSection = isInitialized && spectralModel.AllowExternalReferencing;
                HasEditableReferenceAverageSectionInInternalReferencingSection = isInitialized && HasInternalReferenceSection && !HasEditableReferenceAverageSectionInExternalReferencingSection;
                // The external section shows when any of its three parts is visible.
                HasExternalReferenceSection = HasAutomaticExternalReferenceSection || HasExtendedAutomaticExternalReferenceSection || HasEditableReferenceAverageSectionInExternalReferencingSection;

                // CreateIntegrationTimesSection throws InvalidOperationException for module
                // layouts it does not support. The message is exposed through Error for the view
                // and logged.
                try
                {
                    CreateIntegrationTimesSection(spectralModel);
                }
                catch (InvalidOperationException ex)
                {
                    Error = new KnownErrorViewModel
                    {
                        MainMessage = "An error occured!".ToLocalizableText(),
                        DetailMessage = ex.Message.ToLocalizableText()
                    };

                    Logger.Error(ex);
                    // Returning here skips glass detection, the resistance branch, the creation of
                    // InitCommand, DeinitCommand, ChangeProfileCommand,
                    // GotoReferenceHistoryPageCommand, both auto-calculate commands and
                    // ReferenceInternalCommand, and Localize. OnUpdateTimerElapsed ignores a view
                    // model whose Error is set.
                    return;
                }

                // Glass detection uses the first module, and only when it is an Garmerio source
                // parameter.
                _garmerioSpectrumSourceParameter = spectralModel.ModuleParameters.FirstOrDefault() as GarmerioSpectrumSourceParameterBase;
                // Glass detection needs all of the following: an initialized or complete model,
                // the Garmerio user interface, a Garmerio first module and the GlassDetection
                // trigger mode among the model's trigger modes.
                HasGlassDetectionSection = isInitialized && UserInterface.IsGarmerio && _garmerioSpectrumSourceParameter != null && model.AvailableTriggerModes.Contains(TriggerMode.GlassDetection);
                if (HasGlassDetectionSection)
                {
                    // The module values are copied into a new settings object wrapped by a
                    // Property. The editor changes that copy, and
                    // OnSpectralGlassDetectionPropertyPropertyChanged writes it back to the module
                    // on every Value change.
                    var settings = new SpectralGlassDetectionSettings
                    {
                        OptoLevelDiffInPercent = _garmerioSpectrumSourceParameter.OptoLevelDiffInPercent,
                        OptoMeasBoxHeightInPercent = _garmerioSpectrumSourceParameter.OptoMeasBoxHeightInPercent,
                        OptoMeasBoxWidth = _garmerioSpectrumSourceParameter.OptoMeasBoxWidth,
                        OptoMonitorPixel = _garmerioSpectrumSourceParameter.OptoMonitorPixel,
                        OptoPixelAverage = _garmerioSpectrumSourceParameter.OptoPixelAverage
                    };

                    var property = new Property(nameof(GlassDetectionSettings), settings);
                    property.PropertyChanged += OnSpectralGlassDetectionPropertyPropertyChanged;

                    // The editor also receives the module's wavelength array, next to the wrapped
                    // settings.
                    GlassDetectionSettings = new GlassDetectionSettingsPropertyViewModel(property, _garmerioSpectrumSourceParameter.WavelengthArray);
                }
            }

            var resistanceModel = model.ToGarmerioResistanceUnitParamter();
            if (resistanceModel != null)
            {
                // For resistance models, as for spectral ones, isInitialized counts a complete
                // model as initialized for the glass-detection check.
                var isInitialized = resistanceModel.IsInitialized || resistanceModel.IsComplete;

                // Cannot init if already initialized or group state is too early or some licence is missing
                CanInit = !resistanceModel.IsInitialized && resistanceModel.IsEnabled;
                // Cannot deinit if currently not initialized
                CanDeinit = (resistanceModel.IsInitialized && ReferencingControl != null);

                // Resistance glass detection needs no special module, only an initialized or
                // complete model, the Garmerio user interface and the GlassDetection trigger mode.
                HasGlassDetectionSection = isInitialized && UserInterface.IsGarmerio && resistanceModel.AvailableTriggerModes.Contains(TriggerMode.GlassDetection);

                // For resistance devices the external section and its extended part simply follow
                // IsInitialized. The automatic part also needs equipment support for external
                // reference measurement.
                HasAutomaticExternalReferenceSection = resistanceModel.IsInitialized && equipmentParameterProvider.SupportsAutomaticReferenceMeasurement(measurementSystemName, resistanceModel.SourceName, ReferenceMeasurementType.External);
                HasExternalReferenceSection = resistanceModel.IsInitialized;
                HasExtendedAutomaticExternalReferenceSection = resistanceModel.IsInitialized;

                ShowExternalReferenceState = HasExtendedAutomaticExternalReferenceSection;

                AutomaticExternalReferencingEnabled = resistanceModel.AutomaticExternalReferenceMeasurement;

                if (HasGlassDetectionSection)
                {
                    // The resistance model's box gap, height and width map onto the
                    // level-difference, height and width fields of BasicGlassDetectionSettings.
                    // There is no monitored pixel or pixel average on this path.
                    var settings = new BasicGlassDetectionSettings
                    {
                        OptoLevelDiffInPercent = resistanceModel.MeasBoxGap,
                        OptoMeasBoxHeightInPercent = resistanceModel.MeasBoxHeight,
                        OptoMeasBoxWidth = resistanceModel.MeasBoxWidth,
                    };

                    var property = new Property(nameof(CALREFEN.Toolkit.Product.BasicGlassDetectionSettings), settings);
                    property.PropertyChanged += OnResistanceGlassDetectionPropertyPropertyChanged;

                    // Unlike the spectral branch, this editor is built without a wavelength array.
                    GlassDetectionSettings = new GlassDetectionSettingsPropertyViewModel(property);
                }
            }

            // Commands are created after all Can* state is known. CanInit, CanDeinit and
            // CanChangeProfile are only assigned in the constructor, so the enablement of these
            // three commands stays fixed for this view model's lifetime.
            InitCommand = new RelayCommand(Init, () => CanInit);
            DeinitCommand = new RelayCommand(Deinit, () => CanDeinit);
            ChangeProfileCommand = new RelayCommand(ChangeProfile, () => CanChangeProfile);
            GotoReferenceHistoryPageCommand = new RelayCommand(GotoReferenceHistoryPage, CanGotoReferenceHistoryPage);
            AutoCalculateSampleIntegrationTimesCommand = new RelayCommand(AutoCalculateSampleIntegrationTimes, () => CanAutoCalculateSampleIntegrationTimes);
            AutoCalculateExternalIntegrationTimesCommand = new RelayCommand(AutoCalculateExternalIntegrationTimes, () => CanAutoCalculateExternalIntegrationTimes);

            ReferenceInternalCommand = new RelayCommand(() => ExecuteDeviceAction(ReferenceInternal, null, true), () => CanReferenceInternal);

            // Localize runs last because the range labels read Range1Type and Range2Type, which
            // CreateIntegrationTimesSection has just set, and the title reads Model.
            Localize();
        }

        /// <summary>
        /// The error that occurred while preparing the view model, if any.
        /// </summary>
        public KnownErrorViewModel Error { get; }

        /// <summary>
        /// The page hosting this view model.
        /// </summary>
        public IDevicePropertiesPage Page { get; }

        /// <summary>
        /// The current state of the device parameters.
        /// </summary>
        public UnitParameter Model { get; }

        /// <summary>
        /// The name of the measurement system the device belongs to.
        /// </summary>
        public string MeasurementSystemName { get; }

        /// <summary>
        /// Callback invoked after the device was initialized, deinitialized or its profile changed.
        /// </summary>
        public Action<DevicePropertiesViewModel> OnInitDeinitOrChangeProfile { get; }

        /// <summary>
        /// The equipment parameter provider.
        /// </summary>
        public IEquipmentParameterProvider EquipmentParameterProvider { get; }

        /// <summary>
        /// The control provider
        /// </summary>
        public IControlProvider ControlProvider { get; }

        /// <summary>
        /// The referencing control
        /// </summary>
        protected IReferencingControl ReferencingControl { get; }

        /// <summary>
        /// The dialog host.
        /// </summary>
        public MessageDialogHostViewModel DialogHost { get; }

        /// <summary>
        /// The popup host.
        /// </summary>
        public Popup.PopupHostViewModel PopupHost { get; }

        /// <summary>
        /// Gets/sets if a re-inititalazion is required after save
        /// </summary>
        public bool ReInitRequiredAfterSave { get; set; }

        /// <summary>
        /// Executes a reinitialization after save
        /// </summary>
        /// <returns>a <see cref="Task"/></returns>
        public async Task ReInitAfterSaveAsync()
        {
            // A busy dialog without buttons stays up for the whole re-initialization. The finally
            // block closes it whatever the outcome.
            var busyDialog = new MessageDialogViewModel(
                MessageDialogStyle.Information,
                MessageDialogCommonSymbol.BusyAnimation,
                "ReInitAfterSaveDialogCaption".Localize(),
                new LocalizableText("ReInitAfterSaveDialogMessage {0:Name}", Model.SourceName), null
            );

            DialogHost.ShowDialog(busyDialog);

            try
            {
                // Running on background thread to not block UI
                await Task.Run(() =>
                {
                    // Setting the flag makes OnUpdateTimerElapsed skip polling while the device is
                    // briefly deinitialized.
                    _isChangingProfile = true;

                    // Local variables don't get lost (no binding happens)
                    var groupName = Model.DeviceName;
                    // Deinit and then init of the same device, both with false as last argument,
                    // where Init and the profile change pass true.
                    EquipmentParameterProvider.DeinitializeDevice(MeasurementSystemName, groupName, false);
                    EquipmentParameterProvider.InitializeDevice(MeasurementSystemName, groupName, false);

                    _isChangingProfile = false;

                    // The owner callback runs on the Task.Run thread and only after a successful
                    // reinit; an exception in either call skips it.
                    OnInitDeinitOrChangeProfile.Invoke(this);
                });
            }
            catch (Exception exception)
            {
                //Something went wrong
                _isChangingProfile = false;
                // The error dialog is awaited, so the finally block closes the busy dialog only
                // after the user dismisses the error.
                await DialogHost.ShowDialogAsync(MessageDialogStyle.Error, null, "ReInitAfterSaveErrorDialogCaption".Localize(), exception.GetLocalizableMessage().ToString(),
                    new MessageDialogButtonViewModel("OK".Localize(), true, true));
            }
            finally
            {
                busyDialog.Close();
                // The flag is cleared even after a failed attempt, so another attempt needs a new
                // change that sets it again, such as toggling wave trace.
                ReInitRequiredAfterSave = false;
            }
        }

        /// <summary>
        /// Display of the serial number(s) of the device.
        /// </summary>
        public ModelCheckResultViewModel SerialNumberDisplay
        {
            get => _serialNumberDisplay;
            private set
            {
                if (value == _serialNumberDisplay)
                {
                    return;
                }

                _serialNumberDisplay = value;
                OnPropertyChanged(nameof(SerialNumberDisplay));
            }
        }

        /// <summary>
        /// Title 
        /// </summary>
        public string Title
        {
            get => _title;
            private set
            {
                if (value == _title)
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Builds the header from Model.SourceName plus a localized not-initialized suffix, and the
        /// serial display for spectral models. Localize calls it, so both texts follow language
        /// changes.
        /// </summary>
        private void UpdateTitleAndDeviceSerial()
        {
            var title = Model.SourceName;
            if (!Model.IsInitialized)
            {
                title += " " + "(Not Initialized)".Localize();
            }

            if (Model is SpectralUnitParameter spectralModel && !string.IsNullOrWhiteSpace(spectralModel.DeviceSerial))
            {
                var checkResult = new ModelCheckResult();
                checkResult.Type = ModelCheckResultType.Information;
                // Serials joined by underscores are shown as a list: for example "X_Y" is shown as
                // "X / Y" under the plural key. A serial without an underscore uses the singular
                // key.
                checkResult.Message = (string)(spectralModel.DeviceSerial.Split('_').Length > 1
                    ? new LocalizableText("DEVICE_SERIALS {0}", string.Join(" / ", spectralModel.DeviceSerial.Split('_')))
                    : new LocalizableText("DEVICE_SERIAL {0}", spectralModel.DeviceSerial));
                SerialNumberDisplay = new ModelCheckResultViewModel(checkResult, null);
            }
            else
            {
                // Resistance models and spectral models with a blank serial get no serial display.
                SerialNumberDisplay = null;
            }

            Title = title;
        }

        /// <summary>
        /// Indicates if lamp infos should be displayed
        /// </summary>
        public bool HasLampsSection
        {
            // Recomputed on every Update from whether the referencing control returned any lamp
            // info trend.
            get => _hasLampsSection;
            private set
            {
                if (value == _hasLampsSection)
                {
                    return;
                }

                _hasLampsSection = value;
                OnPropertyChanged(nameof(HasLampsSection));
            }
        }

        /// <summary>
        /// Lamp infos
        /// </summary>
        public List<LampInfoViewModel> LampInfos
        {
            get => _lampInfos;
            private set
            {
                // The comparison is by reference. Update assigns a new list only when the lamp
                // names change, so bindings are notified only then; otherwise the existing entries
                // are updated in place.
                if (value == _lampInfos)
                {
                    return;
                }

                _lampInfos = value;
                OnPropertyChanged(nameof(LampInfos));
            }
        }

        /// <summary>
        /// True if this is a spectral unit, false otherwise.
        /// </summary>
        public bool IsSpectralUnit { get; }

        /// <summary>
        /// Indicates if general section should be displayed
        /// </summary>
        public bool HasGeneralSection
        {
            get => _hasGeneralSection;
            private set
            {
                if (value == _hasGeneralSection)
                {
                    return;
                }

                _hasGeneralSection = value;
                OnPropertyChanged(nameof(HasGeneralSection));
            }
        }

        /// <summary>
        /// The general section shows when either the profile selector or the wave trace option is
        /// shown.
        /// </summary>
        private void UpdateHasGeneralSection()
        {
            HasGeneralSection = HasProfilesSection || HasWaveTraceSection;
        }

        /// <summary>
        /// Indicated if profiles should be displayed
        /// </summary>
        public bool HasProfilesSection { get; }

        /// <summary>
        /// Current selected Profile
        /// </summary>
        public LazyLocalizationString ActiveProfile { get; }

        /// <summary>
        /// Command to change the device profile
        /// </summary>
        public RelayCommand ChangeProfileCommand { get; }

        /// <summary>
        /// Executes the change device profile command
        /// </summary>
        private void ChangeProfile()
        {
            // Offers the available profiles with the active one preselected. Choosing one runs
            // ChangeProfileInternal through the page's device-action handling.
            var unitParameters = Model;

            var dialog = new SelectDeviceProfileDialogViewModel(unitParameters.AvailableDeviceProfiles, unitParameters.ActiveDeviceProfile, (newProfile) =>
            {
                ExecuteDeviceAction(() => ChangeProfileInternal(newProfile));
            });
            DialogHost.ShowDialog(dialog);
        }

        /// <summary>
        /// Switches the profile inside ExecuteDeviceAction. The device is deinitialized first and
        /// reinitialized afterwards if it was initialized, and if any step throws the previous
        /// profile is restored.
        /// </summary>
        private void ChangeProfileInternal(string newProfile)
        {
            ExecuteDeviceAction(() =>
            {
                var unitParameter = Model;
                // Initialization state and active profile are captured before any change, because
                // deinit alters IsInitialized and the rollback needs the old profile name.
                var isInitialized = Model.IsInitialized;
                var activeProfile = unitParameter.ActiveDeviceProfile;

                // Needs unified approach for busy dialog (we need to force a rednering, thats what the time and transition behaviour is used for)
                DialogHost.ShowBusyDialog("ChangeDeviceProfileDialogCaption".Localize(), null, dialog =>
                {
                    try
                    {
                        // Stops timer polling while the device goes down and comes back up.
                        _isChangingProfile = true;

                        // Prepare (init on demand) and deinit device
                        if (isInitialized)
                        {
                            dialog.Message = "ChangeDeviceProfileDialogDeinitMessage".ToLocalizableText();
                            EquipmentParameterProvider.DeinitializeDevice(MeasurementSystemName, unitParameter.DeviceName, false);
                        }

                        // Change profile
                        dialog.Message = "ChangeDeviceProfileDialogChangeProfileMessage".ToLocalizableText();
                        // The profile is changed while the device is deinitialized when it had
                        // been initialized; the busy dialog message is updated before each step.
                        EquipmentParameterProvider.ChangeDeviceProfile(MeasurementSystemName, unitParameter.DeviceName, newProfile);

                        // Reinit device if previously initialized
                        if (isInitialized)
                        {
                            dialog.Message = "ChangeDeviceProfileDialogInitMessage".ToLocalizableText();
                            EquipmentParameterProvider.InitializeDevice(MeasurementSystemName, unitParameter.DeviceName, true);
                        }
                    }
                    catch (Exception exception)
                    {
                        // The first error is shown. Then the captured profile is restored and, if
                        // the device had been initialized, it is initialized again.
                        DialogHost.ShowDialog(MessageDialogStyle.Error, "ChangeDeviceProfileErrorDialogCaption".Localize(), exception.GetLocalizableMessage().ToString(),
                            new MessageDialogButtonViewModel("OK".Localize(), true, true));

                        // Rollback orginal value
                        try
                        {
                            dialog.Message = "ChangeDeviceProfileDialogChangeProfileMessage".ToLocalizableText();
                            EquipmentParameterProvider.ChangeDeviceProfile(MeasurementSystemName, unitParameter.DeviceName, activeProfile);

                            // Reinit device if previously initialized
                            if (isInitialized)
                            {
                                dialog.Message = "ChangeDeviceProfileDialogInitMessage".ToLocalizableText();
                                EquipmentParameterProvider.InitializeDevice(MeasurementSystemName, unitParameter.DeviceName, true);
                            }
                        }
                        catch (Exception rollbackException)
                        {
                            // A failed rollback gets its own error dialog, so the user sees both
                            // the original error and the rollback error.
                            DialogHost.ShowDialog(MessageDialogStyle.Error, "RollbackDeviceProfileErrorDialogCaption".Localize(), rollbackException.GetLocalizableMessage().ToString(),
                                new MessageDialogButtonViewModel("OK".Localize(), true, true));
                        }
                    }
                    finally
                    {
                        // Polling resumes in every outcome, including a failed rollback.
                        _isChangingProfile = false;
                    }
                }, () => { OnInitDeinitOrChangeProfile.Invoke(this); });
            });
        }


        /// <summary>
        /// Fixed in the constructor: two or more profiles and an enabled spectral model. It stays
        /// false for other model types.
        /// </summary>
        private bool CanChangeProfile { get; }

        /// <summary>
        /// Indicates if this unitparameter has a wave trace configuration
        /// </summary>
        public bool HasWaveTraceSection
        {
            get => _hasWaveTraceSection;
            private set
            {
                if (value == _hasWaveTraceSection)
                {
                    return;
                }

                _hasWaveTraceSection = value;
                OnPropertyChanged(nameof(HasWaveTraceSection));
                // Keeps HasGeneralSection in step whenever the wave trace flag changes.
                UpdateHasGeneralSection();
            }
        }

        /// <summary>
        /// Indicates if wave trace should be enabled
        /// </summary>
        public bool IsWaveTraceEnabled
        {
            // Reads through the spectral model; a missing model or a null DetectWaveTrace reads as
            // false.
            get => Model?.ToSpectralUnitParameter()?.DetectWaveTrace ?? false;
            set
            {
                if (value == IsWaveTraceEnabled)
                {
                    return;
                }

                // Only spectral models store the flag, and for other models the set is ignored. A
                // real change marks the device for re-initialization after save and reports the
                // modification.
                if (Model is SpectralUnitParameter parameters)
                {
                    parameters.DetectWaveTrace = value;
                    OnPropertyChanged(nameof(IsWaveTraceEnabled));
                    ReInitRequiredAfterSave = true;
                    InvokeModified();
                }
            }
        }

        private void UpdateWaveTraceSection(UnitParameter parameters)
        {
            if (parameters.ToSpectralUnitParameter() is { } spectralParameters)
            {
                // Wave trace shows only for an initialized device that supports it and reports a
                // non-null DetectWaveTrace, so a null value means the option is not offered.
                HasWaveTraceSection = spectralParameters.IsInitialized && spectralParameters.SupportsWaveTrace && spectralParameters.DetectWaveTrace != null;
                // The value comes from the model itself. When the getter reads the same data, the
                // setter's equality check returns early, so construction does not mark a re-init.
                IsWaveTraceEnabled = spectralParameters.DetectWaveTrace ?? false;
            }
        }
        #endregion

        #region Channels / Integration Times

        #region General

        /// <summary>
        /// Indicated if range 1 is used
        /// </summary>
        public bool HasRange1 => _range1Type != null;

        /// <summary>
        /// Indicated if range 2 is used
        /// </summary>
        public bool HasRange2 => _range2Type != null;

        /// <summary>
        /// Label for spectral range 1
        /// </summary>
        public string Range1Label
        {
            // Set by Localize from the localized description of the range type; it is null when
            // that range is absent.
            get => _range1Label;
            set
            {
                if (value == _range1Label)
                {
                    return;
                }

                _range1Label = value;
                OnPropertyChanged(nameof(Range1Label));
            }
        }

        /// <summary>
        /// Label for spectral range 2
        /// </summary>
        public string Range2Label
        {
            get => _range2Label;
            set
            {
                if (value == _range2Label)
                {
                    return;
                }

                _range2Label = value;
                OnPropertyChanged(nameof(Range2Label));
            }
        }

        /// <summary>
        /// Spectral <see cref="CALREFEN.Common.Constants.SpectralRange"/> of range 1, if there is one.
        /// </summary>
        public SpectralRange? Range1Type
        {
            // CreateIntegrationTimesSection writes the backing fields directly, so its assignments
            // raise no change notification; this setter does.
            get => _range1Type;
            set
            {
                if (value == _range1Type)
                {
                    return;
                }

                _range1Type = value;
                OnPropertyChanged(nameof(Range1Type));
            }
        }

        /// <summary>
        /// Spectral <see cref="CALREFEN.Common.Constants.SpectralRange"/> of range 2, if there is one.
        /// </summary>
        public SpectralRange? Range2Type
        {
            get => _range2Type;
            set
            {
                if (value == _range2Type)
                {
                    return;
                }

                _range2Type = value;
                OnPropertyChanged(nameof(Range2Type));
            }
        }

        #endregion

        #region Sample Measurement

        /// <summary>
        /// Indicated if transmission channel is used.
        /// </summary>
        public bool HasTransmissionChannel => HasTransmissionRange1Source || HasTransmissionRange2Source;

        /// <summary>
        /// Indicated if transmission range 1 is used
        /// </summary>
        public bool HasTransmissionRange1Source => _transmissionRange1Source != null;

        /// <summary>
        /// Indicated if transmission range 2 is used.
        /// </summary>
        public bool HasTransmissionRange2Source => _transmissionRange2Source != null;

        /// <summary>
        /// Indicated if reflection channel is used.
        /// </summary>
        public bool HasReflectionChannel => HasReflectionRange1Source || HasReflectionRange2Source;

        /// <summary>
        /// Indicated if reflection range 1 is used
        /// </summary>
        public bool HasReflectionRange1Source => _reflectionRange1Source != null;

        /// <summary>
        /// Indicated if reflection range 2 is used.
        /// </summary>
        public bool HasReflectionRange2Source => _reflectionRange2Source != null;

        /// <summary>
        /// Indicated if the bypass channel is used.
        /// </summary>
        public bool HasBypassChannel => HasBypassRange1Source || HasBypassRange2Source;

        /// <summary>
        /// Indicated if Bypass range 1 is used
        /// </summary>
        public bool HasBypassRange1Source => _bypassRange1Sources != null && _bypassRange1Sources.Any();

        /// <summary>
        /// Inidcates if Bypass range 2 is used.
        /// </summary>
        public bool HasBypassRange2Source => _bypassRange2Sources != null && _bypassRange2Sources.Any();

        /// <summary>
        /// Indicate sif th sample bypass channel is shown
        /// </summary>
        public bool ShowSampleMeasurementBypassChannel => HasBypassChannel && !IsSequentialBypass;

        /// <summary>
        /// Indicated if the sample bypass channel for range 1 is shown
        /// </summary>
        public bool ShowSampleMeasurementBypassRange1Source => HasBypassRange1Source && !IsSequentialBypass;
        /// <summary>
        /// Indicated if the sample bypass for channel for range 2 is shown
        /// </summary>
        public bool ShowSampleMeasurementBypassRange2Source => HasBypassRange2Source && !IsSequentialBypass;

        /// <summary>
        /// Indicated if editing of the integration times and averages is allowed.
        /// </summary>
        public bool CanEditIntegrationTimesAndAverages
        {
            // Updated on every timer tick to false while the measurement system is running, so the
            // editors are locked during a run.
            get => _canEditIntegrationTimesAndAverages;
            set
            {
                if (value == _canEditIntegrationTimesAndAverages)
                {
                    return;
                }

                _canEditIntegrationTimesAndAverages = value;
                OnPropertyChanged(nameof(CanEditIntegrationTimesAndAverages));
            }
        }

        /// <summary>
        /// Indicated if the sample measurement section is shown.
        /// </summary>
        public bool HasSampleMeasurementSection
        {
            // Union flag fixed in the constructor from the sub-section flags; it is not recomputed
            // when those change later.
            get => _hasSampleMeasurementSection;
            set
            {
                if (value == HasSampleMeasurementSection)
                {
                    return;
                }

                _hasSampleMeasurementSection = value;
                OnPropertyChanged(nameof(HasSampleMeasurementSection));
            }
        }

        /// <summary>
        /// Indicated if sample integration times section is shown
        /// </summary>
        public bool HasSampleIntegrationTimesSection
        {
            get => _hasSampleIntegrationTimesSection;
            set
            {
                if (value == _hasSampleIntegrationTimesSection)
                {
                    return;
                }

                _hasSampleIntegrationTimesSection = value;
                OnPropertyChanged(nameof(HasSampleIntegrationTimesSection));
            }
        }

        /// <summary>
        /// Indicated if editable sample integration times section is shown.
        /// </summary>
        public bool HasEditableSampleIntegrationTimesSection
        {
            get => _hasEditableSampleIntegrationTimesSection;
            set
            {
                if (value == _hasEditableSampleIntegrationTimesSection)
                {
                    return;
                }

                _hasEditableSampleIntegrationTimesSection = value;
                OnPropertyChanged(nameof(HasEditableSampleIntegrationTimesSection));
            }
        }

        /// <summary>
        /// Indicated if editable sample integration times row for bypass should be shown.
        /// </summary>
        public bool HasEditableSampleIntegrationTimesForBypass
        {
            get => _hasEditableSampleIntegrationTimesForBypass;
            set
            {
                if (value == _hasEditableSampleIntegrationTimesForBypass)
                {
                    return;
                }

                _hasEditableSampleIntegrationTimesForBypass = value;
                OnPropertyChanged(nameof(HasEditableSampleIntegrationTimesForBypass));
            }
        }

        /// <summary>
        /// Indicated if synchronized sample integration times section is shown.
        /// </summary>
        public bool HasSynchronizedSampleIntegrationTimesSection
        {
            get => _hasSynchronizedSampleIntegrationTimesSection;
            set
            {
                if (value == _hasSynchronizedSampleIntegrationTimesSection)
                {
                    return;
                }

                _hasSynchronizedSampleIntegrationTimesSection = value;
                OnPropertyChanged(nameof(HasSynchronizedSampleIntegrationTimesSection));
            }
        }

        /// <summary>
        /// Indicated if editable sample integration times section is shown.
        /// </summary>
        public bool HasEditableSynchronizedSampleIntegrationTimesSection
        {
            get => _hasEditableSynchronizedSampleIntegrationTimesSection;
            set
            {
                if (value == _hasEditableSynchronizedSampleIntegrationTimesSection)
                {
                    return;
                }

                _hasEditableSynchronizedSampleIntegrationTimesSection = value;
                OnPropertyChanged(nameof(HasEditableSynchronizedSampleIntegrationTimesSection));
            }
        }

        /// <summary>
        /// Indicated if editable sample average section is shown.
        /// </summary>
        public bool HasEditableSampleAvarageSection
        {
            get => _hasEditableSampleAverageSection;
            set
            {
                if (value == _hasEditableSampleAverageSection)
                {
                    return;
                }

                _hasEditableSampleAverageSection = value;
                OnPropertyChanged(nameof(HasEditableSampleAvarageSection));
            }
        }

        /// <summary>
        /// Indicated if editable synchronized sample average section is shown.
        /// </summary>
        public bool HasEditableSynchronizedSampleAverageSection
        {
            get => _hasEditableSynchronizedSampleAverageSection;
            set
            {
                if (value == _hasEditableSynchronizedSampleAverageSection)
                {
                    return;
                }

                _hasEditableSynchronizedSampleAverageSection = value;
                OnPropertyChanged(nameof(HasEditableSynchronizedSampleAverageSection));
            }
        }

        /// <summary>
        /// IntegrationTime for sample transmission range 1 in milliseconds.
        /// <remarks>Only visible if <see cref="HasSampleIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double SampleTransmissionRange1IntegrationTime
        {
            // Each per-channel accessor pairs a channel type with Range1Type or Range2Type. The
            // getter returns 0 when that source is absent. The setter passes the current value as
            // oldValue, so entering the same value does nothing.
            get => GetIntegrationTime(SpectralMeasurementChannelType.Transmission, Range1Type, HasTransmissionRange1Source);
            // The setter clamps the value, writes the module entry and its linked modules, and
            // then notifies all sample and external integration-time bindings.
            set => SetIntegrationTime(SpectralMeasurementChannelType.Transmission, Range1Type, value, SampleTransmissionRange1IntegrationTime, _transmissionRange1Source);
        }

        /// <summary>
        /// IntegrationTime for sample transmission range 2 in milliseconds.
        /// <remarks>Only visible if <see cref="HasSampleIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double SampleTransmissionRange2IntegrationTime
        {
            get => GetIntegrationTime(SpectralMeasurementChannelType.Transmission, Range2Type, HasTransmissionRange2Source);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Transmission, Range2Type, value, SampleTransmissionRange2IntegrationTime, _transmissionRange2Source);
        }

        /// <summary>
        /// Sample transmission average for range 1.
        /// <remarks>Only visible if <see cref="HasSampleAverageSection"/> is true.</remarks>
        /// </summary>
        public uint SampleTransmissionRange1Average
        {
            // Averages follow the same pattern but go through SetAverage, which also updates the
            // source parameters' own Average values.
            get => GetAverage(SpectralMeasurementChannelType.Transmission, Range1Type, HasTransmissionRange1Source);
            set => SetAverage(SpectralMeasurementChannelType.Transmission, Range1Type, value, SampleTransmissionRange1Average, _transmissionRange1Source);
        }

        /// <summary>
        /// Sample transmission average for range 2.
        /// <remarks>Only visible if <see cref="HasSampleAverageSection"/> is true.</remarks>
        /// </summary>
        public uint SampleTransmissionRange2Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Transmission, Range2Type, HasTransmissionRange2Source);
            set => SetAverage(SpectralMeasurementChannelType.Transmission, Range2Type, value, SampleTransmissionRange2Average, _transmissionRange2Source);
        }

        /// <summary>
        /// IntegrationTime for sample reflection range 1 in milliseconds.
        /// <remarks>Only visible if <see cref="HasSampleIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double SampleReflectionRange1IntegrationTime
        {
            // Reflection accessors work like the transmission ones, using the sources taken from
            // the first reflection channel.
            get => GetIntegrationTime(SpectralMeasurementChannelType.Reflection, Range1Type, HasReflectionRange1Source);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Reflection, Range1Type, value, SampleReflectionRange1IntegrationTime, _reflectionRange1Source);
        }

        /// <summary>
        /// IntegrationTime for sample reflection range 2 in milliseconds.
        /// <remarks>Only visible if <see cref="HasSampleIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double SampleReflectionRange2IntegrationTime
        {
            get => GetIntegrationTime(SpectralMeasurementChannelType.Reflection, Range2Type, HasReflectionRange2Source);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Reflection, Range2Type, value, SampleReflectionRange2IntegrationTime, _reflectionRange2Source);
        }

        /// <summary>
        /// Sample reflection average for range 1.
        /// <remarks>Only visible if <see cref="HasSampleAverageSection"/> is true.</remarks>
        /// </summary>
        public uint SampleReflectionRange1Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Reflection, Range1Type, HasReflectionRange1Source);
            set => SetAverage(SpectralMeasurementChannelType.Reflection, Range1Type, value, SampleReflectionRange1Average, _reflectionRange1Source);
        }

        /// <summary>
        /// Sample reflection average for range 2.
        /// <remarks>Only visible if <see cref="HasSampleAverageSection"/> is true.</remarks>
        /// </summary>
        public uint SampleReflectionRange2Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Reflection, Range2Type, HasReflectionRange2Source);
            set => SetAverage(SpectralMeasurementChannelType.Reflection, Range2Type, value, SampleReflectionRange2Average, _reflectionRange2Source);
        }

        /// <summary>
        /// IntegrationTime for sample bypass range 1 in milliseconds.
        /// <remarks>Only visible if <see cref="HasSampleIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double SampleBypassRange1IntegrationTime
        {
            // Bypass accessors pass the whole array of bypass sources for the range, so clamping
            // uses the tightest limits among them. Reading returns the first bypass module of that
            // range in ModuleParameters.
            get => GetIntegrationTime(SpectralMeasurementChannelType.Bypass, Range1Type, HasBypassRange1Source);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Bypass, Range1Type, value, SampleBypassRange1IntegrationTime, _bypassRange1Sources);
        }

        /// <summary>
        /// IntegrationTime for sample bypass range 2 in milliseconds.
        /// <remarks>Only visible if <see cref="HasSampleIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double SampleBypassRange2IntegrationTime
        {
            get => GetIntegrationTime(SpectralMeasurementChannelType.Bypass, Range2Type, HasBypassRange2Source);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Bypass, Range2Type, value, SampleBypassRange2IntegrationTime, _bypassRange2Sources);
        }

        /// <summary>
        /// Sample bypass average for range 1.
        /// <remarks>Only visible if <see cref="HasSampleAverageSection"/> is true.</remarks>
        /// </summary>
        public uint SampleBypassRange1Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Bypass, Range1Type, HasBypassRange1Source);
            set => SetAverage(SpectralMeasurementChannelType.Bypass, Range1Type, value, SampleBypassRange1Average, _bypassRange1Sources);
        }

        /// <summary>
        /// Sample bypass average for range 2.
        /// <remarks>Only visible if <see cref="HasSampleAverageSection"/> is true.</remarks>
        /// </summary>
        public uint SampleBypassRange2Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Bypass, Range2Type, HasBypassRange2Source);
            set => SetAverage(SpectralMeasurementChannelType.Bypass, Range2Type, value, SampleBypassRange2Average, _bypassRange2Sources);
        }

        /// <summary>
        /// IntegrationTime for sample channels in milliseconds.
        /// <remarks>Only visible if <see cref="HasSynchronizedSampleIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double SynchronizedSampleIntegrationTime
        {
            // In synchronized mode one value stands for all sample channels, so the first module's
            // sample integration time is shown. The value is 0 when there is no spectral model or
            // no array.
            get => _spectralUnitParamter?.SampleMeasurementModuleIntegrationTimesMs?.FirstOrDefault() ?? 0;
            set
            {
                // Change is judged before the fan-out, because the per-channel writes below change
                // the very first entry that this comparison reads.
                var hasChanged = SynchronizedSampleIntegrationTime != value;

                // The value is pushed into every existing channel of each present range. Each
                // write clamps against that channel's own limits, so a channel with narrower
                // limits can end up with a different value than requested.
                if (HasRange1)
                {
                    if (HasBypassChannel)
                    {
                        SampleBypassRange1IntegrationTime = value;
                    }

                    if (HasReflectionChannel)
                    {
                        SampleReflectionRange1IntegrationTime = value;
                    }

                    if (HasTransmissionChannel)
                    {
                        SampleTransmissionRange1IntegrationTime = value;
                    }
                }

                if (HasRange2)
                {
                    if (HasBypassChannel)
                    {
                        SampleBypassRange2IntegrationTime = value;
                    }

                    if (HasReflectionChannel)
                    {
                        SampleReflectionRange2IntegrationTime = value;
                    }

                    if (HasTransmissionChannel)
                    {
                        SampleTransmissionRange2IntegrationTime = value;
                    }
                }

                // The per-channel setters already raise this property through
                // UpdateSampleIntegrationTimesBindings; this call covers the case where the
                // notification is decided by the value before the fan-out.
                if (hasChanged)
                {
                    OnPropertyChanged(nameof(SynchronizedSampleIntegrationTime));
                }
            }
        }

        /// <summary>
        /// Synchronized average value.
        /// <remarks>Only visible if <see cref="HasSynchronizedSampleIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public uint SynchronizedSampleAverage
        {
            // The synchronized average likewise reads the first sample average, or 0.
            get => _spectralUnitParamter?.SampleMeasurementAverages?.FirstOrDefault() ?? 0;
            set
            {
                // As for integration times, change is judged before the per-channel writes alter
                // the first entry.
                var hasChanged = SynchronizedSampleAverage != value;

                // Each write goes through SetAverage, which clamps it per channel and also updates
                // linked modules.
                if (HasRange1)
                {
                    if (HasBypassChannel)
                    {
                        SampleBypassRange1Average = value;
                    }

                    if (HasReflectionChannel)
                    {
                        SampleReflectionRange1Average = value;
                    }

                    if (HasTransmissionChannel)
                    {
                        SampleTransmissionRange1Average = value;
                    }
                }

                if (HasRange2)
                {
                    if (HasBypassChannel)
                    {
                        SampleBypassRange2Average = value;
                    }

                    if (HasReflectionChannel)
                    {
                        SampleReflectionRange2Average = value;
                    }

                    if (HasTransmissionChannel)
                    {
                        SampleTransmissionRange2Average = value;
                    }
                }

                if (hasChanged)
                {
                    OnPropertyChanged(nameof(SynchronizedSampleAverage));
                }
            }
        }

        /// <summary>
        /// Command to run intergration time determination in global scan
        /// </summary>
        /// <param name="processControllerName">Name of process controller of a thin film coating measurement system</param>
        /// <param name="measurementUnit">source name of targeted measurement unit</param>
        /// <param name="contextFlags">Optional execution context information</param>
        public void DetermineIntegrationTime(string processControllerName, string measurementUnit, ReferencingServiceExecutionContextFlags contextFlags = ReferencingServiceExecutionContextFlags.Deprecated)
        {
            // Runs under _updateLock, so a determination does not start while a timer update or an
            // integration-time edit holds it.
            lock (_updateLock)
            {
                ReferencingControl.DetermineIntegrationTime(processControllerName, measurementUnit, contextFlags);
            }
        }

        /// <summary>
        /// Returns buffered arguments for the ReferenceMeasurementIntegrationTimeDeterminationEvent or null.
        /// </summary>
        /// <param name="processControllerName">Name of process controller.</param>
        /// <returns>Buffered valid arguments or null.</returns>
        public object[] GetBufferedIntegrationTimeDeterminationEventArgs(string processControllerName)
        {
            // Reads the buffered event arguments under the same lock as determination and polling.
            lock (_updateLock)
            {
                return ReferencingControl.GetBufferedIntegrationTimeDeterminationEventArgs(processControllerName);
            }
        }

        /// <summary>
        /// Command to run an intergration time determination.
        /// </summary>
        public ICommand AutoCalculateSampleIntegrationTimesCommand { get; }

        /// <summary>
        /// Method to call when <see cref="AutoCalculateIntegrationTimesCommand"/> is executed.
        /// </summary>
        private void AutoCalculateSampleIntegrationTimes()
        {
            // The device action only starts the determination on a thread-pool task and returns,
            // so the page's device-action handling does not wait for the dialog.
            ExecuteDeviceAction(() => { Task.Factory.StartNew(AutoCalculateSampleIntegrationTimesInternal); });
        }

        private void AutoCalculateSampleIntegrationTimesInternal()
        {
            try
            {
                // The dialog content receives this view model, callbacks for applying and for
                // cleaning up, and the synchronized and sequential-bypass flags read from the
                // model.
                SampleAutoCalculationDialogContent = new AutoCalculateIntegrationTimesDialogContentViewModel(
                    this,
                    ApplyIntegrationTimes,
                    CleanupAutoCalculateSampleIntegrationTimes,
                    Model.ToSpectralUnitParameter()?.SynchronizeMeasurements ?? false,
                    IsSequentialBypass);

                // Create dialog
                SampleAutoCalculationDialog = new MessageDialogViewModel(MessageDialogStyle.Information, "AutoCalculateIntegrationTimesProgressDialogIcon",
                    "Automatic Integration Times Determination".Localize(), null, SampleAutoCalculationDialogContent,
                    new MessageDialogButtonViewModel("Another Probe".Localize(), SampleAutoCalculationDialogContent.AnotherProbeCommand),
                    new MessageDialogButtonViewModel("Apply".Localize(), SampleAutoCalculationDialogContent.ApplyCommand),
                    new MessageDialogButtonViewModel("Cancel".Localize(), OnCancelAutoCalculateSampleIntegrationTimes, isCancel: true)
                );

                // Show the dialog
                DialogHost.ShowDialog(SampleAutoCalculationDialog, DialogPriority.Default, DialogBehavior.StayOpenedInBackground);

                // The measurement starts after the dialog is shown; StayOpenedInBackground keeps
                // the dialog open behind others. Apply leads to ApplyIntegrationTimes, and Cancel
                // leads to OnCancelAutoCalculateSampleIntegrationTimes.
                SampleAutoCalculationDialogContent.DetermineIntegrationTimes();
            }
            catch (Exception ex)
            {
                // On any failure the dialog is torn down first, so no half-built session remains.
                // An error dialog then shows the localized exception message.
                CleanupAutoCalculateSampleIntegrationTimes();

                DialogHost.ShowDialog(MessageDialogStyle.Error, (string)"DETERMINE_INTEGRATION_TIME_ERR_CAPTION".ToLocalizableText(), (string)new LocalizableText("DETERMINE_INTEGRATION_TIME_ERR_MESSAGE {0}", ex.GetLocalizableMessage()),
                    new MessageDialogButtonViewModel("OK".Localize(), true, true));
            }
        }

        /// <summary>
        /// Method to call when <see cref="AutoCalculateSampleIntegrationTimes"/> should be cancelled.
        /// </summary>
        private void OnCancelAutoCalculateSampleIntegrationTimes()
        {
            // Cancelling asks the referencing control to stop the determination for the
            // measurement system and then removes the dialog, both under the sample lock so two
            // cancels do not interleave.
            lock (_autoCalculateSampleIntegrationTimesLock)
            {
                ReferencingControl.CancelIntegrationTimeDetermination(MeasurementSystemName);
                CleanupAutoCalculateSampleIntegrationTimes();
            }
        }

        /// <summary>
        /// Causes the received integration times from auto calculation to be applied for the corresponding ranges in the control.
        /// <remarks>Assumes the results for the ranges are the last measured results (last one refers to the assumed source) and have no change in the spectrum after wards. </remarks>
        /// </summary>
        private void ApplyIntegrationTimes()
        {
            // if synchronized mode: all results have same integration time
            if (Model.ToSpectralUnitParameter().SynchronizeMeasurements)
            {
                // The synchronized result goes through SynchronizedSampleIntegrationTime, which
                // writes it into every present channel and range, each clamped to its limits.
                SynchronizedSampleIntegrationTime = SampleAutoCalculationDialogContent.SynchronizedResult;
            }
            else
            {
                // Each result row is matched to range 1 or 2 by its spectral range and to a
                // channel by its type. Rows for a range or channel this device lacks are skipped
                // without error.
                foreach (var item in SampleAutoCalculationDialogContent.Displays.Items)
                {
                    var range = item.Range;

                    if (range == Range1Type)
                    {
                        switch (item.ChannelType)
                        {
                            case SpectralMeasurementChannelType.Transmission:

                                if (HasTransmissionRange1Source)
                                {
                                    SampleTransmissionRange1IntegrationTime = item.IntegrationTime;
                                }

                                break;

                            case SpectralMeasurementChannelType.Reflection:

                                if (HasReflectionRange1Source)
                                {
                                    SampleReflectionRange1IntegrationTime = item.IntegrationTime;
                                }

                                break;

                            case SpectralMeasurementChannelType.Bypass:

                                if (HasBypassRange1Source)
                                {
                                    SampleBypassRange1IntegrationTime = item.IntegrationTime;
                                }

                                break;
                        }
                    }

                    if (range == Range2Type)
                    {
                        switch (item.ChannelType)
                        {
                            case SpectralMeasurementChannelType.Transmission:

                                if (HasTransmissionRange2Source)
                                {
                                    SampleTransmissionRange2IntegrationTime = item.IntegrationTime;
                                }

                                break;

                            case SpectralMeasurementChannelType.Reflection:

                                if (HasReflectionRange2Source)
                                {
                                    SampleReflectionRange2IntegrationTime = item.IntegrationTime;
                                }

                                break;

                            case SpectralMeasurementChannelType.Bypass:

                                if (HasBypassRange2Source)
                                {
                                    SampleBypassRange2IntegrationTime = item.IntegrationTime;
                                }

                                break;
                        }
                    }
                }
            }

            // Cleanup closes the dialog after applying, so Apply also ends the determination
            // session.
            CleanupAutoCalculateSampleIntegrationTimes();
        }

        /// <summary>
        /// Stops content updates before dropping the reference, then closes the dialog. The null
        /// checks make a second call, for example after Apply, do nothing.
        /// </summary>
        private void CleanupAutoCalculateSampleIntegrationTimes()
        {
            SampleAutoCalculationDialogContent?.StopUpdates();
            SampleAutoCalculationDialogContent = null;
            SampleAutoCalculationDialog?.Close();
            SampleAutoCalculationDialog = null;
        }

        /// <summary>
        /// These hold the running sample session; both are null when no sample determination dialog
        /// is open.
        /// </summary>
        private AutoCalculateIntegrationTimesDialogContentViewModel SampleAutoCalculationDialogContent { get; set; }

        private MessageDialogViewModel SampleAutoCalculationDialog { get; set; }

        /// <summary>
        /// Determines whether confitions for sample integration time determination are satisfied.
        /// </summary>
        public bool CanAutoCalculateSampleIntegrationTimes
        {
            // Combines the construction-time flag with live checks: device and group initialized
            // and no referencing operation running. Each CanExecute query therefore polls the
            // referencing service.
            get => _canAutoCalculateIntegrationTimes && Model.IsInitialized && _groupIsInitialized && ReferencingServiceReady();
            private set
            {
                // CreateIntegrationTimesSection uses this setter; a change also refreshes the
                // command's CanExecute.
                if (value == _canAutoCalculateIntegrationTimes)
                {
                    return;
                }

                _canAutoCalculateIntegrationTimes = value;

                OnPropertyChanged(nameof(CanAutoCalculateSampleIntegrationTimes));
                UpdateCommands(AutoCalculateSampleIntegrationTimesCommand);
            }
        }

        #endregion

        #region External

        /// <summary>
        /// Indicated if external integration times section is shown
        /// </summary>
        public bool HasExternalIntegrationTimesSection
        {
            get => _hasExternalIntegrationTimesSection;
            set
            {
                if (value == _hasExternalIntegrationTimesSection)
                {
                    return;
                }

                _hasExternalIntegrationTimesSection = value;
                OnPropertyChanged(nameof(HasExternalIntegrationTimesSection));
            }
        }

        /// <summary>
        /// Indicated if editable external integration times section is shown
        /// </summary>
        public bool HasEditableExternalIntegrationTimesSection
        {
            get => _hasEditableExternalIntegrationTimesSection;
            set
            {
                if (value == _hasEditableExternalIntegrationTimesSection)
                {
                    return;
                }

                _hasEditableExternalIntegrationTimesSection = value;
                OnPropertyChanged(nameof(HasEditableExternalIntegrationTimesSection));
            }
        }

        /// <summary>
        /// Indicated if editable external integration times row for bypass should be shown.
        /// </summary>
        public bool HasEditableExternalIntegrationTimesForBypass { get; set; }

        /// <summary>
        /// Indicated if the alternating bypass mode is enabled.
        /// </summary>
        public bool IsSequentialBypass
        {
            // Set once in the constructor from the model's operation behaviours. Sample bypass
            // rows and editors hide while it is true.
            get => _isSequentialBypass;
            set
            {
                if (value == _isSequentialBypass)
                {
                    return;
                }

                _isSequentialBypass = value;
                OnPropertyChanged(nameof(IsSequentialBypass));
            }
        }

        /// <summary>
        /// IntegrationTime for external transmission in ms range 1
        /// <remarks>Only visible if <see cref="HasExternalIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double ExternalTransmissionRange1IntegrationTime
        {
            // External accessors pass isRef true, so they read and write
            // ReferenceMeasurementModuleIntegrationTimesMs and ReferenceMeasurementAverages
            // instead of the sample arrays.
            get => GetIntegrationTime(SpectralMeasurementChannelType.Transmission, Range1Type, HasTransmissionRange1Source, true);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Transmission, Range1Type, value, ExternalTransmissionRange1IntegrationTime, _transmissionRange1Source, true);
        }

        /// <summary>
        /// IntegrationTime for external transmission in ms range 2
        /// <remarks>Only visible if <see cref="HasExternalIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double ExternalTransmissionRange2IntegrationTime
        {
            get => GetIntegrationTime(SpectralMeasurementChannelType.Transmission, Range2Type, HasTransmissionRange2Source, true);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Transmission, Range2Type, value, ExternalTransmissionRange2IntegrationTime, _transmissionRange2Source, true);
        }

        /// <summary>
        /// Reference transmission average for range 1.
        /// <remarks>Only visible if <see cref="HasReferenceAverageSection"/> is true.</remarks>
        /// </summary>
        public uint ExternalTransmissionRange1Average
        {
            // External averages go through SetAverage with isRef true; the source parameters'
            // Average values are updated as in the sample case.
            get => GetAverage(SpectralMeasurementChannelType.Transmission, Range1Type, HasTransmissionRange1Source, true);
            set => SetAverage(SpectralMeasurementChannelType.Transmission, Range1Type, value, ExternalTransmissionRange1Average, _transmissionRange1Source, true);
        }

        /// <summary>
        /// Reference transmission average for range 2.
        /// <remarks>Only visible if <see cref="HasReferenceAverageSection"/> is true.</remarks>
        /// </summary>
        public uint ExternalTransmissionRange2Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Transmission, Range2Type, HasTransmissionRange2Source, true);
            set => SetAverage(SpectralMeasurementChannelType.Transmission, Range2Type, value, ExternalTransmissionRange2Average, _transmissionRange2Source, true);
        }

        /// <summary>
        /// IntegrationTime for external reflection in ms range 1
        /// <remarks>Only visible if <see cref="HasExternalIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double ExternalReflectionRange1IntegrationTime
        {
            get => GetIntegrationTime(SpectralMeasurementChannelType.Reflection, Range1Type, HasReflectionRange1Source, true);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Reflection, Range1Type, value, ExternalReflectionRange1IntegrationTime, _reflectionRange1Source, true);
        }

        /// <summary>
        /// IntegrationTime for external reflection in ms range 2
        /// <remarks>Only visible if <see cref="HasExternalIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double ExternalReflectionRange2IntegrationTime
        {
            get => GetIntegrationTime(SpectralMeasurementChannelType.Reflection, Range2Type, HasReflectionRange2Source, true);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Reflection, Range2Type, value, ExternalReflectionRange2IntegrationTime, _reflectionRange2Source, true);
        }

        /// <summary>
        /// Reference reflection average for range 1.
        /// <remarks>Only visible if <see cref="HasReferenceAverageSection"/> is true.</remarks>
        /// </summary>
        public uint ExternalReflectionRange1Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Reflection, Range1Type, HasReflectionRange1Source, true);
            set => SetAverage(SpectralMeasurementChannelType.Reflection, Range1Type, value, ExternalReflectionRange1Average, _reflectionRange1Source, true);
        }

        /// <summary>
        /// Reference reflection average for range 2.
        /// <remarks>Only visible if <see cref="HasReferenceAverageSection"/> is true.</remarks>
        /// </summary>
        public uint ExternalReflectionRange2Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Reflection, Range2Type, HasReflectionRange2Source, true);
            set => SetAverage(SpectralMeasurementChannelType.Reflection, Range2Type, value, ExternalReflectionRange2Average, _reflectionRange2Source, true);
        }

        /// <summary>
        /// IntegrationTime for external bypass in ms range 1
        /// <remarks>Only visible if <see cref="HasExternalIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double ExternalBypassRange1IntegrationTime
        {
            get => GetIntegrationTime(SpectralMeasurementChannelType.Bypass, Range1Type, HasBypassRange1Source, true);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Bypass, Range1Type, value, ExternalBypassRange1IntegrationTime, _bypassRange1Sources, true);
        }

        /// <summary>
        /// IntegrationTime for external bypass in ms range 2
        /// <remarks>Only visible if <see cref="HasExternalIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public double ExternalBypassRange2IntegrationTime
        {
            get => GetIntegrationTime(SpectralMeasurementChannelType.Bypass, Range2Type, HasBypassRange2Source, true);
            set => SetIntegrationTime(SpectralMeasurementChannelType.Bypass, Range2Type, value, ExternalBypassRange2IntegrationTime, _bypassRange2Sources, true);
        }

        /// <summary>
        /// Reference bypass average for range 1.
        /// <remarks>Only visible if <see cref="HasReferenceAverageSection"/> is true.</remarks>
        /// </summary>
        public uint ExternalBypassRange1Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Bypass, Range1Type, HasBypassRange1Source, true);
            set => SetAverage(SpectralMeasurementChannelType.Bypass, Range1Type, value, ExternalBypassRange1Average, _bypassRange1Sources, true);
        }

        /// <summary>
        /// Reference bypass average for range 2.
        /// <remarks>Only visible if <see cref="HasReferenceAverageSection"/> is true.</remarks>
        /// </summary>
        public uint ExternalBypassRange2Average
        {
            get => GetAverage(SpectralMeasurementChannelType.Bypass, Range2Type, HasBypassRange2Source, true);
            set => SetAverage(SpectralMeasurementChannelType.Bypass, Range2Type, value, ExternalBypassRange2Average, _bypassRange2Sources, true);
        }

        /// <summary>
        /// Synchronized external average value.
        /// <remarks>Only visible if <see cref="HasSynchronizedExternalIntegrationTimesSection"/> is true.</remarks>
        /// </summary>
        public uint SynchronizedExternalAverage
        {
            // Reads the first reference average. The setter pushes the value into every present
            // external channel and range, as the sample version does.
            get => _spectralUnitParamter?.ReferenceMeasurementAverages?.FirstOrDefault() ?? 0;
            set
            {
                // Judged before the per-channel writes change the first reference average.
                var hasChanged = SynchronizedExternalAverage != value;

                if (HasRange1)
                {
                    if (HasBypassChannel)
                    {
                        ExternalBypassRange1Average = value;
                    }

                    if (HasReflectionChannel)
                    {
                        ExternalReflectionRange1Average = value;
                    }

                    if (HasTransmissionChannel)
                    {
                        ExternalTransmissionRange1Average = value;
                    }
                }

                if (HasRange2)
                {
                    if (HasBypassChannel)
                    {
                        ExternalBypassRange2Average = value;
                    }

                    if (HasReflectionChannel)
                    {
                        ExternalReflectionRange2Average = value;
                    }

                    if (HasTransmissionChannel)
                    {
                        ExternalTransmissionRange2Average = value;
                    }
                }

                if (hasChanged)
                {
                    OnPropertyChanged(nameof(SynchronizedExternalAverage));
                }
            }
        }

        /// <summary>
        /// Command to run an intergration time determination.
        /// </summary>
        public ICommand AutoCalculateExternalIntegrationTimesCommand { get; }

        /// <summary>
        /// Method to call when <see cref="AutoCalculateIntegrationTimesCommand"/> is executed.
        /// </summary>
        private void AutoCalculateExternalIntegrationTimes()
        {
            // Same hand-off as the sample determination: the device action only starts a task.
            ExecuteDeviceAction(() => { Task.Factory.StartNew(AutoCalculateExternalIntegrationTimesInternal); });
        }

        private void AutoCalculateExternalIntegrationTimesInternal()
        {
            // The external determination runs unsynchronized and without sequential bypass, with
            // the Deprecated context flag, and offers only Apply and Cancel.
            ExternalAutoCalculationDialogContent = new AutoCalculateIntegrationTimesDialogContentViewModel(
                this,
                ApplyExternalIntegrationTimes,
                CleanupAutoCalculateExternalIntegrationTimes,
                false,
                false,
                ReferencingServiceExecutionContextFlags.Deprecated);

            // Create dialog
            ExternalAutoCalculationDialog = new MessageDialogViewModel(MessageDialogStyle.Information, "AutoCalculateIntegrationTimesProgressDialogIcon",
                "Automatic Integration Times Determination".Localize(), null, ExternalAutoCalculationDialogContent,
                new MessageDialogButtonViewModel("Apply".Localize(), ExternalAutoCalculationDialogContent.ApplyCommand),
                new MessageDialogButtonViewModel("Cancel".Localize(), OnCancelAutoCalculateExternalIntegrationTimes, isCancel: true)
            );

            // Show the dialog
            DialogHost.ShowDialog(ExternalAutoCalculationDialog, DialogPriority.Default, DialogBehavior.StayOpenedInBackground);

            // The measurement starts after the dialog is shown, as in the sample flow.
            ExternalAutoCalculationDialogContent.DetermineIntegrationTimes();
        }

        /// <summary>
        /// Method to call when <see cref="AutoCalculateExternalIntegrationTimes"/> should be cancelled.
        /// </summary>
        private void OnCancelAutoCalculateExternalIntegrationTimes()
        {
            // Cancels the determination for the measurement system and cleans up under the
            // external lock.
            lock (_autoCalculateExternalIntegrationTimesLock)
            {
                ReferencingControl.CancelIntegrationTimeDetermination(MeasurementSystemName);
                CleanupAutoCalculateExternalIntegrationTimes();
            }
        }

        /// <summary>
        /// Causes the received integration times from auto calculation to be applied for the corresponding ranges in the control.
        /// <remarks>Assumes the results for the ranges are the last measured results (last one refers to the assumed source) and have no change in the spectrum after wards. </remarks>
        /// </summary>
        private void ApplyExternalIntegrationTimes()
        {
            // Results are matched to ranges and channels as in the sample apply, but written to
            // the External* properties, that is, to the reference arrays.
            foreach (var item in ExternalAutoCalculationDialogContent.Displays.Items)
            {
                var range = item.Range;

                if (range == Range1Type)
                {
                    switch (item.ChannelType)
                    {
                        case SpectralMeasurementChannelType.Transmission:

                            if (HasTransmissionRange1Source)
                            {
                                ExternalTransmissionRange1IntegrationTime = item.IntegrationTime;
                            }

                            break;

                        case SpectralMeasurementChannelType.Reflection:

                            if (HasReflectionRange1Source)
                            {
                                ExternalReflectionRange1IntegrationTime = item.IntegrationTime;
                            }

                            break;

                        case SpectralMeasurementChannelType.Bypass:

                            if (HasBypassRange1Source)
                            {
                                ExternalBypassRange1IntegrationTime = item.IntegrationTime;
                            }

                            break;
                    }
                }

                if (range == Range2Type)
                {
                    switch (item.ChannelType)
                    {
                        case SpectralMeasurementChannelType.Transmission:

                            if (HasTransmissionRange2Source)
                            {
                                ExternalTransmissionRange2IntegrationTime = item.IntegrationTime;
                            }

                            break;

                        case SpectralMeasurementChannelType.Reflection:

                            if (HasReflectionRange2Source)
                            {
                                ExternalReflectionRange2IntegrationTime = item.IntegrationTime;
                            }

                            break;

                        case SpectralMeasurementChannelType.Bypass:

                            if (HasBypassRange2Source)
                            {
                                ExternalBypassRange2IntegrationTime = item.IntegrationTime;
                            }

                            break;
                    }
                }
            }

            CleanupAutoCalculateExternalIntegrationTimes();
        }

        /// <summary>
        /// Stops updates, drops the content and closes the dialog; repeated calls find nulls and do
        /// nothing.
        /// </summary>
        private void CleanupAutoCalculateExternalIntegrationTimes()
        {
            ExternalAutoCalculationDialogContent?.StopUpdates();
            ExternalAutoCalculationDialogContent = null;
            ExternalAutoCalculationDialog?.Close();
            ExternalAutoCalculationDialog = null;
        }

        private AutoCalculateIntegrationTimesDialogContentViewModel ExternalAutoCalculationDialogContent { get; set; }

        private MessageDialogViewModel ExternalAutoCalculationDialog { get; set; }

        /// <summary>
        /// Determines whether confitions for external integration time determination are satisfied.
        /// </summary>
        public bool CanAutoCalculateExternalIntegrationTimes
        {
            // Same live checks as the sample determination, added to the flag set in
            // CreateIntegrationTimesSection.
            get => _canAutoCalculateExternalIntegrationTimes && Model.IsInitialized && _groupIsInitialized && ReferencingServiceReady();
            private set
            {
                if (value == _canAutoCalculateExternalIntegrationTimes)
                {
                    return;
                }

                _canAutoCalculateExternalIntegrationTimes = value;

                OnPropertyChanged(nameof(CanAutoCalculateExternalIntegrationTimes));
                UpdateCommands(AutoCalculateSampleIntegrationTimesCommand);
            }
        }

        #endregion

        #endregion
        #region Monitoring

        /// <summary>
        /// Indiacted if glass detection section is shown
        /// </summary>
        public bool HasGlassDetectionSection
        {
            get => _hasGlassDetectionSection;
            set
            {
                if (value == _hasGlassDetectionSection)
                {
                    return;
                }

                _hasGlassDetectionSection = value;
                OnPropertyChanged(nameof(HasGlassDetectionSection));
            }
        }

        /// <summary>
        /// Settings for Glass Detection
        /// </summary>
        public GlassDetectionSettingsPropertyViewModel GlassDetectionSettings { get; }

        /// <summary>
        /// Wavelength of the pixel, if it is a valid index in the wavelength array.
        /// Otherwise nan.
        /// </summary>
        public double MonitoredWavelength
        {
            get
            {
                // Uses the first row of the first module's wavelength data. No section, no module,
                // no array, or a pixel index past the end all give NaN.
                double[] wavelengths = (HasGlassDetectionSection ? _garmerioSpectrumSourceParameter?.WavelengthArray?.Data : null)?.FirstOrDefault();
                if (wavelengths is null || MonitoredPixel >= wavelengths.Length)
                {
                    return double.NaN;
                }

                return wavelengths[MonitoredPixel];
            }
            set
            {
                // The wavelength is not stored. It is converted to the nearest pixel and saved
                // through MonitoredPixel, whose setter raises the change for this property too.
                if (value == MonitoredWavelength)
                {
                    return;
                }

                double[] wavelengths = (HasGlassDetectionSection ? _garmerioSpectrumSourceParameter.WavelengthArray?.Data : null)?.FirstOrDefault();

                if (wavelengths == null)
                {
                    return;
                }

                // Array.BinarySearch will find index of first number greater than or equal to specified value.
                // See https://stackoverflow.com/a/15712086.
                // See https://learn.microsoft.com/en-us/dotnet/csharp/language-reference/operators/bitwise-and-shift-operators.
                // Return number of pixels if it was outside the spectrum.
                // If not found returns the bitwise complement of number of pixels.
                int idx = Array.BinarySearch(wavelengths, value);
                // BinarySearch requires ascending wavelengths. Worked example for [400, 410, 420]:
                // 410 hits index 1. 390 gives ~idx 0 and pixel 0. 430 gives ~idx 3, which equals
                // the length, and pixel 2. 413 lies between 410 and 420 and is nearer 410, so it
                // gives pixel 1.
                if (idx >= 0)
                {
                    MonitoredPixel = (ushort)idx;
                }
                else if (~idx == 0)
                {
                    MonitoredPixel = 0;
                }
                else if (~idx == wavelengths.Length)
                {
                    MonitoredPixel = (ushort)(wavelengths.Length - 1);
                }
                else
                {
                    // take the nearer neighbour
                    double next = wavelengths[~idx];
                    double prev = wavelengths[~idx - 1];
                    // Ties go to the lower pixel: for 415 both distances are 5, the strict
                    // comparison fails and ~idx - 1 is chosen.
                    MonitoredPixel = (ushort)(next - value < value - prev ? ~idx : ~idx - 1);
                }
            }
        }

        /// <summary>
        /// Wavelength of the monitored pixel.
        /// </summary>
        public string MonitoredWavelengthDescription
        {
            get => _monitoredWavelengthDescription;
            private set
            {
                if (value == _monitoredWavelengthDescription)
                {
                    return;
                }

                _monitoredWavelengthDescription = value;
                OnPropertyChanged(nameof(MonitoredWavelengthDescription));
            }
        }

        /// <summary>
        /// Refreshed from Localize and after pixel changes; the text is left untouched when there
        /// is no glass-detection section.
        /// </summary>
        private void UpdateMonitoredWavelengthDescription()
        {
            if (HasGlassDetectionSection && _garmerioSpectrumSourceParameter != null)
            {
                // The localized format string receives the pixel number as its only argument.
                MonitoredWavelengthDescription = string.Format("nm = pixel {0}".Localize(), MonitoredPixel);
            }
        }

        /// <summary>
        /// Pixel monitored for glass detection.
        /// </summary>
        public ushort MonitoredPixel
        {
            get => _garmerioSpectrumSourceParameter?.OptoMonitorPixel ?? 0;
            set
            {
                if (value == MonitoredPixel)
                {
                    return;
                }

                // Without glass detection or a wavelength array, the set is ignored.
                double[] wavelengths = (HasGlassDetectionSection ? _garmerioSpectrumSourceParameter.WavelengthArray?.Data : null)?.FirstOrDefault();

                if (wavelengths == null)
                {
                    return;
                }

                // Clamps to the last pixel; for example, 3000 on a 2048-pixel array becomes 2047.
                // The second comparison skips input that clamps back to the current pixel.
                ushort newValue = System.Math.Max((ushort)0, (ushort)System.Math.Min(wavelengths.Length - 1, value));
                if (newValue == MonitoredPixel)
                {
                    return;
                }

                // Writes straight to the module parameter, then notifies both the pixel and the
                // wavelength bindings, marks the device modified and refreshes the description.
                _garmerioSpectrumSourceParameter.OptoMonitorPixel = newValue;

                OnPropertyChanged(nameof(MonitoredPixel));
                OnPropertyChanged(nameof(MonitoredWavelength));

                InvokeModified();

                UpdateMonitoredWavelengthDescription();
            }
        }

        /// <summary>
        /// Number of pixels averaged for glass detection.
        /// </summary>
        public ushort PixelAverage
        {
            get => _garmerioSpectrumSourceParameter?.OptoPixelAverage ?? 0;
            set
            {
                if (value == PixelAverage)
                {
                    return;
                }

                // The pixel average is limited to 0..3; for example, 5 becomes 3.
                var newValue = System.Math.Max((ushort)0, System.Math.Min((ushort)3, value));

                if (newValue == PixelAverage)
                {
                    return;
                }

                _garmerioSpectrumSourceParameter.OptoPixelAverage = newValue;
                OnPropertyChanged(nameof(PixelAverage));

                InvokeModified();
            }
        }

        /// <summary>
        /// Width of the measurement box
        /// </summary>
        public ushort MeasureBoxWidth
        {
            get => _garmerioSpectrumSourceParameter?.OptoMeasBoxWidth ?? 0;
            set
            {
                if (value == MeasureBoxWidth)
                {
                    return;
                }

                // Box width is limited to 1..20; for example, 0 becomes 1 and 25 becomes 20.
                var newValue = System.Math.Max((ushort)1, System.Math.Min((ushort)20, value));

                if (newValue == MeasureBoxWidth)
                {
                    return;
                }

                _garmerioSpectrumSourceParameter.OptoMeasBoxWidth = newValue;
                OnPropertyChanged(nameof(MeasureBoxWidth));

                InvokeModified();
            }
        }

        /// <inheritdoc cref="SpectralGlassDetectionSettings.OptoMeasBoxHeightInPercent"/>
        public float MeasureBoxHeight
        {
            get => _garmerioSpectrumSourceParameter?.OptoMeasBoxHeightInPercent ?? 0;
            set
            {
                if (value == MeasureBoxHeight)
                {
                    return;
                }

                // The height percentage is limited to 0..100; for example, -5 becomes 0.
                var newValue = System.Math.Max(0f, System.Math.Min(100f, value));

                if (newValue == MeasureBoxHeight)
                {
                    return;
                }

                _garmerioSpectrumSourceParameter.OptoMeasBoxHeightInPercent = newValue;
                OnPropertyChanged(nameof(MeasureBoxHeight));

                InvokeModified();
            }
        }

        /// <inheritdoc cref="SpectralGlassDetectionSettings.OptoLevelDiffInPercent"/>
        public float GapReferences
        {
            get => _garmerioSpectrumSourceParameter?.OptoLevelDiffInPercent ?? 0;
            set
            {
                if (value == GapReferences)
                {
                    return;
                }

                // The level-difference percentage is limited to 0..100; for example, 120 becomes
                // 100.
                var newValue = System.Math.Max(0f, System.Math.Min(100f, value));

                if (newValue == GapReferences)
                {
                    return;
                }

                _garmerioSpectrumSourceParameter.OptoLevelDiffInPercent = newValue;
                OnPropertyChanged(nameof(GapReferences));

                InvokeModified();
            }
        }
        #endregion

        #region Init/Deinit

        /// <summary>
        /// Initialize the device => send init command
        /// </summary>
        public RelayCommand InitCommand { get; }

        /// <summary>
        /// Does exactly what its name says
        /// </summary>
        private void Init()
        {
            // Model is read before the busy dialog starts. Errors are caught inside the work, and
            // the owner callback is passed as the dialog's completion action.
            var unitParameters = Model;

            // Needs unified approach for busy dialog (we need to force a rednering, thats what the time and transition behaviour is used for)
            DialogHost.ShowBusyDialog(
                "InitializeDeviceDialogCaption".Localize(),
                "InitializeDeviceDialogMessage".Localize(),
                () =>
                {
                    try
                    {
                        // Unlike Deinit, Init does not go through ExecuteDeviceAction, so no
                        // save-first handling happens here.
                        EquipmentParameterProvider.InitializeDevice(MeasurementSystemName, unitParameters.DeviceName, true);
                    }
                    catch (InvalidOperationException)
                    {
                        // InvalidOperationException gets a fixed no-device message. It must stay
                        // before the general handler, which shows the exception's own message.
                        DialogHost.ShowDialog(MessageDialogStyle.Error, "InitializeDeviceErrorDialogCaption".Localize(), "InitializeDeviceErrorDialogMessageNoDevice".Localize(),
                            new MessageDialogButtonViewModel("OK".Localize(), true, true));
                    }
                    catch (Exception e)
                    {
                        DialogHost.ShowDialog(MessageDialogStyle.Error, "InitializeDeviceErrorDialogCaption".Localize(), e.GetLocalizableMessage().ToString(),
                            new MessageDialogButtonViewModel("OK".Localize(), true, true));
                    }
                },
                () => { OnInitDeinitOrChangeProfile.Invoke(this); }
            );
        }

        private bool CanInit
        {
            // Initialization also needs the parent group to be initialized. For example, an
            // uninitialized group disables Init even for an enabled, uninitialized device.
            get => _canInit && _groupIsInitialized;
            set => _canInit = value;
        }

        /// <summary>
        /// Command to deinitialize the device.
        /// </summary>
        public RelayCommand DeinitCommand { get; }

        /// <summary>
        /// Deinitialize this device.
        /// </summary>
        private void Deinit()
        {
            // Deinit is routed through the page's device-action handling before the busy dialog
            // starts.
            ExecuteDeviceAction(DeinitInternal);
        }

        /// <summary>
        /// Does exactly what its name says
        /// </summary>
        private void DeinitInternal()
        {
            var unitParameters = Model;

            // Needs unified approach for busy dialog (we need to force a rednering, thats what the time and transition behaviour is used for)
            DialogHost.ShowBusyDialog("DeinitializeDeviceDialogCaption".Localize(), "DeinitializeDeviceDialogMessage".Localize(), () =>
                {
                    try
                    {
                        // Deinit passes true as last argument, like Init; an error is shown and
                        // the completion callback still follows.
                        EquipmentParameterProvider.DeinitializeDevice(MeasurementSystemName, unitParameters.DeviceName, true);
                    }
                    catch (Exception e)
                    {
                        DialogHost.ShowDialog(MessageDialogStyle.Error, "DeinitializeDeviceErrorDialogCaption".Localize(), e.GetLocalizableMessage().ToString(),
                            new MessageDialogButtonViewModel("OK".Localize(), true, true));
                    }
                }, () => { OnInitDeinitOrChangeProfile.Invoke(this); }
            );
        }

        private bool CanDeinit { get; }

        #endregion

        #region Referencing

        /// <summary>
        /// Indicates if external reference section is shown
        /// </summary>
        public bool HasExternalReferenceSection
        {
            // The section flags are set in the constructor; the public setters raise change
            // notifications for the bindings.
            get => _hasExternalReferenceSection;
            set
            {
                if (value == _hasExternalReferenceSection)
                {
                    return;
                }

                _hasExternalReferenceSection = value;
                OnPropertyChanged(nameof(HasExternalReferenceSection));
            }
        }

        /// <summary>
        /// Indicated if automatic external reference section is shown
        /// </summary>
        public bool HasAutomaticExternalReferenceSection
        {
            get => _hasAutomaticExternalReferenceSection;
            set
            {
                if (value == _hasAutomaticExternalReferenceSection)
                {
                    return;
                }

                _hasAutomaticExternalReferenceSection = value;
                OnPropertyChanged(nameof(HasAutomaticExternalReferenceSection));
            }
        }

        /// <summary>
        /// Indicated if the extened automatic reference section should be shown
        /// </summary>
        public bool HasExtendedAutomaticExternalReferenceSection
        {
            get => _hasExtendedAutomaticExternalReferenceSection;
            set
            {
                if (value == _hasExtendedAutomaticExternalReferenceSection)
                {
                    return;
                }

                _hasExtendedAutomaticExternalReferenceSection = value;
                OnPropertyChanged(nameof(HasExtendedAutomaticExternalReferenceSection));
            }
        }

        /// <summary>
        /// Indicates if in external referencing measurement, the external reference section with reference integration times could be shown.
        /// </summary>
        public bool HasEditableReferenceAverageSectionInExternalReferencingSection { get; }

        /// <summary>
        /// Indicates if <see cref="ExternalReferenceState"/> should be displayed
        /// </summary>
        public bool ShowExternalReferenceState { get; set; }

        /// <summary>
        /// Indicates if automatic external referencing is enabled.
        /// </summary>
        public bool AutomaticExternalReferencingEnabled
        {
            get => _automaticExternalReferencingEnabled;
            set
            {
                if (value == _automaticExternalReferencingEnabled)
                {
                    return;
                }

                _automaticExternalReferencingEnabled = value;

                // The flag is stored on whichever model type is present. Any other model keeps
                // only this view model's field.
                if (Model is SpectralUnitParameter spectralUnitParameter)
                {
                    spectralUnitParameter.AutomaticExternalReferenceMeasurement = value;
                }
                else if (Model is GarmerioResistanceUnitParameter resistanceUnitParameter)
                {
                    resistanceUnitParameter.AutomaticExternalReferenceMeasurement = value;
                }

                OnPropertyChanged(nameof(AutomaticExternalReferencingEnabled));
                InvokeModified();
            }
        }

        #region Reference Maximum

        /// <summary>
        /// Acquires an external reference maximum.
        /// </summary>
        public RelayCommand ReferenceWhiteConditionCommand { get; }

        /// <summary>
        /// Determines whether acquring an external reference maximum is allowed.
        /// </summary>
        public bool CanReferenceExternalMaximum => _supportsWhiteReference && Model.IsInitialized && _groupIsInitialized && ReferencingServiceReady();

        /// <summary>
        /// Displayed text of the maximum reference measurement button text.
        /// </summary>
        public LazyLocalizationString ReferenceWhiteButtonText
        {
            // Set once in the constructor from the supported reference types; it stays null when
            // those types were not queried.
            get => _referenceWhiteButtonText;
            private set
            {
                if (_referenceWhiteButtonText == value)
                {
                    return;
                }

                _referenceWhiteButtonText = value;
                OnPropertyChanged(nameof(ReferenceWhiteButtonText));
            }
        }

        /// <summary>
        /// Whether white reference is supported.
        /// </summary>
        public bool SupportsWhiteReference => _supportsWhiteReference && Model.IsInitialized;

        /// <summary>
        /// Acquires an external reference maximum.
        /// </summary>
        private void ReferenceWhiteCondition()
        {
            // Saves pending changes first, then runs the measurement in a busy dialog whose cancel
            // action calls CancelReferencing; the dialog may stay open in the background.
            ExecuteDeviceAction(() =>
            {
                DialogHost.ShowBusyDialog("Reference measurement in progress".Localize(), "Please wait while reference measurement is in progress".Localize(),
                    ReferenceWhiteConditionInternal, CancelReferencing, null, null, 250, DialogPriority.Default, DialogBehavior.StayOpenedInBackground);
            }, null, true);
        }

        /// <summary>
        /// Acquires an external reference maximum.
        /// </summary>
        private bool ReferenceWhiteConditionInternal()
        {
            // Maximum condition with the deprecated and external-referencing preparation flags
            // combined; the fixed true return is the result the busy dialog receives.
            ReferencingControl.ReferenceForCondition(ReferenceConditionType.Maximum, MeasurementSystemName, Model.SourceName, ReferencingServiceExecutionContextFlags.Deprecated | ReferencingServiceExecutionContextFlags.ExternalReferencingPreparation | ReferencingServiceExecutionContextFlags.ExternalReferencingBasisPreparation);
            return true;
        }

        #endregion

        #region Reference Minimum

        /// <summary>
        /// External reference minimum measurement.
        /// </summary>
        public RelayCommand ReferenceBlackOrBlankConditionCommand { get; }

        /// <summary>
        /// Determines whether external reference minimum measurement is allowed.
        /// </summary>
        public bool CanReferenceExternalMinimum => _supportsBlackOrBlankReference && Model.IsInitialized && _groupIsInitialized && ReferencingServiceReady();

        /// <summary>
        /// Displayed text of the minimum reference measurement button text.
        /// </summary>
        public LazyLocalizationString ReferenceBlackOrBlankButtonText
        {
            // Set once in the constructor, like the white button text; it stays null when no types
            // were queried.
            get => _referenceBlackOrBlankButtonText;
            private set
            {
                if (_referenceBlackOrBlankButtonText == value)
                {
                    return;
                }

                _referenceBlackOrBlankButtonText = value;
                OnPropertyChanged(nameof(ReferenceBlackOrBlankButtonText));
            }
        }

        /// <summary>
        /// Whether black or blank reference is supported.
        /// </summary>
        public bool SupportsBlackOrBlankReference => _supportsBlackOrBlankReference && Model.IsInitialized;

        /// <summary>
        /// Measure the black or blank measurement value of the current material.
        /// </summary>
        private void ReferenceExternalBlackOrBlank()
        {
            // Same flow as the white condition, but for the minimum reference.
            ExecuteDeviceAction(() =>
            {
                DialogHost.ShowBusyDialog("Reference measurement in progress".Localize(), "Please wait while reference measurement is in progress".Localize(),
                    ReferenceBlackOrBlankInternal, CancelReferencing, null, null, 250, DialogPriority.Default, DialogBehavior.StayOpenedInBackground);
            }, null, true);
        }

        /// <summary>
        /// Measure the black or blank measurement value of the current material.
        /// </summary>
        private bool ReferenceBlackOrBlankInternal()
        {
            // Same call as the maximum path, but for the Minimum condition.
            ReferencingControl.ReferenceForCondition(ReferenceConditionType.Minimum, MeasurementSystemName, Model.SourceName, ReferencingServiceExecutionContextFlags.Deprecated | ReferencingServiceExecutionContextFlags.ExternalReferencingPreparation | ReferencingServiceExecutionContextFlags.ExternalReferencingBasisPreparation);
            return true;
        }

        #endregion

        #region Reference External (outdated, for deprecated garmerio)

        /// <summary>
        /// External reference measurement for deprecated garmerio.
        /// </summary>
        public RelayCommand ReferenceExternalCommand { get; }

        /// <summary>
        /// Determines whether confitions for external reference measurement are satisfied for deprecated garmerio.
        /// </summary>
        public bool CanReferenceExternal => _supportsExternalReference && Model.IsInitialized && _groupIsInitialized && ReferencingServiceReady();

        /// <summary>
        /// Whether external reference measurement is supported (for deprecated garmerio).
        /// </summary>
        public bool SupportsExternalReference => _supportsExternalReference && Model.IsInitialized;

        /// <summary>
        /// Measure the maximum and minimum measurement values of white and black or blank for the current material.
        /// </summary>
        private void ReferenceExternal()
        {
            // Same busy-dialog flow, measuring both conditions at once.
            ExecuteDeviceAction(() =>
            {
                DialogHost.ShowBusyDialog("Reference measurement in progress".Localize(), "Please wait while reference measurement is in progress".Localize(),
                    ReferenceExternalInternal, CancelReferencing, null, null, 250, DialogPriority.Default, DialogBehavior.StayOpenedInBackground);
            }, null, true);
        }

        /// <summary>
        /// Measure the maximum and minimum measurement values of white and black or blank for the current material.
        /// </summary>
        private bool ReferenceExternalInternal()
        {
            // Both conditions in one call; the command is only enabled when both Maximum and
            // Minimum types are supported.
            ReferencingControl.ReferenceForCondition(ReferenceConditionType.Both, MeasurementSystemName, Model.SourceName, ReferencingServiceExecutionContextFlags.Deprecated | ReferencingServiceExecutionContextFlags.ExternalReferencingPreparation | ReferencingServiceExecutionContextFlags.ExternalReferencingBasisPreparation);
            return true;
        }

        /// <summary>
        /// Cancel referencing measurement.
        /// </summary>
        private void CancelReferencing()
        {
            // The cancel is addressed by measurement system name only, not by device.
            ReferencingControl.CancelReferencingServiceOperation(MeasurementSystemName);
        }

        #endregion

        /// <summary>
        /// Displays the current external reference state.
        /// </summary>
        public ReferenceMeasurementStateViewModel ExternalReferenceState { get; }

        /// <summary>
        /// Displays the current external reference trend.
        /// </summary>
        public SCSimpleDateTimeValueChartViewModel ExternalReferenceTrend { get; }

        /// <summary>
        /// Indicated if intenral referencing section is enabled
        /// </summary>
        public bool HasInternalReferenceSection
        {
            get => _hasInternalReferenceSection;
            set
            {
                if (value == _hasInternalReferenceSection)
                {
                    return;
                }

                _hasInternalReferenceSection = value;
                OnPropertyChanged(nameof(HasInternalReferenceSection));
            }
        }

        /// <summary>
        /// Indicated if automatic intenral referencing section is enabled
        /// </summary>
        public bool HasAutomaticInternalReferenceSection
        {
            // Set in the constructor from equipment support and IsInitialized; it is part of
            // HasInternalReferenceSection.
            get => _hasAutomaticInternalReferenceSection;
            set
            {
                if (value == _hasAutomaticInternalReferenceSection)
                {
                    return;
                }

                _hasAutomaticInternalReferenceSection = value;
                OnPropertyChanged(nameof(HasAutomaticInternalReferenceSection));
            }
        }

        /// <summary>
        /// Indicated if extended automatic intenral referencing section is enabled
        /// </summary>
        public bool HasExtendedAutomaticInternalReferenceSection
        {
            // Needs a referencing control, an initialized device and an internal reference type;
            // Update refreshes InternalReferenceState only while it is true.
            get => _hasExtendedAutomaticInternalReferenceSection;
            set
            {
                if (value == _hasExtendedAutomaticInternalReferenceSection)
                {
                    return;
                }

                _hasExtendedAutomaticInternalReferenceSection = value;
                OnPropertyChanged(nameof(HasExtendedAutomaticInternalReferenceSection));
            }
        }

        /// <summary>
        /// Indicates if in internal referencing measurement, the internal reference section with reference integration times could be shown.
        /// </summary>
        public bool HasEditableReferenceAverageSectionInInternalReferencingSection { get; }

        /// <summary>
        /// Indicated if <see cref="InternalReferenceState"/> should be shown
        /// </summary>
        public bool ShowInternalReferenceState { get; set; }

        /// <summary>
        /// True if automatic internal referencing is enabled.
        /// </summary>
        public bool AutomaticInternalReferencingEnabled
        {
            get => _automaticInternalReferencingEnabled;
            set
            {
                if (value == _automaticInternalReferencingEnabled)
                {
                    return;
                }

                // The cast assumes a spectral model, and the constructor assigns this only in the
                // spectral branch. When the model flag is true, that assignment passes the
                // equality check against the false default, writes the same value back and calls
                // InvokeModified.
                _automaticInternalReferencingEnabled = value;

                ((SpectralUnitParameter)Model).AutomaticInternalReferenceMeasurement = value;

                OnPropertyChanged(nameof(AutomaticInternalReferencingEnabled));
                InvokeModified();
            }
        }

        /// <summary>
        /// IntegrationTime or Flashes dependending on device settings
        /// </summary>
        public LazyLocalizationString IntegrationTimeLabel
        {
            get
            {
                // Null for non-spectral models, so no label is shown.
                if (_spectralUnitParamter == null)
                {
                    return null;
                }

                // Any source with a flash lamp switches the label to flashes. This matches
                // SetIntegrationTime, which rounds flash-lamp values to whole numbers.
                return _spectralUnitParamter.SpectralChannelParameters.Any(
                    rcp => rcp.SpectrumSourceParameters.Any(ssp => ssp.HasFlashLamp)) ? "DeviceSettingsFlashes".ToLocalizableText() : "DeviceSettingsIntegrationTime".ToLocalizableText();
            }
        }

        /// <summary>
        /// Command for internal reference measurement.
        /// </summary>
        public RelayCommand ReferenceInternalCommand { get; }

        /// <summary>
        /// Does internal referencing.
        /// </summary>
        private void ReferenceInternal()
        {
            // Saves first, then runs internal referencing in a cancellable busy dialog, like the
            // external measurements.
            ExecuteDeviceAction(() =>
            {
                DialogHost.ShowBusyDialog("Reference measurement in progress".Localize(), "Please wait while reference measurement is in progress".Localize(),
                      ReferenceInternalInternal, CancelReferencing, null, null, 250, DialogPriority.Default, DialogBehavior.StayOpenedInBackground);
            }, null, true);
        }

        private bool ReferenceInternalInternal()
        {
            // Internal referencing uses its own method with the internal preparation flags instead
            // of a condition type.
            ReferencingControl.InternalReference(MeasurementSystemName, Model.SourceName, ReferencingServiceExecutionContextFlags.Deprecated | ReferencingServiceExecutionContextFlags.InternalReferencingPreparation | ReferencingServiceExecutionContextFlags.InternalReferencingBasisPreparation);
            return true;
        }

        /// <summary>
        /// Determines whether confitions for internal reference measurement are satisfied.
        /// </summary>
        public bool CanReferenceInternal => _canReferenceInternalInPrinciple && Model.IsInitialized && _groupIsInitialized && ReferencingServiceReady();

        /// <summary>
        /// Displays the current internal reference state.
        /// </summary>
        public ReferenceMeasurementStateViewModel InternalReferenceState { get; }

        /// <summary>
        /// Displays the current internal reference trend.
        /// </summary>
        public SCSimpleDateTimeValueChartViewModel InternalReferenceTrend { get; }

        #endregion

        #region User Calibration

        /// <summary>
        /// Whether user calibration section is shown.
        /// </summary>
        public bool HasUserCalibrationSection
        {
            // Recomputed by Update from the control provider's calibration info.
            get => _hasUserCalibrationSection;
            set
            {
                if (value == _hasUserCalibrationSection)
                {
                    return;
                }

                _hasUserCalibrationSection = value;
                OnPropertyChanged(nameof(HasUserCalibrationSection));
            }
        }

        /// <summary>
        /// Displays the current user calibration state.
        /// </summary>
        public UserCalibrationStateViewModel UserCalibrationState { get; } = new UserCalibrationStateViewModel();

        /// <summary>
        /// Command to execute user calibration.
        /// </summary>
        public UACRelayCommand ExecuteUserCalibrationCommand { get; }

        /// <summary>
        /// Measure user calibration.
        /// </summary>
        private void ExecuteUserCalibration()
        {
            // Runs in a busy dialog with no cancel action, after pending changes are saved.
            ExecuteDeviceAction(() =>
            {
                DialogHost.ShowBusyDialog("User calibration in progress".Localize(), "Please wait while user calibration is in progress".Localize(),
                    ExecuteUserCalibrationInternal, null, null, null, 250, DialogPriority.Default, DialogBehavior.StayOpenedInBackground);
            }, null, true);
        }

        /// <summary>
        /// Measure user calibration.
        /// </summary>
        private bool ExecuteUserCalibrationInternal()
        {
            // The control provider performs the calibration for this source; the fixed true return
            // is what the busy dialog receives.
            ControlProvider.ExecuteUserCalibration(MeasurementSystemName, Model.SourceName);
            return true;
        }

        /// <summary>
        /// Whether user calibration is allowed.
        /// </summary>
        private bool CanExecuteUserCalibration
        {
            get => _canExecuteUserCalibration;
            set
            {
                if (value == _canExecuteUserCalibration)
                {
                    return;
                }

                _canExecuteUserCalibration = value;
                OnPropertyChanged(nameof(CanExecuteUserCalibration));
                // Refreshes the command's CanExecute, since Update changes this flag from the
                // calibration info.
                UpdateCommands(ExecuteUserCalibrationCommand);
            }
        }
        #endregion

        #region Trends

        /// <summary>
        /// Command to navigate to the reference history page
        /// </summary>
        public RelayCommand GotoReferenceHistoryPageCommand { get; }

        private void GotoReferenceHistoryPage()
        {
            // A new history page is created on each navigation and shown through the page's frame
            // with this unit preselected.
            var pageViewModel = new ReferenceHistoryPageViewModel(ReferencingControl, DialogHost, PopupHost);
            pageViewModel.SelectUnit(MeasurementSystemName, Model.ToSpectralUnitParameter());
            Page.Frame.RequestNavigate(pageViewModel);
        }

        private bool CanGotoReferenceHistoryPage()
        {
            // Navigation needs a referencing control and a spectral unit.
            return ReferencingControl != null && IsSpectralUnit;
        }

        /// <summary>
        /// Displays the current external reference multi trend.
        /// </summary>
        public SCDualDateTimeValueChartViewModel ExternalReferenceMultiTrend { get; }

        /// <summary>
        /// Indicated if trends section should be displayed
        /// </summary>
        public bool HasTrends
        {
            // Set by Update from chart visibility and lamp infos.
            get => _hasTrends;
            set
            {
                if (value == _hasTrends)
                {
                    return;
                }

                _hasTrends = value;
                OnPropertyChanged(nameof(HasTrends));
            }
        }

        #endregion

        /// <summary>
        /// Convenience method to read an integration time.
        /// Returns 0 if integration time cannot be read for some reason.
        /// </summary>
        private double GetIntegrationTime(SpectralMeasurementChannelType type, SpectralRange? range, bool hasSource, bool isRef = false)
        {
            // Finds the module of this channel type and range, picks the sample or reference array
            // and returns its entry. It returns 0 when the source is absent, no module matches or
            // the array is too short; for example, index 3 on a three-entry array gives 0.
            var parameters = _spectralUnitParamter;
            // GetModuleIndex returns -1 for a null range before touching its model argument.
            // Ranges stay null while no spectral model exists, so that case never reaches the
            // model.
            var moduleIndex = GetModuleIndex(parameters, type, range);

            var integrationTime = !isRef ? parameters?.SampleMeasurementModuleIntegrationTimesMs : parameters?.ReferenceMeasurementModuleIntegrationTimesMs;
            return hasSource && moduleIndex > -1 && integrationTime != null && integrationTime.Length > moduleIndex ? integrationTime[moduleIndex] : 0;
        }

        /// <summary>
        /// Convenience method to read an average.
        /// Returns 0 if average cannot be read for some reason.
        /// </summary>
        private uint GetAverage(SpectralMeasurementChannelType type, SpectralRange? range, bool hasSource, bool isRef = false)
        {
            // Same lookup as GetIntegrationTime, on the sample or reference average array.
            var parameters = _spectralUnitParamter;
            var moduleIndex = GetModuleIndex(parameters, type, range);

            var averages = !isRef ? parameters?.SampleMeasurementAverages : parameters?.ReferenceMeasurementAverages;
            return hasSource && moduleIndex > -1 && averages != null && averages.Length > moduleIndex ? averages[moduleIndex] : 0;
        }

        /// <summary>
        /// Convenience method to set an integration time which automatically applied to all linked modules.
        /// </summary>
        /// <param name="type">Measurement channel type to be set.</param>
        /// <param name="range">Measurement channel range to be set.</param>
        /// <param name="value">Value to be set.</param>
        /// <param name="oldValue">Read old value.</param>
        /// <param name="spectrumSourceParameter">Accodringly spectrum source parameter.</param>
        /// <param name="isRef">True if integration time should be set for the referencing that does not lock an optimized light source setting that has been stored in the sample integration times.</param>
        private void SetIntegrationTime(SpectralMeasurementChannelType type, SpectralRange? range, double value, double oldValue, SpectrumSourceParameter spectrumSourceParameter, bool isRef = false)
        {
            // Wraps a single source in an array so both overloads share one path.
            SetIntegrationTime(type, range, value, oldValue, new[] { spectrumSourceParameter }, isRef);
        }

        /// <summary>
        /// Convenience method to set an integration time which automatically applied to all linked modules.
        /// </summary>
        /// <param name="type">Measurement channel type to be set.</param>
        /// <param name="range">Measurement channel range to be set.</param>
        /// <param name="value">Value to be set.</param>
        /// <param name="oldValue">Read old value.</param>
        /// <param name="spectrumSourceParameters">Accodringly spectrum source parameters.</param>
        /// <param name="isRef">True if integration time should be set for the referencing that does not lock an optimized light source setting that has been stored in the sample integration times.</param>
        private void SetIntegrationTime(SpectralMeasurementChannelType type, SpectralRange? range, double value, double oldValue, SpectrumSourceParameter[] spectrumSourceParameters,
            bool isRef = false)
        {
            lock (_updateLock)
            {
                // Compared before clamping, so re-entering the current value does nothing.
                if (value == oldValue)
                {
                    return;
                }

                // The clamp uses the narrowest common limits. Sources with [1, 500] and [2, 800]
                // give [2, 500], so 1000 becomes 500 and 0.5 becomes 2.
                var spectralUnitParameters = _spectralUnitParamter;
                // Clamp to allowed value range and round if flashlamp is used.
                var newValue = System.Math.Min(spectrumSourceParameters.Min(x => x.IntegrationTime.Max), System.Math.Max(spectrumSourceParameters.Max(x => x.IntegrationTime.Min), value));
                var spectrumSourceParameter = spectrumSourceParameters.FirstOrDefault();
                // Only the first source decides flash-lamp rounding and which modules are linked.
                // Math.Round with 0 digits rounds halves to even, so 12.5 becomes 12 and 13.5
                // becomes 14.
                if (spectrumSourceParameter.HasFlashLamp)
                {
                    newValue = System.Math.Round(newValue, 0);
                }

                // The second check catches input that clamping or rounding maps back to the
                // current value.
                if (newValue == oldValue)
                {
                    return;
                }

                var index = GetModuleIndex(spectralUnitParameters, type, range);
                var integrationTimes = isRef ? spectralUnitParameters.ReferenceMeasurementModuleIntegrationTimesMs : spectralUnitParameters.SampleMeasurementModuleIntegrationTimesMs;
                // Nothing is written when the module is not found or the array is missing, and
                // then no notifications or modified event follow.
                if (index >= 0 && integrationTimes != null)
                {
                    integrationTimes[index] = newValue;
                    // Linked modules get the same time through their indices in the same array;
                    // only the array entries change, not the sources' IntegrationTime objects.
                    foreach (var linkedModuleIndex in spectrumSourceParameter.LinkedSpectrumSources)
                    {
                        integrationTimes[linkedModuleIndex] = newValue;
                    }

                    // Both sample and reference bindings are refreshed, because either array may
                    // have changed.
                    UpdateSampleIntegrationTimesBindings();
                    UpdateReferenceIntegrationTimesBindings();

                    InvokeModified();
                }
            }
        }

        /// <summary>
        /// Convenience method to set an average which automatically applied to all linked modules.
        /// </summary>
        /// <param name="type">Measurement channel type to be set.</param>
        /// <param name="range">Measurement channel range to be set.</param>
        /// <param name="value">Value to be set.</param>
        /// <param name="oldValue">Read old value.</param>
        /// <param name="spectrumSourceParameter">Accodringly spectrum source parameter.</param>
        /// <param name="isRef">True if integration time should be set for the referencing that does not lock an optimized light source setting that has been stored in the sample integration times.</param>
        private void SetAverage(SpectralMeasurementChannelType type, SpectralRange? range, uint value, uint oldValue, SpectrumSourceParameter spectrumSourceParameter, bool isRef = false)
        {
            SetAverage(type, range, value, oldValue, new[] { spectrumSourceParameter }, isRef);
        }

        /// <summary>
        /// Convenience method to set an average which automatically applied to all linked modules.
        /// </summary>
        /// <param name="type">Measurement channel type to be set.</param>
        /// <param name="range">Measurement channel range to be set.</param>
        /// <param name="value">Value to be set.</param>
        /// <param name="oldValue">Read old value.</param>
        /// <param name="spectrumSourceParameters">Accodringly spectrum source parameters.</param>
        /// <param name="isRef">True if integration time should be set for the referencing that does not lock an optimized light source setting that has been stored in the sample integration times.</param>
        private void SetAverage(SpectralMeasurementChannelType type, SpectralRange? range, uint value, uint oldValue, SpectrumSourceParameter[] spectrumSourceParameters, bool isRef = false)
        {
            // Averages follow the same early exit, clamp and linked-module rules as integration
            // times, but without rounding.
            if (value == oldValue)
            {
                return;
            }

            // Clamp to allowed valure range.
            var newValue = System.Math.Min(spectrumSourceParameters.Min(x => x.Average.Max), System.Math.Max(spectrumSourceParameters.Max(x => x.Average.Min), value));

            // Example: with limits [1, 100], input 0 clamps to 1, and if the current average is
            // already 1 nothing changes.
            if (newValue == oldValue)
            {
                return;
            }

            var spectralUnitParameters = _spectralUnitParamter;
            var averages = isRef ? spectralUnitParameters.ReferenceMeasurementAverages : spectralUnitParameters.SampleMeasurementAverages;
            var index = GetModuleIndex(spectralUnitParameters, type, range);
            // The array entry for the matched module is updated, then each source's own Average
            // value and those of its linked modules, so module parameters and arrays agree.
            if (index > -1 && averages != null)
            {
                averages[index] = newValue;
            }

            foreach (var spectrumSourceParameter in spectrumSourceParameters)
            {
                spectrumSourceParameter.Average.Value = newValue;
                foreach (var linkedModuleIndex in spectrumSourceParameter.LinkedSpectrumSources)
                {
                    spectralUnitParameters.ModuleParameters[linkedModuleIndex].Average.Value = newValue;
                    if (averages != null)
                    {
                        averages[linkedModuleIndex] = newValue;
                    }
                }
            }

            // All twelve average properties are notified, since linked modules may belong to other
            // channels or ranges.
            OnPropertyChanged(nameof(SampleTransmissionRange1Average));
            OnPropertyChanged(nameof(SampleTransmissionRange2Average));
            OnPropertyChanged(nameof(SampleReflectionRange1Average));
            OnPropertyChanged(nameof(SampleReflectionRange2Average));
            OnPropertyChanged(nameof(SampleBypassRange1Average));
            OnPropertyChanged(nameof(SampleBypassRange2Average));

            OnPropertyChanged(nameof(ExternalTransmissionRange1Average));
            OnPropertyChanged(nameof(ExternalTransmissionRange2Average));
            OnPropertyChanged(nameof(ExternalReflectionRange1Average));
            OnPropertyChanged(nameof(ExternalReflectionRange2Average));
            OnPropertyChanged(nameof(ExternalBypassRange1Average));
            OnPropertyChanged(nameof(ExternalBypassRange2Average));

            InvokeModified();
        }

        /// <summary>
        /// Gets the index of the module with the specified type and spectral range.
        /// </summary>
        /// <param name="para">The spectral unit parameters.</param>
        /// <param name="type">The type of the requested module.</param>
        /// <param name="range">The range of the requested module.</param>
        /// <returns>index if found; otherwise -1</returns>
        private static int GetModuleIndex(SpectralUnitParameter para, SpectralMeasurementChannelType type, SpectralRange? range)
        {
            // A null range means that range does not exist on this device.
            if (range == null)
            {
                return -1;
            }

            var index = -1;

            // Linear scan returning the first match. For example, modules [Transmission/Range1,
            // Reflection/Range1, Transmission/Range2] give 2 for Transmission and Range2.
            foreach (var spec in para.ModuleParameters)
            {
                index++;

                if (spec.ModuleType == type && spec.SpectralRange == range.Value)
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Executes a device action <see cref="DevicePropertiesPageViewModel.ExecuteDeviceAction(string,Action,Action)"/>.
        /// </summary>
        /// <param name="deviceAction">The action delegate to execute.</param>
        /// <param name="cancelAction">Optional: The action delegate to execute if cancel was choosen.</param>
        /// <param name="saveBeforeIfModified">Indicates whether or not the device should be saved before <paramref name="deviceAction"/> is executed, if such modifications exist.</param>
        internal void ExecuteDeviceAction(Action deviceAction, Action cancelAction = null, bool saveBeforeIfModified = false)
        {
            // Every device action goes through the hosting page with this measurement system's
            // name, together with the cancel action and the save-first flag.
            Page.ExecuteDeviceAction(MeasurementSystemName, deviceAction, cancelAction, saveBeforeIfModified);
        }

        /// <summary>
        /// Checks if reference control is valid and reference task is not being executed.
        /// </summary>
        /// <returns>True, if reference control is valid and reference task is not being executed.</returns>
        private bool ReferencingServiceReady()
        {
            if (ReferencingControl == null)
            {
                return false;
            }

            try
            {
                // Passes 0 as the wait argument and returns the result directly; any exception
                // counts as not ready.
                return ReferencingControl.WaitForReferencingServiceOperation(MeasurementSystemName, 0);
            }
            catch
            {
                return false;
            }
        }

        private void OnResistanceGlassDetectionPropertyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of the Property's Value are written back.
            if (e.PropertyName != nameof(Property.Value))
            {
                return;
            }

            var settings = (BasicGlassDetectionSettings)((Property)sender).Value;

            // If the module was already deinitialized. the Model could be a wrong type
            if (!(Model is GarmerioResistanceUnitParameter resistanceUnitParameter))
            {
                return;
            }

            // Writes the edited box values back to the resistance model and marks the device
            // modified.
            resistanceUnitParameter.MeasBoxGap = settings.OptoLevelDiffInPercent;
            resistanceUnitParameter.MeasBoxHeight = settings.OptoMeasBoxHeightInPercent;
            resistanceUnitParameter.MeasBoxWidth = settings.OptoMeasBoxWidth;

            InvokeModified();
        }

        private void OnSpectralGlassDetectionPropertyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of the Property's Value are copied back.
            if (e.PropertyName != nameof(Property.Value))
            {
                return;
            }

            var settings = (SpectralGlassDetectionSettings)((Property)sender).Value;

            // Copies all five edited values back to the first module's Garmerio parameters and
            // marks the device modified.
            _garmerioSpectrumSourceParameter.OptoLevelDiffInPercent = settings.OptoLevelDiffInPercent;
            _garmerioSpectrumSourceParameter.OptoMeasBoxHeightInPercent = settings.OptoMeasBoxHeightInPercent;
            _garmerioSpectrumSourceParameter.OptoMeasBoxWidth = settings.OptoMeasBoxWidth;
            _garmerioSpectrumSourceParameter.OptoMonitorPixel = settings.OptoMonitorPixel;
            _garmerioSpectrumSourceParameter.OptoPixelAverage = settings.OptoPixelAverage;

            InvokeModified();
        }

        /// <summary>
        /// Derives the range types and per-range sources from the model's channels. It allows at
        /// most two ranges, shared by all channels, and throws InvalidOperationException for any
        /// other layout.
        /// </summary>
        private void CreateIntegrationTimesSection(SpectralUnitParameter spectralModel)
        {
            // Don't run this code if it is already running/has been executed for this model (e.g. during restart after change of device profile)
            if (spectralModel == null || _spectralUnitParamter == spectralModel)
            {
                return;
            }

            // Stored before validation, so the model stays set even when a check below throws.
            _spectralUnitParamter = spectralModel;

            var sampleTransmissionChannelParamters = spectralModel.SpectralChannelParameters.FirstOrDefault(x => x.SpectralChannelType == SpectralMeasurementChannelType.Transmission);

            if (sampleTransmissionChannelParamters != null)
            {
                // Only sources whose module type matches the channel are used, sorted by
                // SpectralRange so the lower value becomes range 1.
                var sourceParameters = sampleTransmissionChannelParamters.SpectrumSourceParameters.Where(x => x.ModuleType == SpectralMeasurementChannelType.Transmission).OrderBy(x => x.SpectralRange).ToArray();
                // Currently supporting a max of 2 ranges
                if (sourceParameters.Length > 2)
                {
                    throw new InvalidOperationException((string)new LocalizableText("A max of two different sources are supported, but found '{0}'.", sourceParameters.Length));
                }

                _transmissionRange1Source = sourceParameters.FirstOrDefault();
                _transmissionRange2Source = sourceParameters.Length > 1 ? sourceParameters[1] : null;

                // After sorting, two sources with the same range sit next to each other, so
                // comparing the pair finds duplicates.
                if (_transmissionRange1Source != null && _transmissionRange2Source != null && _transmissionRange1Source.SpectralRange == _transmissionRange2Source.SpectralRange)
                {
                    throw new InvalidOperationException((string)new LocalizableText("Two sources with same spectral range '{0}'.", _transmissionRange2Source.SpectralRange));
                }

                if (_transmissionRange1Source != null)
                {
                    _range1Type = _transmissionRange1Source.SpectralRange;
                }

                if (_transmissionRange2Source != null)
                {
                    _range2Type = _transmissionRange2Source.SpectralRange;
                }
            }

            // Reflection is handled like transmission, using only the first reflection channel.
            var sampleReflectionChannelParamters = spectralModel.SpectralChannelParameters.FirstOrDefault(x => x.SpectralChannelType == SpectralMeasurementChannelType.Reflection);

            if (sampleReflectionChannelParamters != null)
            {
                var sourceParameters = sampleReflectionChannelParamters.SpectrumSourceParameters.Where(x => x.ModuleType == SpectralMeasurementChannelType.Reflection).OrderBy(x => x.SpectralRange).ToArray();
                // Currently supporting a max of 2 ranges
                if (sourceParameters.Length > 2)
                {
                    throw new InvalidOperationException((string)new LocalizableText("A max of two different sources are supported, but found '{0}'.", sourceParameters.Length));
                }

                _reflectionRange1Source = sourceParameters.FirstOrDefault();
                _reflectionRange2Source = sourceParameters.Length > 1 ? sourceParameters[1] : null;

                if (_reflectionRange1Source != null && _reflectionRange2Source != null && _reflectionRange1Source.SpectralRange == _reflectionRange2Source.SpectralRange)
                {
                    throw new InvalidOperationException((string)new LocalizableText("Two sources with same spectral range '{0}'.", _reflectionRange2Source.SpectralRange));
                }

                if (_reflectionRange1Source != null)
                {
                    // Reflection must agree with the ranges transmission set. For example,
                    // transmission in Range1 and Range2 with reflection only in Range2 makes that
                    // source reflection range 1; its Range2 differs from _range1Type Range1, so
                    // this throws.
                    if (_range1Type != null && _reflectionRange1Source.SpectralRange != _range1Type)
                    {
                        throw new InvalidOperationException((string)new LocalizableText("All channels must support the same spectral range(s)."));
                    }

                    _range1Type = _reflectionRange1Source.SpectralRange;
                }

                if (_reflectionRange2Source != null)
                {
                    if (_range2Type != null && _reflectionRange2Source.SpectralRange != _range2Type)
                    {
                        throw new InvalidOperationException((string)new LocalizableText("All channels must support the same spectral range(s)."));
                    }

                    _range2Type = _reflectionRange2Source.SpectralRange;
                }
            }

            // Bypass sources come from every channel and are grouped by range, so each group can
            // hold several modules, ordered by range.
            var bypassRanges = spectralModel.SpectralChannelParameters.SelectMany(x => x.SpectrumSourceParameters).Where(x => x.ModuleType == SpectralMeasurementChannelType.Bypass).GroupBy(x => x.SpectralRange).OrderBy(x => x.Key).ToArray();

            if (bypassRanges.Any())
            {
                // Currently supporting a max of 2 ranges
                if (bypassRanges.Length > 2)
                {
                    throw new InvalidOperationException((string)new LocalizableText("A max of two different sources are supported, but found '{0}'.", bypassRanges.Length));
                }

                _bypassRange1Sources = bypassRanges.Length > 0 ? bypassRanges[0].ToArray() : null;
                _bypassRange2Sources = bypassRanges.Length > 1 ? bypassRanges[1].ToArray() : null;

                if (_bypassRange1Sources != null && _bypassRange2Sources != null && _bypassRange1Sources[0].SpectralRange == _bypassRange2Sources[0].SpectralRange)
                {
                    throw new InvalidOperationException((string)new LocalizableText("Two sources with same spectral range '{0}'.", _bypassRange1Sources[0].SpectralRange));
                }

                if (_bypassRange1Sources != null)
                {
                    // Bypass ranges must match any ranges already fixed by transmission or
                    // reflection.
                    if (_range1Type != null && _bypassRange1Sources[0].SpectralRange != _range1Type)
                    {
                        throw new InvalidOperationException((string)new LocalizableText("All channels must support the same spectral range(s)."));
                    }

                    _range1Type = _bypassRange1Sources[0].SpectralRange;
                }

                if (_bypassRange2Sources != null)
                {
                    if (_range2Type != null && _bypassRange2Sources[0].SpectralRange != _range2Type)
                    {
                        throw new InvalidOperationException((string)new LocalizableText("All channels must support the same spectral range(s)."));
                    }

                    _range2Type = _bypassRange2Sources[0].SpectralRange;
                }
            }

            // Determination is allowed in principle for an initialized device with a referencing
            // control; the Can* getters add the live checks.
            CanAutoCalculateSampleIntegrationTimes = spectralModel.IsInitialized && ReferencingControl != null;
            CanAutoCalculateExternalIntegrationTimes = spectralModel.IsInitialized && ReferencingControl != null;
        }

        /// <inheritdoc />
        public void Localize()
        {
            // Labels come from the localized descriptions of the range types and are null for an
            // absent range.
            Range1Label = Range1Type == null ? null : Range1Type.Value.ToDescription().Localize();
            Range2Label = Range2Type == null ? null : Range2Type.Value.ToDescription().Localize();
            // Title, serial and wavelength description are rebuilt so they use the current
            // language.
            UpdateTitleAndDeviceSerial();
            UpdateMonitoredWavelengthDescription();
        }

        /// <inheritdoc />
        public override void OnUpdateTimerElapsed(SystemEquipmentParameter equipmentParameter)
        {
            // Skipped while a profile change or re-init runs, and for a view model whose setup
            // failed.
            if (_isChangingProfile)
            {
                return;
            }

            if (Error != null)
            {
                return;
            }

            // References are fetched and applied under _updateLock. Monitor locks are re-entrant,
            // so the lock taken again in Update does not block. Errors are logged as warnings and
            // the next tick tries again.
            if (ReferencingControl != null && Model.IsInitialized)
            {
                try
                {
                    lock (_updateLock)
                    {
                        var results = ReferencingControl.GetReferences(MeasurementSystemName).ToList();
                        Update(results, equipmentParameter);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warning("UI", "Error while updating refernce control: " + ex.GetWellFormatedExceptionTree());
                }
            }

            // Runs on every tick, even when the referencing part was skipped.
            CanEditIntegrationTimesAndAverages = !ControlProvider.GetIsRunning(MeasurementSystemName);
        }

        /// <summary>
        /// Updates the view model from the unit parameters
        /// </summary>
        /// <param name="references">The current reference measurement results.</param>
        /// <param name="equipmentParameter">system equipment parameter</param>
        public void Update(List<ReferenceMeasurementResultBase> references, SystemEquipmentParameter equipmentParameter)
        {
            // Update takes the lock itself too, so a direct call is serialized with edits and
            // timer updates.
            lock (_updateLock)
            {
                // CanExecute of these commands depends on ReferencingServiceReady and
                // initialization, so they are re-queried on each update.
                UpdateCommands(
                    ReferenceExternalCommand,
                    ReferenceWhiteConditionCommand,
                    ReferenceBlackOrBlankConditionCommand,
                    ReferenceInternalCommand,
                    AutoCalculateSampleIntegrationTimesCommand,
                    AutoCalculateExternalIntegrationTimesCommand
                );

                // The live unit is located by group name and source name. If none is found, the
                // stored spectral model is used instead.
                var group = equipmentParameter.Groups.FirstOrDefault(g => g.Name == MeasurementSystemName);
                var unitParameters = group?.UnitParameters?.FirstOrDefault(sup => sup.SourceName == Model.SourceName) ?? _spectralUnitParamter;

                if (unitParameters != null)
                {
                    // For resistance models the integration-time section flags stay false, so
                    // neither refresh below runs.
                    var spectralUnitParameters = unitParameters.ToSpectralUnitParameter();
                    // Only read-only integration-time views are refreshed from the live
                    // parameters. Editable ones are left alone, so values the user entered are not
                    // replaced.
                    if ((HasSampleIntegrationTimesSection && !HasEditableSampleIntegrationTimesSection) || (HasSynchronizedSampleIntegrationTimesSection && !HasEditableSynchronizedSampleIntegrationTimesSection))
                    {
                        UpdateSampleIntegrationTimes(spectralUnitParameters);
                    }

                    // External times are refreshed only when they are not editable, that is, when
                    // they are determined on external referencing.
                    if (HasExternalIntegrationTimesSection && !HasEditableExternalIntegrationTimesSection)
                    {
                        UpdateExternalIntegrationTimes(spectralUnitParameters);
                    }
                }

                // A null calibration info hides the section and disables the command.
                var userCalibrationInfo = ControlProvider.GetUserCalibrationInfo(MeasurementSystemName, Model.SourceName);
                HasUserCalibrationSection = userCalibrationInfo != null;
                CanExecuteUserCalibration = userCalibrationInfo?.CanExecute ?? false;
                if (userCalibrationInfo != null)
                {
                    UserCalibrationState.Update(userCalibrationInfo);
                }

                // Lamp trends are only queried for a spectral unit in an initialized group;
                // otherwise an empty list hides the lamp section.
                var lampInfoTrend = (_groupIsInitialized && IsSpectralUnit) ? ReferencingControl.GetCurrentLampInfoTrend(MeasurementSystemName, Model.SourceName).ToList() : new List<LampInfoTrend>();
                var lampInfoTrendExists = lampInfoTrend.Any();

                HasLampsSection = lampInfoTrendExists;

                if (HasLampsSection)
                {
                    // The list is rebuilt when the current entries' names differ in order or
                    // content from the profile names of each trend's last object, for example [A,
                    // B] against [A, C]. Otherwise each entry is updated in place by index.
                    if (LampInfos == null || !LampInfos.Select(x => x.Name).SequenceEqual(lampInfoTrend.Select(x => x.Objects.Last().ProfileName)))
                    {
                        LampInfos = new List<LampInfoViewModel>(lampInfoTrend.Select(x => new LampInfoViewModel(x, this)));
                    }
                    else
                    {
                        for (var i = 0; i < LampInfos.Count; i++)
                        {
                            LampInfos[i].Update(lampInfoTrend[i]);
                        }
                    }
                }

                // While a referencing operation runs, the reference states, trends, HasTrends and
                // the internal state are left as they are.
                if (!ReferencingServiceReady())
                {
                    return;
                }

                // Reference displays are only refreshed for the extended external section and when
                // references were passed.
                if (HasExtendedAutomaticExternalReferenceSection && references != null)
                {
                    // Currently using old interface of referencing control to read interval resitance attenuation trend.
                    if (Model.ToGarmerioResistanceUnitParamter() != null)
                    {
                        // Resistance models query the state unconditionally; spectral models only
                        // when the polled unit is initialized.
                        ExternalReferenceState.Update(ReferencingControl.GetCurrentReferenceMeasurementState(MeasurementSystemName, Model.SourceName, ReferenceMeasurementType.External, unitParameters));
                    }
                    else
                    {
                        // Currently using new interface of referencing control (see internal method).
                        if (unitParameters?.IsInitialized == true)
                        {
                            ExternalReferenceState.Update(ReferencingControl.GetCurrentReferenceMeasurementState(MeasurementSystemName, Model.SourceName, ReferenceMeasurementType.External, unitParameters));
                        }

                        // Collects this unit's transmission and reflection spectrum results in
                        // simultaneous or alternating-bypass operation. Their count chooses
                        // between one trend chart and two.
                        var results = references.OfType<SpectralReferenceMeasurementResult>()
                            .Where(rm => rm.MeasurementUnitName == Model.SourceName)
                            .SelectMany(r => r.Results).OfType<ISpectrumResult>().Where(r => (r.Value.ExtendedInfo.SourceType == SpectralMeasurementChannelType.Transmission || r.Value.ExtendedInfo.SourceType == SpectralMeasurementChannelType.Reflection)
                                                                                           && (r.Value.ExtendedInfo.OperationBehaviour == SpectralOperationBehavior.source_sample_simultaneous || r.Value.ExtendedInfo.OperationBehaviour == SpectralOperationBehavior.source_bypass_alternating))
                            .ToList();
                        // Energy trends come from the first reference result for this unit that
                        // has any, limited to absolute transmission and reflection curves.
                        var res = references.OfType<SpectralReferenceMeasurementResult>().Where(rm => rm.MeasurementUnitName == Model.SourceName).FirstOrDefault(r => r.EnergyTrends.Any());
                        var trends = res != null ? res.EnergyTrends.Where(et => et.TrendType == TrendCurveType.Absolut).Where(et => et.ChannelType == SpectralMeasurementChannelType.Reflection || et.ChannelType == SpectralMeasurementChannelType.Transmission).ToList() : new List<EnergyTrend>();

                        if (results.Count == 1)
                        {
                            // A trend for the result's channel is looked up in Range1 first, then
                            // in Range2.
                            var trend = trends.FirstOrDefault(t => t.ChannelType == results.First().Value.ExtendedInfo.SourceType && t.TrendType == TrendCurveType.Absolut && t.SpectralRange == SpectralRange.Range1)
                                ?? trends.FirstOrDefault(t => t.ChannelType == results.First().Value.ExtendedInfo.SourceType && t.TrendType == TrendCurveType.Absolut && t.SpectralRange == SpectralRange.Range2);

                            // The single chart needs more than two points and becomes visible only
                            // if the update produced a path.
                            if (trend != null && trend.Points.Count() > 2)
                            {
                                // The axis label combines the energy-trend caption with the short
                                // channel description and the range description.
                                ExternalReferenceTrend.Update(trend,
                                    new LocalizableText(false, "{0}\n{1} {2}", "ENERGY_TREND_AXIS_LABEL".ToLocalizableText(), new LocalizableText(true, $"{EnumDescriptionReflector.GetDescription(trend.ChannelType, true)}Short"), trend.SpectralRange.GetDescription()));
                                ExternalReferenceTrend.IsVisible = ExternalReferenceTrend.Path != null;
                            }
                        }

                        if (results.Count == 2)
                        {
                            // Each of the two results gets its own trend, again preferring Range1
                            // over Range2.
                            var trend1 = trends.FirstOrDefault(t => t.ChannelType == results[0].Value.ExtendedInfo.SourceType && t.TrendType == TrendCurveType.Absolut && t.SpectralRange == SpectralRange.Range1)
                                ?? trends.FirstOrDefault(t => t.ChannelType == results.First().Value.ExtendedInfo.SourceType && t.TrendType == TrendCurveType.Absolut && t.SpectralRange == SpectralRange.Range2);

                            var trend2 = trends.FirstOrDefault(t => t.ChannelType == results[1].Value.ExtendedInfo.SourceType && t.TrendType == TrendCurveType.Absolut && t.SpectralRange == SpectralRange.Range1)
                                ?? trends.FirstOrDefault(t => t.ChannelType == results[1].Value.ExtendedInfo.SourceType && t.TrendType == TrendCurveType.Absolut && t.SpectralRange == SpectralRange.Range2);

                            if (trend1 != null && trend2 != null)
                            {
                                ExternalReferenceMultiTrend.Update(trend1.Points.ToList(), new LocalizableText(false, "{0}\n{1} {2}", "ENERGY_TREND_AXIS_LABEL".ToLocalizableText(), new LocalizableText(true, $"{EnumDescriptionReflector.GetDescription(trend1.ChannelType, true)}Short"), trend1.SpectralRange.GetDescription()),
                                    trend2.Points.ToList(), new LocalizableText(false, "{0}\n{1} {2}", "ENERGY_TREND_AXIS_LABEL".ToLocalizableText(), new LocalizableText(true, $"{EnumDescriptionReflector.GetDescription(trend2.ChannelType, true)}Short"), trend2.SpectralRange.GetDescription()));
                                // With two trends found, the dual chart is filled and the single
                                // chart is hidden.
                                ExternalReferenceTrend.IsVisible = false;
                            }

                            // The dual chart shows only when both trends and both paths exist.
                            ExternalReferenceMultiTrend.IsVisible = ExternalReferenceMultiTrend.Path1 != null && ExternalReferenceMultiTrend.Path2 != null && trend1 != null && trend2 != null;
                        }
                    }
                }

                // The trends section shows if any chart is visible or lamp infos exist.
                HasTrends = ExternalReferenceTrend.IsVisible || InternalReferenceTrend.IsVisible || ExternalReferenceMultiTrend.IsVisible || (LampInfos?.Any() ?? false);

                if (HasExtendedAutomaticInternalReferenceSection)
                {
                    // Internal reference state is queried only while the extended internal section
                    // is shown.
                    InternalReferenceState.Update(ReferencingControl.GetCurrentReferenceMeasurementState(MeasurementSystemName, Model.SourceName, ReferenceMeasurementType.Internal, unitParameters));
                }
            }
        }

        private void UpdateSampleIntegrationTimes(SpectralUnitParameter updatedSpectralUnitParameters)
        {
            try
            {
                var spectralUnitParameters = _spectralUnitParamter;

                // Module integration times are copied only where the module at the same index has
                // the same serial, so a changed module order or replaced hardware does not receive
                // another module's settings.
                for (int i = 0; i < updatedSpectralUnitParameters.ModuleParameters.Count; i++)
                {
                    if (i < spectralUnitParameters.ModuleParameters.Count)
                    {
                        if (updatedSpectralUnitParameters.ModuleParameters[i]
                                .ModuleSerial == spectralUnitParameters.ModuleParameters[i].ModuleSerial)
                        {
                            spectralUnitParameters.ModuleParameters[i].IntegrationTime
                                = updatedSpectralUnitParameters.ModuleParameters[i].IntegrationTime;
                        }
                    }
                }

                // Measuring time, factors and module times are replaced as whole values from the
                // live parameters.
                spectralUnitParameters.SampleMeasurementMeasuringTimeMs =
                    updatedSpectralUnitParameters.SampleMeasurementMeasuringTimeMs;
                spectralUnitParameters.SampleMeasurementIntegrationTimeFactors =
                    updatedSpectralUnitParameters.SampleMeasurementIntegrationTimeFactors;
                spectralUnitParameters.SampleMeasurementModuleIntegrationTimesMs =
                    updatedSpectralUnitParameters.SampleMeasurementModuleIntegrationTimesMs;

                CreateIntegrationTimesSection(spectralUnitParameters);

                UpdateSampleIntegrationTimesBindings();
            }
            catch (Exception ex)
            {
                // Failures are logged, and the displayed values stay as they were.
                Logger.Error("DevicePropertiesViewModel", "Error while updating unit parameters: " + ex.Message);
            }
        }

        /// <summary>
        /// Raises change for every sample integration-time binding, including the synchronized
        /// value, so the getters re-read the arrays.
        /// </summary>
        private void UpdateSampleIntegrationTimesBindings()
        {
            OnPropertyChanged(nameof(SampleReflectionRange1IntegrationTime));
            OnPropertyChanged(nameof(SampleReflectionRange2IntegrationTime));
            OnPropertyChanged(nameof(SampleTransmissionRange1IntegrationTime));
            OnPropertyChanged(nameof(SampleTransmissionRange2IntegrationTime));
            OnPropertyChanged(nameof(SampleBypassRange1IntegrationTime));
            OnPropertyChanged(nameof(SampleBypassRange2IntegrationTime));
            OnPropertyChanged(nameof(SynchronizedSampleIntegrationTime));
        }

        /// <summary>
        /// Reference counterpart; there is no synchronized external integration time to notify.
        /// </summary>
        private void UpdateReferenceIntegrationTimesBindings()
        {
            OnPropertyChanged(nameof(ExternalReflectionRange1IntegrationTime));
            OnPropertyChanged(nameof(ExternalReflectionRange2IntegrationTime));
            OnPropertyChanged(nameof(ExternalTransmissionRange1IntegrationTime));
            OnPropertyChanged(nameof(ExternalTransmissionRange2IntegrationTime));
            OnPropertyChanged(nameof(ExternalBypassRange1IntegrationTime));
            OnPropertyChanged(nameof(ExternalBypassRange2IntegrationTime));
        }

        private void UpdateExternalIntegrationTimes(SpectralUnitParameter updatedSpectralUnitParameters)
        {
            try
            {
                var spectralUnitParameters = _spectralUnitParamter;

                spectralUnitParameters.ReferenceMeasurementMeasuringTimeMs =
                    updatedSpectralUnitParameters.ReferenceMeasurementMeasuringTimeMs;
                spectralUnitParameters.ReferenceMeasurementModuleIntegrationTimesMs =
                    updatedSpectralUnitParameters.ReferenceMeasurementModuleIntegrationTimesMs;
                // Reference averages are taken from the live parameters only when they are not
                // editable in the external section, so user edits stay.
                if (!HasEditableReferenceAverageSectionInExternalReferencingSection)
                {
                    spectralUnitParameters.ReferenceMeasurementAverages =
                        updatedSpectralUnitParameters.ReferenceMeasurementAverages;
                }

                CreateIntegrationTimesSection(spectralUnitParameters);

                UpdateReferenceIntegrationTimesBindings();
            }
            catch (Exception ex)
            {
                // Failures are logged, and the external values keep their previous state.
                Logger.Error("DevicePropertiesViewModel", "Error while updating unit parameters: " + ex.Message);
            }
        }

        /// <summary>
        /// Converts a timestamp to readable string
        /// </summary>
        /// <param name="timestamp">The timestamp to convert.</param>
        /// <returns>The elapsed time since the timestamp as readable string.</returns>
        public static LazyLocalizationString ReferenceTimestampToText(DateTime timestamp)
        {
            // DateTime.MinValue stands for no timestamp and yields "never".
            if (timestamp == DateTime.MinValue)
            {
                return new LocalizableText("never");
            }

            // The timestamp is compared with CalrefenDateTime.UtcNow, so it must be on the same
            // clock basis.
            var diff = CalrefenDateTime.UtcNow - timestamp;

            // Thresholds, with the number floored: under 120 s it is given in seconds, under 120
            // min in minutes, under 96 h in hours, and otherwise in days. For example, 150 s gives
            // 2 minutes and 100 h gives 4 days.
            if (diff.TotalSeconds < 120)
            {
                return new LocalizableText(false, "{0:N0} {1}", System.Math.Floor(diff.TotalSeconds), "seconds".ToLocalizableText());
            }

            if (diff.TotalMinutes < 120)
            {
                return new LocalizableText(false, "{0:N0} {1}", System.Math.Floor(diff.TotalMinutes), "minutes".ToLocalizableText());
            }

            if (diff.TotalHours < 96)
            {
                return new LocalizableText(false, "{0:N0} {1}", System.Math.Floor(diff.TotalHours), "hours".ToLocalizableText());
            }

            return new LocalizableText(false, "{0:N0} {1}", System.Math.Floor(diff.TotalDays), "days".ToLocalizableText());
        }

        /// <summary>
        /// Converts a difference between timestamps (t1-t2) to readable string.
        /// </summary>
        /// <param name="t1">Left timestamp.</param>
        /// <param name="t2">Right timestamp</param>
        /// <returns>Diff as readable string.</returns>
        public static LocalizableText ReferenceTimestampToText(DateTime? t1, DateTime? t2)
        {
            if (t1 != null && t2 != null)
            {
                // The difference is signed t1 - t2. The thresholds use its absolute value while
                // the shown number is floored, so -30.5 s shows as -31 seconds.
                var diff = (t1 - t2).Value;

                if (System.Math.Abs(diff.TotalSeconds) < 120)
                {
                    return new LocalizableText(false, "{0:N0} {1}", System.Math.Floor(diff.TotalSeconds), "seconds".ToLocalizableText());
                }

                if (System.Math.Abs(diff.TotalMinutes) < 120)
                {
                    return new LocalizableText(false, "{0:N0} {1}", System.Math.Floor(diff.TotalMinutes), "minutes".ToLocalizableText());
                }

                if (System.Math.Abs(diff.TotalHours) < 96)
                {
                    return new LocalizableText(false, "{0:N0} {1}", System.Math.Floor(diff.TotalHours), "hours".ToLocalizableText());
                }

                return new LocalizableText(false, "{0:N0} {1}", System.Math.Floor(diff.TotalDays), "days".ToLocalizableText());
            }

            // A missing timestamp on either side gives "unlimited time".
            return new LocalizableText("unlimited time");
        }

        #region Global settings

        /// <summary>
        /// Action ids passed in by the owner; ChangeDeviceCalibrationAction also gates the user
        /// calibration command.
        /// </summary>
        internal string ResetLampHoursAction { get; }

        internal string ChangeDeviceCalibrationAction { get; }

        #endregion
    }
}
