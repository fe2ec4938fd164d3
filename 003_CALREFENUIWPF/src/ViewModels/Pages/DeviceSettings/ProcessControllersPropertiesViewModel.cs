/*
 * Drives the settings page for one or more process-controller groups and flattens every group's
 * unit parameters into a single list of unit row view models. Referencing commands pass a filtered
 * set of units to ReferenceAllWorker inside a busy dialog. The worker references the units one
 * controller at a time, blocking on an event until a background task or a cancel releases it. The
 * shared _referencingInProgress flag disables all referencing commands meanwhile. A timer callback
 * refreshes every unit row, and for a single group it also refreshes the running, paused and
 * alignment-calibration state that the pause, continue and calibration commands depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.Reflection;
using CALREFEN.Data;
using CALREFEN.Driver.Data;
using CALREFEN.Referencing;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Control;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.UI.WPF.Utilities;
using CALREFEN.UI.WPF.ViewModels.Pages.SystemSettings;
using ReferenceConditionType = CALREFEN.Referencing.ReferenceConditionType;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings
{
	public class ProcessControllersPropertiesViewModel : DeviceSettingsDetailsViewModelBase
	{
		private bool _isRunning;
		private bool _isPaused;
		/// <summary>
		/// Holds the controller being referenced, so CancelReferencing can target it. It is null
		/// until the first group starts.
		/// </summary>
		private string _currentReferencingProcessController;
		/// <summary>
		/// Set by CancelReferencing or by an OperationCanceledException from the service. The
		/// worker checks it before each controller.
		/// </summary>
		private bool _referencingCancelled;

		private LazyLocalizationString _referenceWhiteButtonText;
		private LazyLocalizationString _referenceBlankBlackButtonText;
		private bool _showHeaderRow;
		private bool _showAllRow;
		/// <summary>
		/// While true, every Can* referencing check returns false, so no second referencing run can
		/// start.
		/// </summary>
		private bool _referencingInProgress;
		private bool _hasAlignmentCalibrationSection;
		private bool _canExecuteAlignmentCalibration;

		public List<GroupedEquipmentParameters> Groups { get; }

		public LazyLocalizationString Title { get; }

		public DeviceSettingsPageViewModel Parent { get; }

		public bool IsRunning
		{
			get
			{
				return _isRunning;
			}

			set
			{
				if (value == _isRunning)
				{
					return;
				}

				_isRunning = value;

				OnPropertyChanged(nameof(IsRunning));
			}
		}

		public bool IsPaused
		{
			get
			{
				return _isPaused;
			}

			set
			{
				if (value == _isPaused)
				{
					return;
				}

				_isPaused = value;

				OnPropertyChanged(nameof(IsPaused));

				UpdateCommands();
			}
		}

		public RelayCommand ReferenceAllInternalCommand { get; }

		private void ReferenceInternal()
		{
			// CancelReferencing is passed as the dialog's cancel callback. Only units that report
			// internal-reference capability are included.
			Parent.DialogHost.ShowBusyDialog("Referencing".Localize(), "Please wait while reading internal reference...".Localize(), () => ReferenceAllWorker(ReferenceConditionType.Internal, Units.Where(x => x.DeviceProperties.CanReferenceInternal)), CancelReferencing);
		}

		private bool ReferenceAllWorker(ReferenceConditionType referenceConditionType, IEnumerable<ProcessControllersPropertiesUnitViewModel> units)
		{
			try
			{
				// Groups the units by measurement system name, so each controller is referenced
				// once with all of its units. For example, A1 and A2 on "PC1" plus B1 on "PC2"
				// give two passes: PC1 with [A1, A2], then PC2 with [B1].
				var processControllers = units.ToLookup(x => x.DeviceProperties.MeasurementSystemName);

				_referencingCancelled = false;
				_referencingInProgress = true;

				// Flags are set before this call so the referencing commands are disabled for the
				// whole run.
				UpdateCommands();

				// Captured so ExecuteReferenceAction can show this busy dialog again before each
				// controller's referencing starts.
				var busyDialog = Parent.DialogHost.ActiveDialog;
				foreach (var group in processControllers)
				{
					// Cancellation only takes effect between controllers. A controller already
					// started runs until its task ends.
					if (_referencingCancelled)
					{
						break;
					}

					// Each controller gets its own event, which blocks this worker until the
					// reference task finishes or the device action is cancelled.
					var wait = new ManualResetEvent(false);
					Exception referenceError = null;

					void ExecuteReferenceAction()
					{
						Parent.DialogHost.ShowDialog(busyDialog);

						_currentReferencingProcessController = group.Key;
						var unitsToReference = group.Select(x => x.Model.SourceName).ToList();

						// Referencing runs on a separate task. Its outcome comes back only through
						// the captured flags and referenceError.
						Task.Factory.StartNew(() =>
						{
							try
							{
								switch (referenceConditionType)
								{
									case ReferenceConditionType.Internal:
										Parent.ReferencingControl.InternalReferenceMultiple(_currentReferencingProcessController, unitsToReference);
										break;

									case ReferenceConditionType.ExternalMinimum:
										Parent.ReferencingControl.ReferenceForConditionMultiple(ReferenceConditionType.ExternalMinimum, _currentReferencingProcessController, unitsToReference);
										break;

									case ReferenceConditionType.ExternalMaximum:
										Parent.ReferencingControl.ReferenceForConditionMultiple(ReferenceConditionType.ExternalMaximum, _currentReferencingProcessController, unitsToReference);
										break;

									case ReferenceConditionType.All:
										Parent.ReferencingControl.ReferenceForConditionMultiple(ReferenceConditionType.All, _currentReferencingProcessController, unitsToReference);
										break;

									default:
										// Thrown inside the task; the finally block still releases
										// the wait and the worker rethrows it.
										throw new NotSupportedException($"Unsupported reference condition type: {referenceConditionType}.");
								}
							}
							catch (OperationCanceledException)
							{
								// A service-side cancellation is not treated as an error. It only
								// stops the remaining controllers.
								_referencingCancelled = true;
							}
							catch (Exception ex)
							{
								referenceError = ex;
							}
							finally
							{
								// Releasing the event in every outcome keeps WaitOne from blocking
								// forever.
								wait.Set();
							}
						});
					}

					void CancelReferenceAction()
					{
						// A cancelled device action releases the event without referencing. It
						// does not set _referencingCancelled, so the loop moves on to the next
						// controller.
						wait.Set();
					}

					// The first unit's device properties run the device action on behalf of the
					// whole controller group.
					group.First().DeviceProperties.ExecuteDeviceAction(ExecuteReferenceAction, CancelReferenceAction, true);

					wait.WaitOne();

					if (referenceError != null)
					{
						// Rethrows the task's exception on this thread with its original stack
						// trace. The finally block still clears the in-progress flag.
						ExceptionDispatchInfo.Capture(referenceError).Throw();
					}
				}

				return _referencingCancelled;
			}
			finally
			{
				// Runs on success, cancellation and exceptions alike, so the commands are always
				// re-enabled.
				_referencingInProgress = false;

				UpdateCommands();
			}
		}

		private void CancelReferencing()
		{
			// The flag is set before the service call, so the loop stops after the current
			// controller whatever that call does.
			_referencingCancelled = true;

			Parent.ReferencingControl.CancelReferencingServiceOperation(_currentReferencingProcessController);
		}

		private bool CanReferenceAllInternal()
		{
			// Enabled only when at least one unit can reference internally and no referencing is
			// running.
			return Units.Any(x => x.DeviceProperties.CanReferenceInternal) && !_referencingInProgress;
		}

		public LazyLocalizationString ReferenceWhiteButtonText
		{
			get
			{
				return _referenceWhiteButtonText;
			}

			private set
			{
				if (value == _referenceWhiteButtonText)
				{
					return;
				}

				_referenceWhiteButtonText = value;

				OnPropertyChanged(nameof(ReferenceWhiteButtonText));
			}
		}

		public RelayCommand ReferenceWhiteConditionCommand { get; }

		private void ReferenceConditionWhite()
		{
			Parent.DialogHost.ShowBusyDialog("Referencing".Localize(), "Please wait while reading external reference...".Localize(), () => ReferenceAllWorker(ReferenceConditionType.ExternalMaximum, Units.Where(x => x.DeviceProperties.CanReferenceExternalMaximum)), CancelReferencing);
		}

		private bool CanReferenceWhiteCondition()
		{
			return Units.Any(x => x.DeviceProperties.CanReferenceExternalMaximum) && !_referencingInProgress;
		}

		public LazyLocalizationString ReferenceBlankBlackButtonText
		{
			get
			{
				return _referenceBlankBlackButtonText;
			}

			private set
			{
				if (value == _referenceBlankBlackButtonText)
				{
					return;
				}

				_referenceBlankBlackButtonText = value;

				OnPropertyChanged(nameof(ReferenceBlankBlackButtonText));
			}
		}

		public RelayCommand ReferenceBlankOrBlackCommand { get; }

		private void ReferenceConditionBlankOrBlack()
		{
			Parent.DialogHost.ShowBusyDialog("Referencing".Localize(), "Please wait while reading external reference...".Localize(), () => ReferenceAllWorker(ReferenceConditionType.ExternalMinimum, Units.Where(x => x.DeviceProperties.CanReferenceExternalMinimum)), CancelReferencing);
		}

		private bool CanReferenceBlankOrBlackCondition()
		{
			return Units.Any(x => x.DeviceProperties.CanReferenceExternalMinimum) && !_referencingInProgress;
		}

		public bool ShowHeaderRow
		{
			get
			{
				return _showHeaderRow;
			}

			private set
			{
				if (value == _showHeaderRow)
				{
					return;
				}

				_showHeaderRow = value;

				OnPropertyChanged(nameof(ShowHeaderRow));
			}
		}

		public bool ShowAllRow
		{
			get
			{
				return _showAllRow;
			}

			private set
			{
				if (value == _showAllRow)
				{
					return;
				}

				_showAllRow = value;

				OnPropertyChanged(nameof(ShowAllRow));
			}
		}

		public RelayCommand ReferenceAllExternalCommand { get; }

		private void ReferenceExternal()
		{
			// Units that can reference either the minimum or the maximum condition are referenced
			// with condition All.
			Parent.DialogHost.ShowBusyDialog("Referencing".Localize(), "Please wait while reading external reference...".Localize(), () => ReferenceAllWorker(ReferenceConditionType.All, Units.Where(x => x.DeviceProperties.CanReferenceExternalMinimum || x.DeviceProperties.CanReferenceExternalMaximum)), CancelReferencing);
		}

		private bool CanReferenceAllExternal()
		{
			return Units.Any(x => x.DeviceProperties.CanReferenceExternalMinimum || x.DeviceProperties.CanReferenceExternalMaximum) && !_referencingInProgress;
		}

		public RelayCommand EnableMaintenanceModeCommand { get; }

		private void EnableMaintenanceMode()
		{
			Parent.DialogHost.ShowBusyDialog("TITLE_VENTILATION_MODE".ToLocalizableText(), "MaintenanceModeDialog_Enabling_Message".ToLocalizableText(), () =>
			{
				// Invokes "StartMaintenanceMode" by name on the control provider, passing two true
				// arguments. This command exists only when the constructor allowed it.
				ReflectionHelper.InvokeMethod(Parent.ControlProvider, "StartMaintenanceMode", true, true);
			});
		}

		public RelayCommand PauseCommand { get; }

		private void Pause()
		{
			// Uses Groups[0]. CanPause allows this only for exactly one group, with a pause
			// delegate present, while running and not paused.
			Parent.PauseProcessController(Groups[0].Name);
		}

		private bool CanPause()
		{
			return Groups.Count == 1 && Parent.PauseProcessController != null && IsRunning && !IsPaused;
		}

		public RelayCommand ContinueCommand { get; }

		private void Continue()
		{
			Parent.ContinueProcessController(Groups[0].Name);
		}

		private bool CanContinue()
		{
			// Unlike CanPause, this does not require IsRunning, only a paused single group.
			return Groups.Count == 1 && Parent.ContinueProcessController != null && IsPaused;
		}

		public RelayCommand GotoGroupSetupPageCommand { get; }

		private void GotoGroupSetupPage()
		{
			var group = Groups[0];
			// Both casts apply to the same provider object, which must implement both interfaces
			// or an InvalidCastException is thrown.
			var configurationProvider = (IConfigurationProvider)Parent.EquipmentParameterProvider;
			var productProvider = (IProductProvider)Parent.EquipmentParameterProvider;
			var controlProvider = Parent.ControlProvider;
			// The page type is looked up by name in the entry assembly. If the type is missing, or
			// the instance is not a PageViewModelBase, the method returns without navigating.
			var pageType = Assembly.GetEntryAssembly().GetType("OMS.GarmerioMonitor.ViewModel.Pages.SystemSettings.GroupSettingsPageViewModel");
			if (pageType == null)
			{
				return;
			}

			var page = Activator.CreateInstance(pageType, group, configurationProvider, productProvider, controlProvider, Parent.DialogHost) as PageViewModelBase;
			if (page == null)
			{
				return;
			}

			Parent.Frame.RequestNavigate(page);
		}

		private bool CanGotoGroupSetupPage()
		{
			// Requires an idle, unpaused group and an authenticated user named "Support". With no
			// authenticated user, the comparison is false.
			return !IsRunning && !IsPaused && UACRelayCommand.AuthenticatedUser?.Name == "Support";
		}

		public RelayCommand GotoReferenceHistoryPageCommand { get; }

		private void GotoReferenceHistory()
		{
		}

		public List<ProcessControllersPropertiesUnitViewModel> Units { get; }

		public bool HasAlignmentCalibrationSection
		{
			get
			{
				return _hasAlignmentCalibrationSection;
			}

			set
			{
				if (value == _hasAlignmentCalibrationSection)
				{
					return;
				}

				_hasAlignmentCalibrationSection = value;

				OnPropertyChanged(nameof(HasAlignmentCalibrationSection));
			}
		}

		public AlignmentCalibrationStateViewModel AlignmentCalibrationState { get; } = new();

		public UACRelayCommand ExecuteAlignmentCalibrationCommand { get; }

		private void ExecuteAlignmentCalibration()
		{
			// Runs through the parent's device action for the first group, showing a busy dialog
			// that stays open in the background.
			Parent.ExecuteDeviceAction(Groups[0].Name, () => Parent.DialogHost.ShowBusyDialog("Alignment calibration in progress".Localize(), "Please wait while alignment calibration is in progress".Localize(), ExecuteAlignmentCalibrationInternal, null, 250, DialogPriority.Default, DialogBehavior.StayOpenedInBackground));
		}

		private void ExecuteAlignmentCalibrationInternal()
		{
			((IMeasurementSystemControlProvider)Parent.ControlProvider).ExecuteAlignmentCalibration(Groups[0].Name);
			// Wait blocks this worker until the parent's save finishes, so the calibration result
			// is persisted before the busy work ends.
			Parent.SaveAsync().Wait();
		}

		internal string ChangeDeviceCalibrationAction { get; }

		private bool CanExecuteAlignmentCalibration
		{
			get { return _canExecuteAlignmentCalibration; }
			set
			{
				if (value == _canExecuteAlignmentCalibration)
				{
					return;
				}

				_canExecuteAlignmentCalibration = value;

				OnPropertyChanged(nameof(CanExecuteAlignmentCalibration));

				// Only the calibration command is re-queried, because only its availability
				// depends on this value.
				UpdateCommands(ExecuteAlignmentCalibrationCommand);
			}
		}

		public ProcessControllersPropertiesViewModel(List<GroupedEquipmentParameters> groups, LazyLocalizationString title, DeviceSettingsPageViewModel parent, bool allowEnableMaintenanceMode, string changeDeviceCalibrationAction)
		{
			Groups			= groups;
			Parent			= parent;
			Title			= title;
			ChangeDeviceCalibrationAction = changeDeviceCalibrationAction;

			// Units of one group are kept adjacent in group order. OnUpdateTimerElapsed relies on
			// this to query each group once.
			Units = Groups.SelectMany(x => ((EquipmentParameter)x).UnitParameters.Select(y => new ProcessControllersPropertiesUnitViewModel(x, y, this))).ToList();

			// When maintenance mode is not allowed, the command stays null.
			EnableMaintenanceModeCommand		= allowEnableMaintenanceMode ? new RelayCommand(EnableMaintenanceMode) : null;
			PauseCommand						= new RelayCommand(Pause, CanPause);
			ContinueCommand						= new RelayCommand(Continue, CanContinue);
			ReferenceWhiteConditionCommand		= new RelayCommand(ReferenceConditionWhite, CanReferenceWhiteCondition);
			ReferenceBlankOrBlackCommand		= new RelayCommand(ReferenceConditionBlankOrBlack, CanReferenceBlankOrBlackCondition);
			ReferenceAllExternalCommand			= new RelayCommand(ReferenceExternal, CanReferenceAllExternal);
			ReferenceAllInternalCommand			= new RelayCommand(ReferenceInternal, CanReferenceAllInternal);

			// Only initialized units with some external referencing capability decide the button
			// texts and which rows are shown.
			var units = Units.Where(x => x.IsInitialized && (x.DeviceProperties.CanReferenceExternal || x.DeviceProperties.CanReferenceExternalMaximum || x.DeviceProperties.CanReferenceExternalMinimum)).ToList();

			ReferenceWhiteButtonText  = new LazyLocalizationString("White");
			// Texts are compared as localized strings against the first unit. An empty list gives
			// false, which selects the generic name.
			var isSameWhiteButtonText = units.Any() && units.All(x => x.DeviceProperties.ReferenceWhiteButtonText.LocalizedValue.ToString() == units.First().DeviceProperties.ReferenceWhiteButtonText.LocalizedValue.ToString());
			var isSameBlackButtonText = units.Any() && units.All(x => x.DeviceProperties.ReferenceBlackOrBlankButtonText.LocalizedValue.ToString() == units.First().DeviceProperties.ReferenceBlackOrBlankButtonText.LocalizedValue.ToString());

			ReferenceWhiteButtonText			= isSameWhiteButtonText ? units.First().DeviceProperties.ReferenceWhiteButtonText : new LazyLocalizationString("GenericWhiteReferenceName".ToLocalizableText());
			ReferenceBlankBlackButtonText		= isSameBlackButtonText ? units.First().DeviceProperties.ReferenceBlackOrBlankButtonText : new LazyLocalizationString("GenericBlackOrBlankReferenceName".ToLocalizableText());

			ExecuteAlignmentCalibrationCommand	= new UACRelayCommand(changeDeviceCalibrationAction, ExecuteAlignmentCalibration, () => CanExecuteAlignmentCalibration);

			ShowHeaderRow						= units.Any();
			// The "all" row appears only when more than one unit qualifies.
			ShowAllRow							= units.Count > 1;

			// In any other case GotoGroupSetupPageCommand stays null.
			if (groups.Count == 1 && UserInterface.IsGarmerio)
			{
				GotoGroupSetupPageCommand		= new RelayCommand(GotoGroupSetupPage, CanGotoGroupSetupPage);
			}
		}

		public override sealed void OnUpdateTimerElapsed(SystemEquipmentParameter equipmentParameter)
		{
			GroupedEquipmentParameters group			= null;
			var isGroupRunning							= false;
			List<ReferenceMeasurementResultBase> references = new();

			foreach (var unitViewModel in Units)
			{
				// Compares group references, so group status and references are fetched once per
				// run of adjacent units. For example, [A1, A2, B1] queries group A once and group
				// B once.
				if (unitViewModel.GroupModel != group)
				{
					group = unitViewModel.GroupModel;
					isGroupRunning = group.IsInitialized && ((IMeasurementSystemControlProvider)Parent.ControlProvider).GetIsRunning(group.Name);
					// An uninitialized group passes null references to its units.
					references = group.IsInitialized ? Parent.ReferencingControl.GetReferences(group.Name).ToList() : null;
				}

				unitViewModel.Update(isGroupRunning, references, equipmentParameter);
			}

			// Pause state and alignment calibration are refreshed only for a single group whose
			// pause query delegate is set.
			if (Groups.Count == 1 && Parent.IsProcessControllerPaused != null)
			{
				IsRunning				= Groups[0].IsInitialized && ((IMeasurementSystemControlProvider)Parent.ControlProvider).GetIsRunning(Groups[0].Name);
				IsPaused				= Groups[0].IsInitialized && Parent.IsProcessControllerPaused(Groups[0].Name);

				var info	= ((IMeasurementSystemControlProvider)Parent.ControlProvider).GetAlignmentCalibrationInfo(Groups[0].Name, "");
				HasAlignmentCalibrationSection	= info != null;
				// A null info result counts as not executable, and the previous
				// AlignmentCalibrationState is left unchanged.
				CanExecuteAlignmentCalibration	= info?.CanExecute == true;
				if (info != null)
				{
					AlignmentCalibrationState.Update(info);
				}
			}

			// Re-evaluates every command after the running, paused and unit states change.
			UpdateCommands();
		}
	}
}
