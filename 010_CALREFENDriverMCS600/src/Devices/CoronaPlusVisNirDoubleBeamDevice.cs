/*
 * Configures a VIS-NIR double-beam device, with a ReflectionMeasurementUnit when built through the
 * instance override. The static builder links the unit, creates spectrum sources with the DBVisNIR
 * descriptor and sets integration and signal limits. It then sets the device's beam state, 2500 ms
 * shutter timings and lamp type.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.VIS-NIR DB", "Spectrometer.CORONA PLUS Reflection.Remote VIS-NIR DB")]
	public class CoronaPlusVisNirDoubleBeamDevice : Mcs600DeviceBase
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
			CreateChildren(device, unit, ModulesDescriptorType.DBVisNIR, false, false, true, unit is TransmissionMeasurementUnit, false, false, false, true, true, false);

			unit.CriticalIntegrationTime = 240;
			unit.WarningMinSignalLevelPercent = 75;
			unit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
			// The transmission variant of this device uses Speed here; this one uses Accuracy for
			// dark handling with an external reference.
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Accuracy;

			// scpecific values
			device.DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			device.LampShutterSwitchingTimeMs = 2500;
			device.LampShutterSwitchingOffTimeMs = 2500;
			device.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.InAlDoped;
		}
	}
}
