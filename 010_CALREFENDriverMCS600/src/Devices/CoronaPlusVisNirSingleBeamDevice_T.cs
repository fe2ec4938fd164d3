/*
 * Configures a VIS-NIR single-beam transmission device. The instance override hands a new
 * TransmissionMeasurementUnit to the static builder. The builder creates spectrum sources with the
 * SBVisNIR descriptor and sets integration, signal and reference refresh limits. Unlike the
 * reflection variant it adds signal-level limits, lowers the integration limit from 600 to 240 and
 * does not call SetLampsOnForAllBehaviours.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.VIS-NIR SB T", "Spectrometer.CORONA PLUS Transmission.Remote VIS-NIR SB")]
	public class CoronaPlusVisNirSingleBeamDevice_T : Mcs600DeviceBase
	{
		public override bool IsCoronaPlus => true;

		public override void CreateChildComponents()
		{
			CreateChildComponents(this, new TransmissionMeasurementUnit());
		}

		public static void CreateChildComponents(SpectrometerDeviceBase device, ISpectralMeasurementUnit unit)
		{
			//Add unit
			device.AddLink(unit);

			//create spectrum source
			CreateChildren(device, unit, ModulesDescriptorType.SBVisNIR, false, false, true, unit is TransmissionMeasurementUnit, false, false, false, true, true, false);

			unit.CriticalIntegrationTime = 240;
			unit.WarningMinSignalLevelPercent = 75;
			unit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
			// One day (86400 s) for the internal reference and five hours (18000 s) for the
			// external one.
			unit.MaxRefreshTimeInSecondsForInternalReference = 24 * 60 * 60;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Speed;
			unit.MaxRefreshTimeInSecondsForExternalReference = 5 * 60 * 60;

			// scpecific values
			device.DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			device.LampShutterSwitchingTimeMs = 2500;
			device.LampShutterSwitchingOffTimeMs = 2500;
			device.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.InAlDoped;
		}
	}
}
