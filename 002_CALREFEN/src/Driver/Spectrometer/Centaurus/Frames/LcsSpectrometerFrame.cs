/*
 * Spectrometer frame linked to an LCS RS232 interface whose capability flags are fixed instead of
 * being read from the firmware.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Frames
{
    [ComposableType(ComposableKind.SpectrometerFrame, "Lcs Spectrometer Frame")]
    public class LcsSpectrometerFrame : CenSpectrometerFrame
    {
        /// <summary>
        /// Get all speficic frame interfaces available <see cref="ICenInterface"/>
        /// </summary>
        [ComposableLink(ComposableKind.HardwareInterface, new[] { "Lcs RS232" }, 0, 1, 1)]
        public override IComposableCollection<ICenInterface> Interfaces { get; set; }


        /// <summary>
        /// The flags are set after base pre-init, so PostSubcomponentsInit skips the bootloader
        /// check, version parsing and InitCmd.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            SupportsByteArraysOnInterface = true;
            SupportsLcsCommands = true;
            SupportsGetFeatureCommand = true;
            SupportsStreamingCommands = false;
        }
    }
}
