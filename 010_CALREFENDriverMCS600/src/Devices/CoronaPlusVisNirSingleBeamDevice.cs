/*
 * Configures a VIS-NIR single-beam device, with a ReflectionMeasurementUnit when built through the
 * instance override. The static builder creates spectrum sources with the SBVisNIR descriptor,
 * sets limits and reference refresh times, and switches lamps on for all behaviours. The
 * triple-beam device instantiates this class and runs its CreateChildComponents to obtain
 * single-beam spectrum sources and channels.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.VIS-NIR SB", "Spectrometer.CORONA PLUS Reflection.Remote VIS-NIR SB")]
	public class CoronaPlusVisNirSingleBeamDevice : Mcs600DeviceBase
	{
		public override bool IsCoronaPlus => true;

		public override void CreateChildComponents()
		{
			CreateChildComponents(this, new ReflectionMeasurementUnit());
		}

		public static void CreateChildComponents(SpectrometerDeviceBase device, ISpectralMeasurementUnit unit)
		{
			//Add unit
			device.AddLink(unit);

			//create spectrum source
			CreateChildren(device, unit, ModulesDescriptorType.SBVisNIR, false, false, true, unit is TransmissionMeasurementUnit, false, false, false, true, true, false);

			unit.CriticalIntegrationTime = 600;
			// 86400 seconds (one day) for the internal reference; the external reference below
			// gets 18000 seconds (five hours).
			unit.MaxRefreshTimeInSecondsForInternalReference = 24 * 60 * 60;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Speed;
			unit.MaxRefreshTimeInSecondsForExternalReference = 5 * 60 * 60;

			SetLampsOnForAllBehaviours(unit);

			// scpecific values
			device.DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			device.LampShutterSwitchingTimeMs = 2500;
			device.LampShutterSwitchingOffTimeMs = 2500;
			device.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.InAlDoped;
		}
	}
}
