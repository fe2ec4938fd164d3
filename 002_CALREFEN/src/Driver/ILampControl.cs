/*
 * Initializable, parameterizable, composable lamp control with a lamp state, a measuring beam, a
 * lamp type and wave-range detection.
 */
using CALREFEN.Common;
using CALREFEN.Composables;
using static CALREFEN.Driver.Core.AutoWaveRangeDetection;

namespace CALREFEN.Driver
{
    public interface ILampControl : IInitializable, IParameterizable, IComposable
    {
        // 1: Lampstate
        // 0: Lampstate
        // -1: lost lampstate
        int LampState { get; }

        // Measuring Beam state
        bool MeasuringBeamOpen { get; set; }

        bool InitOpensMeasuringbeam { get; set; }

        /// <summary>
        /// Reports success as a bool and hands back the detected wavelength limits through minWave
        /// and maxWave.
        /// </summary>
        bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir);
        LampType LampType { get; }
    }
}
