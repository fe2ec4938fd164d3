/*
 * Configures a remote VIS single-beam transmission device through a static builder that the
 * instance override calls with a new TransmissionMeasurementUnit. The builder links the unit,
 * creates spectrum sources via CreateChildren with the SBRemoteVIS descriptor and sets the unit's
 * limits. It differs from the reflection variant in lower integration and dark limits, an added
 * netto-signal limit and no SetLampsOnForAllBehaviours call.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.Remote VIS SB T", "Spectrometer.CORONA PLUS Transmission.Remote VIS SB")]
	public class CoronaPlusRemoteVisSingleBeamDevice_T : Mcs600DeviceBase
	{
		public override bool IsCoronaPlus => true;

		public override void CreateChildComponents()
		{
			CreateChildComponents(this, new TransmissionMeasurementUnit());
		}

		/// <summary>
		/// Static, so it can configure any device and unit. The fourth CreateChildren flag is
		/// computed from the unit type rather than fixed, so a reflection unit passed here gets
		/// false.
		/// </summary>
		public static void CreateChildComponents(SpectrometerDeviceBase device, ISpectralMeasurementUnit unit)
		{
			//Add unit
			device.AddLink(unit);

			//create spectrum source
			CreateChildren(device, unit, ModulesDescriptorType.SBRemoteVIS, false, false, true, unit is TransmissionMeasurementUnit, false, false, false, true, true, false);

			unit.CriticalIntegrationTime = 90;
			unit.CriticalDarkLevelPercent = 5;
			unit.MaxRefreshTimeInSecondsForInternalReference = 24 * 60 * 60;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Speed;
			unit.MaxRefreshTimeInSecondsForExternalReference = 5 * 60 * 60;
			unit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;


			// scpecific values
			device.DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			device.LampShutterSwitchingTimeMs = 1000;
			device.LampShutterSwitchingOffTimeMs = 1000;
			device.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.InAlDoped;
		}
	}
}
