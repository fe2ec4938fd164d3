/*
 * Builds the children of a remote VIS single-beam reflection device in one instance method. A new
 * ReflectionMeasurementUnit is linked, and spectrum sources are created through CreateChildren
 * with the SBRemoteVIS descriptor. The method then sets the unit's limits and reference refresh
 * times, switches lamps on for all behaviours, and sets the device's beam, shutter and lamp
 * values.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.Remote VIS SB A", "Spectrometer.CORONA PLUS Reflection.Remote VIS SB A")]
	public class CoronaPlusRemoteVisSingleBeamADevice : Mcs600DeviceBase
	{
		public override bool IsCoronaPlus => true;

		public override void CreateChildComponents()
		{
			ReflectionMeasurementUnit unit = new ReflectionMeasurementUnit();

			//Add unit
			this.AddLink(unit);

			//create spectrum source
			CreateChildren(this, unit, ModulesDescriptorType.SBRemoteVIS, false, true, true, false, false, false, false, true, true, false);

			unit.CriticalIntegrationTime = 200;
			unit.CriticalDarkLevelPercent = 10;
			// 24 * 60 * 60 = 86400 seconds, one day, for the internal reference; the external
			// reference below gets 5 * 60 * 60 = 18000 seconds, five hours.
			unit.MaxRefreshTimeInSecondsForInternalReference = 24 * 60 * 60;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Speed;
			unit.MaxRefreshTimeInSecondsForExternalReference = 5 * 60 * 60;

			SetLampsOnForAllBehaviours(unit);

			// scpecific values
			DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			LampShutterSwitchingTimeMs = 1000;
			LampShutterSwitchingOffTimeMs = 1000;
			LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.InAlDoped;
		}
	}
}
