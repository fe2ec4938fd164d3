using CALREFEN.Driver.Core;

using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    /// <summary>
    /// Simulated continuous lamp on a simulation frame. There is no hardware to switch: the
    /// switching times of the base class model the lamp, and its lamp type selects the wavelength
    /// range for the automatic range detection.
    /// </summary>
    [ComposableType(ComposableKind.SpectrometerContinuousLamp, "Simulation")]
    public class SimSpectrometerContinuousLamp : SpectralContinuousLampBase
    {
        #region Properties

        [Property("slotindex", "Slot Index", "Hardware Reference", "SlotIndex_Description", 4u, 1u, 10u, IsVisible = false)]
        public uint SlotIndex { get; set; }

        [Property("LampHwType", "Lamp Type", "Hardware Reference", "LampType_Description", AutoWaveRangeDetection.LampType.Unspecified, IsVisible = true)]
        public AutoWaveRangeDetection.LampType Type { get; set; }

        [ComposableLink(ComposableKind.SpectrometerFrame, "Simulation")]
        public IComposableCollection<SimSpectrometerFrame> Frames { get; set; }

        public override AutoWaveRangeDetection.LampType LampType => Type;

        #endregion

        /// <summary>
        /// Takes over the lamp type of the lamp this simulation replaces.
        /// </summary>
        public void SetContinousLampType(AutoWaveRangeDetection.LampType lampType)
        {
            Type = lampType;
        }

        public override bool PostSubcomponentsInit()
        {
            RuntimeState = SpectralContinuousLampRuntimeState.Undefined;
            FirstSwitch(InitOpensMeasuringbeam);

            return true;
        }

        protected override void SwitchLamp(bool openMeasuringBeam, bool switchLamp, bool switchShutter)
        {
        }

        public override bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
        {
            if (Type == AutoWaveRangeDetection.LampType.Unspecified)
            {
                minWave = 0;
                maxWave = 0;
                return false;
            }

            AutoWaveRangeDetection.GetLampRange(rangeIndex, (int)Type, out minWave, out maxWave, cooledNir);
            return true;
        }
    }
}
