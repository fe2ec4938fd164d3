/*
 * A serializable description of one lamp, with its name, whether it flashes, and optional readings
 * for temperature, current, voltage, lifetime and flash time. Clone builds a separate instance
 * with every field copied, and the interface Clone forwards to it.
 */
namespace CALREFEN.Common.Data
{
    using System;

    using CALREFEN.Composables;

    [Serializable]
    public class MetaInfoLamp : ICloneable<MetaInfoLamp>
    {
        [Property("Name", "Name", "General")]
        public string Name { get; set; }

        [Property("IsFlash", "IsFlash", "General", "Flash lamp or not")]
        public bool IsFlash { get; set; }

        [Property("TemperatureInC", "TemperatureInC", "General", "Temperature in °C")]
        public double? TemperatureInC { get; set; }

        [Property("CurrentMa", "CurrentMa", "General", "Current in mA")]
        public uint? CurrentMa { get; set; }

        [Property("VoltageMv", "VoltageMv", "General", "Voltage in mV")]
        public uint? VoltageMv { get; set; }

        [Property("CurrentLifeTimeHours", "CurrentLifeTimeHours", "General", "Life time in hours")]
        public uint? CurrentLifeTimeHours { get; set; }

        [Property("TimeForFlashInMs", "TimeForFlashInMs", "General", "Time for flash in milliseconds")]
        public double? TimeForFlashInMs { get; set; }

        /// <summary>
        /// All seven properties are copied. Each one is a string, a bool or a nullable number, so
        /// none of them can be changed through the original, and editing the copy leaves the source
        /// alone.
        /// </summary>
        public MetaInfoLamp Clone()
        {
            return new MetaInfoLamp()
            {
                IsFlash = this.IsFlash,
                Name = this.Name,
                TimeForFlashInMs = this.TimeForFlashInMs,
                TemperatureInC = this.TemperatureInC,
                CurrentMa = this.CurrentMa,
                VoltageMv = this.VoltageMv,
                CurrentLifeTimeHours = this.CurrentLifeTimeHours
            };
        }

        /// <summary>
        /// Forwards to the typed Clone, so callers that only know the object-returning interface
        /// get the same full copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
