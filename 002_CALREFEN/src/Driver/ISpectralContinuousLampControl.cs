using System;
using CALREFEN.Composables;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Continuous lamp with optional shutter and configurable switching delays.
    /// </summary>
    public interface ISpectralContinuousLampControl : ILampControl
    {
        SpectralContinuousLampRuntimeState RuntimeState { get; }
        /// <summary>
        /// Records whether the first switch was done by anti-solarization.
        /// </summary>
        bool FirstSwitchDoneByAntiSolarization { get; set; }

        bool LampIsSwitchable { get; }

        bool LampHasShutter { get; }

        /// <summary>
        /// Use if there are special lamp modes which require a lamp delay that is longer than the normal delay times
        /// 0 = no Delay
        /// </summary>
        uint LampSwitchExtendedDelay { get; set; }

        /// <summary>
        /// Default 500 ms; the attribute gives the persisted key, label, group and description.
        /// </summary>
        [Property("lampswitchondelay", "Lamp switch on delay in ms", "Switching times", "Switching time in milliseconds", (uint)500)]
        uint LampSwitchOnDelay { get; set; }

        [Property("lampswitchoffdelay", "Lamp switch off delay in ms", "Switching times", "Switching time in milliseconds", (uint)500)]
        uint LampSwitchOffDelay { get; set; }

        /// <summary>
        /// Default 100 ms for the shutter.
        /// </summary>
        [Property("shutteropendelay", "Shutter open delay in ms", "Switching times", "Switching time in milliseconds", (uint)100)]
        uint ShutterOpenDelay { get; set; }

        [Property("shutterclosedelay", "Shutter close delay in ms", "Switching times", "Switching time in milliseconds", (uint)100)]
        uint ShutterCloseDelay { get; set; }

        /// <summary>
        /// UTC time of the last extended switch; null if none has been done.
        /// </summary>
        DateTime? LastExtendedSwitchTimeUtc { get; }

        /// <summary>
        /// When set, the lamp is under manual control.
        /// </summary>
        bool ManualControl { get; set; }

        /// <summary>
        /// Switches the lamp.
        /// </summary>
        void Switch();

        /// <summary>
        /// Actively turns the lamp off.
        /// </summary>
        void PowerOff();

        /// <summary>
        /// Opens the shutter.
        /// </summary>
        void PowerOn();
    }
}
