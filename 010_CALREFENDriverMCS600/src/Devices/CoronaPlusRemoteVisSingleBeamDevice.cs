/*
 * Configures a remote VIS single-beam device, with a ReflectionMeasurementUnit when built through
 * the instance override. The static builder links the unit, creates spectrum sources via
 * CreateChildren with the SBRemoteVIS descriptor and sets limits and reference refresh times. It
 * then switches lamps on for all of the unit's behaviours and finally sets the device's beam
 * state, shutter timings and lamp type.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.Remote VIS SB", "Spectrometer.CORONA PLUS Reflection.Remote VIS SB")]
	public class CoronaPlusRemoteVisSingleBeamDevice : Mcs600DeviceBase
	{
		public override bool IsCoronaPlus => true;

		public override void CreateChildComponents()
		{
			CreateChildComponents(this, new ReflectionMeasurementUnit());
		}

		/// <summary>
		/// Public and static so another device can reuse it with its own unit. The fourth
		/// CreateChildren flag follows the unit type: true for a TransmissionMeasurementUnit, false
		/// for a reflection unit.
		/// </summary>
		public static void CreateChildComponents(SpectrometerDeviceBase device, ISpectralMeasurementUnit unit)
		{
			//Add unit
			device.AddLink(unit);

			//create spectrum source
			CreateChildren(device, unit, ModulesDescriptorType.SBRemoteVIS, false, false, true, unit is TransmissionMeasurementUnit, false, false, false, true, true, false);

			unit.CriticalIntegrationTime = 200;
			unit.CriticalDarkLevelPercent = 10;
			unit.MaxRefreshTimeInSecondsForInternalReference = 24 * 60 * 60;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Speed;
			unit.MaxRefreshTimeInSecondsForExternalReference = 5 * 60 * 60;

			SetLampsOnForAllBehaviours(unit);

			// scpecific values
			device.DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			device.LampShutterSwitchingTimeMs = 1000;
			device.LampShutterSwitchingOffTimeMs = 1000;
			device.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.InAlDoped;
		}
	}
}
