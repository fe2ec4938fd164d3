/*
 * Configures a spot reflection device. A ReflectionMeasurementUnit is linked, spectrum sources are
 * created with the Spot descriptor, and the unit gets short timing limits and a fixed
 * interpolation range. Last, the first continuous lamp below the unit is set to open the measuring
 * beam on init, which needs CreateChildren to have run first.
 */
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Composables;
using CALREFEN.Driver.MeasurementUnits;
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.MCS600.Devices
{
	[ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.Spot", "Spectrometer.CORONA PLUS Reflection.Spot")]
	public class CoronaPlusSpotDevice : Mcs600DeviceBase
	{
		public override bool IsCoronaPlus => true;

		public override void CreateChildComponents()
		{
			var unit = new ReflectionMeasurementUnit();

			//Add unit
			this.AddLink(unit);

			//create spectrum source
			CreateChildren(this, unit, ModulesDescriptorType.Spot, false, true, true, false, true, false, false, true, true, false);

			unit.CriticalIntegrationTime = 60;
			unit.CriticalDarkLevelPercent = 5;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Speed; ;
			unit.MaxRefreshTimeInSecondsForInternalReference = 600;
			// Fixed range 950 to 1690 with step width 2 spans (1690 - 950) / 2 = 370 steps;
			// auto-detection is switched off two lines below.
			unit.InterpolatedStartWave = 950;
			unit.InterpolatedEndWave = 1690;
			unit.InterpolatedStepWidth = 2;
			unit.InterpolatedWaveAutoDetect = false;

			// scpecific values
			DefaultMeasuringBeamState = Common.Constants.MeasuringBeamState.DarkOnStandby;
			LampShutterSwitchingTimeMs = 150;
			LampShutterSwitchingOffTimeMs = 150;
			// FirstOrDefault returns null when no SpectralContinuousLampBase exists below the
			// unit, and the next line would then throw.
			var internalLamp = unit.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault();
			internalLamp.InitOpensMeasuringbeam = true;
		}

		public override bool IsCoronaPlusSpotDevice => true;
	}
}
