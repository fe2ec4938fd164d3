using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Lamp metadata; nullable members stay null when the lamp does not report that value.
    /// </summary>
    [Serializable]
    [DataContract]
    public class LampInformation : IBaseInformation, ICloneable<LampInformation>
    {
        #region Known Properties

        /// <summary>
        ///     Name of module
        /// </summary>
        /// <remarks>
        ///     Will only be available if CALREFEN-compatible drivers are used
        /// </remarks>
        [Property("Name", "Name", "General", "")]
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        ///     Flash respectively continuous light characteristic according wavelength bank
        /// </summary>
        [Property("IsFlash", "IsFlash", "General",
            "Flash lamp or not")]
        [DataMember]
        public bool IsFlash { get; set; }

        /// <summary>
        /// Null means no temperature was reported, not zero degrees.
        /// </summary>
        [Property("TemperatureInC", "TemperatureInC", "General",
            "Temperature in °C")]
        [DataMember]
        public double? TemperatureInC { get; set; }

        /// <summary>
        ///     Flow of current in mA
        /// </summary>
        [Property("CurrentMa", "CurrentMa", "General",
            "Current in mA")]
        [DataMember]
        public uint? CurrentMa { get; set; }

        /// <summary>
        ///     Voltage in mV
        /// </summary>
        [Property("VoltageMv", "VoltageMv", "General",
            "Voltage in mV")]
        [DataMember]
        public uint? VoltageMv { get; set; }

        /// <summary>
        ///     Current life time in hours
        /// </summary>
        [Property("CurrentLifeTimeHours", "CurrentLifeTimeHours",
            "General", "Life time in hours")]
        [DataMember]
        public uint? CurrentLifeTimeHours { get; set; }

        /// <summary>
        ///     Length of flash in milliseconds on a flash lamp
        /// </summary>
        [Property("TimeForFlashInMs", "TimeForFlashInMs", "General",
            "Time for flash in milliseconds")]
        [DataMember]
        public double? TimeForFlashInMs { get; set; }

        /// <summary>
        ///     Maximum life time in hours.
        /// </summary>
        [Property("MaximumLifeTimeHours", "MaximumLifeTimeHours",
            "General", "Allowed maximum of life time in hours")]
        [DataMember]
        public uint? MaximumLifeTimeHours { get; set; }

        /// <summary>
        ///     Serial number of module
        /// </summary>
        /// <remarks>
        ///     Will only be available if CALREFEN-compatible drivers are used
        /// </remarks>
        [Property("SerialNumber", "SerialNumber", "General", "")]
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Every member is a string or value type, so copying them gives a fully independent clone.
        /// New members must be added here or clones silently lose them.
        /// </summary>
        public LampInformation Clone()
        {
            LampInformation clonedLampInformation = new LampInformation
            {
                IsFlash = IsFlash,
                Name = Name,
                TimeForFlashInMs = TimeForFlashInMs,
                TemperatureInC = TemperatureInC,
                CurrentMa = CurrentMa,
                VoltageMv = VoltageMv,
                CurrentLifeTimeHours = CurrentLifeTimeHours,
                MaximumLifeTimeHours = MaximumLifeTimeHours,
                SerialNumber = SerialNumber,
            };

            return clonedLampInformation;
        }

        /// <summary>
        /// Explicit non-generic Clone forwards to the typed one.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion
    }
}
