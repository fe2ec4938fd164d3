/*
 * Configures a remote VIS double-beam transmission device by building its child components. The
 * instance override passes a new TransmissionMeasurementUnit to the static builder. The builder
 * links the unit to the device and creates the spectrum sources through CreateChildren. It then
 * sets the unit's limits and the device's beam, shutter and lamp values.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.Remote VIS DB T", "Spectrometer.CORONA PLUS Transmission.Remote VIS DB")]
	public class CoronaPlusRemoteVisDoubleBeamDevice_T : Mcs600DeviceBase
	{
		public override bool IsCoronaPlus => true;

		public override void CreateChildComponents()
		{
			CreateChildComponents(this, new TransmissionMeasurementUnit());
		}

		/// <summary>
		/// Static, so any SpectrometerDeviceBase and unit can be configured the same way. The
		/// fourth CreateChildren flag is true only when the unit is a TransmissionMeasurementUnit,
		/// so a reflection unit passed in gets false.
		/// </summary>
		public static void CreateChildComponents(SpectrometerDeviceBase device, ISpectralMeasurementUnit unit)
		{
			//Add unit
			device.AddLink(unit);

			//create spectrum source
			CreateChildren(device, unit, ModulesDescriptorType.DBRemoteVIS, false, false, true, unit is TransmissionMeasurementUnit, false, false, false, true, true, false);

			unit.CriticalIntegrationTime = 90;
			unit.CriticalDarkLevelPercent = 5;
			unit.WarningMinSignalLevelPercent = 75;
			unit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Speed;

			// scpecific values
			device.DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			device.LampShutterSwitchingTimeMs = 2500;
			device.LampShutterSwitchingOffTimeMs = 1000;
			device.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.InAlDoped;
		}
	}
}
