/*
 * Configures a VIS-NIR double-beam transmission device. The instance override hands a new
 * TransmissionMeasurementUnit to the static builder. The builder links it, creates spectrum
 * sources with the DBVisNIR descriptor and sets the unit's integration, signal and dark-handling
 * values. It then sets the device's beam state, shutter timings and lamp type.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.VIS-NIR DB T", "Spectrometer.CORONA PLUS Transmission.Remote VIS-NIR DB")]
	public class CoronaPlusVisNirDoubleBeamDevice_T : Mcs600DeviceBase
	{
		public override bool IsCoronaPlus => true;

		public override void CreateChildComponents()
		{
			CreateChildComponents(this, new TransmissionMeasurementUnit());
		}

		/// <summary>
		/// Static and unit-agnostic: the fourth CreateChildren flag is true only for a
		/// TransmissionMeasurementUnit, so the same code also serves a reflection unit.
		/// </summary>
		public static void CreateChildComponents(SpectrometerDeviceBase device, ISpectralMeasurementUnit unit)
		{
			//Add unit
			device.AddLink(unit);

			//create spectrum source
			CreateChildren(device, unit, ModulesDescriptorType.DBVisNIR, false, false, true, unit is TransmissionMeasurementUnit, false, false, false, true, true, false);

			unit.CriticalIntegrationTime = 240;
			unit.WarningMinSignalLevelPercent = 75;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Speed;
			unit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;

			// scpecific values
			device.DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			device.LampShutterSwitchingTimeMs = 2500;
			device.LampShutterSwitchingOffTimeMs = 2500;
			device.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.InAlDoped;
		}
	}
}
