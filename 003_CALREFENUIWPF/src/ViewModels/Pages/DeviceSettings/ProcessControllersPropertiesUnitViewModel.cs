/*
 * Presents one unit parameter of a grouped equipment entry as a row in the process-controller
 * settings page. The constructor builds a DevicePropertiesViewModel from the providers held by the
 * page two levels up, and forwards that object's Modified event to the parent. Update is driven by
 * the parent's timer. It refreshes the initialization state, the running state and the
 * integration-time text, and hands references to the device properties only while the unit is
 * initialized.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Driver.Data;
using CALREFEN.Referencing;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Utilities;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings
{
	public class ProcessControllersPropertiesUnitViewModel : ViewModelBase
	{
		private bool _isInitialized = true;
		private bool _isGroupRunning;

		private LazyLocalizationString _integrationTime;

		public GroupedEquipmentParameters GroupModel { get; set; }

		public UnitParameter Model { get; }

		public ProcessControllersPropertiesViewModel Parent { get; }

		public DevicePropertiesViewModel DeviceProperties { get; }

		public LazyLocalizationString Header { get; }

		public string IconKey { get; }

		public bool IsInitialized
		{
			get
			{
				return _isInitialized;
			}

			protected set
			{
				if (value == _isInitialized)
				{
					return;
				}

				_isInitialized = value;

				OnPropertyChanged(nameof(IsInitialized));

				// Device commands depend on this state, so they are re-evaluated on every real
				// change.
				DeviceProperties.UpdateCommands();
			}
		}

		public bool IsGroupRunning
		{
			get
			{
				return _isGroupRunning;
			}

			set
			{
				if (value == _isGroupRunning)
				{
					return;
				}

				_isGroupRunning = value;

				OnPropertyChanged(nameof(IsGroupRunning));

				DeviceProperties.UpdateCommands();
			}
		}

		public LazyLocalizationString IntegrationTime
		{
			get
			{
				return _integrationTime;
			}

			set
			{
				if (value == _integrationTime)
				{
					return;
				}

				_integrationTime = value;

				OnPropertyChanged(nameof(IntegrationTime));
			}
		}

		public ProcessControllersPropertiesUnitViewModel(GroupedEquipmentParameters groupModel, UnitParameter model, ProcessControllersPropertiesViewModel parent)
		{
			Model = model;
			Parent = parent;
			GroupModel = groupModel;

			Header = new LazyLocalizationString(model.SourceName);

			// The icon depends only on whether the model converts to a spectral unit parameter.
			IconKey = Model.ToSpectralUnitParameter() != null ? "SpectralMeasurementUnitIcon" : "NumericalMeasurementUnitIcon";

			var systemProperties = Parent.Parent;
			DeviceProperties = new(systemProperties, Model, GroupModel.Name, GroupModel.IsInitialized, null, systemProperties.EquipmentParameterProvider,
				systemProperties.ControlProvider, systemProperties.ReferencingControl, systemProperties.ResetLampHoursAction,
				systemProperties.ChangeDeviceCalibrationAction, systemProperties.DialogHost, systemProperties.PopupHost);
			// Any edit in this unit's device properties marks the whole parent page as modified.
			DeviceProperties.Modified += (_, _) => Parent.InvokeModified();
		}

		public void Update(bool isGroupRunning, List<ReferenceMeasurementResultBase> references, SystemEquipmentParameter equipmentParameter)
		{
			IsInitialized = Model.IsInitialized;
			IsGroupRunning = isGroupRunning;

			var spectralUnit = Model.ToSpectralUnitParameter();
			// Because of the null-conditional chain, a non-spectral unit or a missing list of
			// times sets IntegrationTime to null. Otherwise each time is boxed and joined with the
			// " / " separator.
			IntegrationTime = spectralUnit?.ReferenceMeasurementModuleIntegrationTimesMs?.Select(x => (object)x).JoinToLocalizableText(" / ");

			// An uninitialized unit keeps its last device details, and the references (null for an
			// uninitialized group) are not passed on.
			if (IsInitialized)
			{
				DeviceProperties.Update(references, equipmentParameter);
			}
		}
	}
}
