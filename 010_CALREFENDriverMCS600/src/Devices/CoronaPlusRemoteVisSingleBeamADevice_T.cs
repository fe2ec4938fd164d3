/*
 * Sets up the transmission form of the SB A device, following the reflection SB A device's steps
 * with these differences. It uses a TransmissionMeasurementUnit and passes true as the fourth
 * CreateChildren flag. It lowers the integration and dark limits to 90 and 5 (reflection uses 200
 * and 10), adds a netto-signal limit and does not call SetLampsOnForAllBehaviours.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.Remote VIS SB A T", "Spectrometer.CORONA PLUS Transmission.Remote VIS SB A")]
	public class CoronaPlusRemoteVisSingleBeamADevice_T : Mcs600DeviceBase
	{
		public override bool IsCoronaPlus => true;

		public override void CreateChildComponents()
		{
			TransmissionMeasurementUnit unit = new TransmissionMeasurementUnit();

			//Add unit
			this.AddLink(unit);

			//create spectrum source
			CreateChildren(this, unit, ModulesDescriptorType.SBRemoteVIS, false, true, true, true, false, false, false, true, true, false);

			unit.CriticalIntegrationTime = 90;
			unit.CriticalDarkLevelPercent = 5;
			// One day (86400 s) for the internal reference and five hours (18000 s) for the
			// external one.
			unit.MaxRefreshTimeInSecondsForInternalReference = 24 * 60 * 60;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Speed;
			unit.MaxRefreshTimeInSecondsForExternalReference = 5 * 60 * 60;
			unit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;

			// scpecific values
			DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			LampShutterSwitchingTimeMs = 1000;
			LampShutterSwitchingOffTimeMs = 1000;
			LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.InAlDoped;
		}
	}
}
