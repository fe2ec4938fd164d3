using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Per-module measurement metadata; Clone copies arrays and additional properties so the copy
    /// can be changed without touching the source.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ModuleInformation : IBaseInformation, ICloneable<ModuleInformation>
    {
        /// <summary>
        /// Defaults are Ultraviolet and TransmissionReflectance with no name or index;
        /// AdditionalProperties starts empty rather than null.
        /// </summary>
        public ModuleInformation()
            : this(null, null, SpectralRange.UV, SpectralMeasurementChannelType.TransmissionReflectance)
        { }

        public ModuleInformation(string name, int? orderIndex, SpectralRange range,
            SpectralMeasurementChannelType type)
        {
            Name = name;
            OrderIndex = orderIndex;
            SpectralRange = range;
            SpectralType = type;
            // Starts at tick zero marked as UTC, so an unset timestamp compares equal across
            // instances and never carries local time.
            TimeStamp = MinValueUtc;
            // Created here so Clone and callers can add items without a null check; setting it to
            // null later makes Clone throw.
            AdditionalProperties = new List<Property>();
        }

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
        ///     Serial number of module
        /// </summary>
        /// <remarks>
        ///     Will only be available if CALREFEN-compatible drivers are used
        /// </remarks>
        [Property("SerialNumber", "SerialNumber", "General", "")]
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        ///     Spectral range of module
        /// </summary>
        /// <remarks>
        ///     Will only be available if CALREFEN-compatible drivers are used
        /// </remarks>
        [Property("SpectralRange", "SpectralRange", "General", "")]
        [DataMember]
        public SpectralRange SpectralRange { get; set; }

        /// <summary>
        /// Specifies what this channel measures: the raw-counts of the array (that can be "transmission or reflectance") or the intensity or a derivative.
        /// </summary>
        [Property("SpectralType", "SpectralType", "General", "")]
        [DataMember]
        public SpectralMeasurementChannelType SpectralType { get; set; }

        /// <summary>
        ///     Zero based index of module (order, of hardware device by e.g. fiber port or module slot)
        /// </summary>
        /// <remarks>
        ///     Will only be available if CALREFEN-compatible drivers are used
        /// </remarks>
        [Property("Index", "Index", "General", "")]
        [DataMember]
        public int? OrderIndex { get; set; }

        /// <summary>
        ///     Content of generalized compensation certificate for CALREFEN Object
        /// </summary>
        /// <remarks>
        ///     Will only be available if CALREFEN-compatible drivers are used
        /// </remarks>
        [Property("GeneralCompensationCertificateName", "GeneralCompensationCertificateName",
            "Certificates", "Revision pixel  and diffuse stray light compensation")]
        [DataMember]
        public string GeneralCompensationCertificateName { get; set; }

        /// <summary>
        ///     Content of directed compensation certificate for CALREFEN Object
        /// </summary>
        /// <remarks>
        ///     Will only be available if CALREFEN-compatible drivers are used
        /// </remarks>
        [Property("DirectedStraylightCompensationCertificateName",
            "DirectedStraylightCompensationCertificateName", "Certificates",
            "Directed stray light compensation")]
        [DataMember]
        public string DirectedStraylightCompensationCertificateName { get; set; }

        /// <summary>
        ///     Content of spectral sensitivity compensation certificate for CALREFEN Object
        /// </summary>
        /// <remarks>
        ///     Will only be available if CALREFEN-compatible drivers are used
        /// </remarks>
        [Property("SensitivityCompensationCertificateName",
            "SensitivityCompensationCertificateName", "Certificates",
            "Spectral sensitivity compensation")]
        [DataMember]
        public string SensitivityCompensationCertificateName { get; set; }

        /// <summary>
        /// Defaults to MinValueUtc when never set; compare against that, not DateTime.MinValue with
        /// unspecified kind.
        /// </summary>
        [Property("TimeStamp", "TimeStamp", "General", "")]
        [DataMember]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        ///     Integration time
        /// </summary>
        [Property("IntegTimeMs", "IntegTimeMs",
            "General", "Integration time in milliseconds")]
        [DataMember]
        public double IntegTimeMs { get; set; }

        /// <summary>
        ///     Flash number (when measurement is executed with multiple light flashes)
        /// </summary>
        [Property("FlashNumber", "Flash number", "General", "")]
        [DataMember]
        public uint FlashNumber { get; set; }

        /// <summary>
        ///     Average count (when measurement is executed with multiple spectra read out from module)
        /// </summary>
        [Property("Average", "Average(FW)", "General", "")]
        [DataMember]
        public uint Average { get; set; }

        [Property("TemperatureInC", "TemperatureInC", "General",
            "Temperature in °C")]
        [DataMember]
        public double? TemperatureInC { get; set; }

        /// <summary>
        ///     Wavelength of the check pixel on the sensor, in wavelength, used to detect wavelength shift, every time a new
        ///     measurement is made
        /// </summary>
        [Property("CheckWavelengthOrig", "CheckWavelengthOrig",
            "General", "Check wavelength from hardware for wavelength shift in nm")]
        [DataMember]
        public double? CheckWavelengthOrig { get; set; }

        /// <summary>
        /// Check wavelength in nm, calculated on the sensor.
        /// </summary>
        [Property("CheckWavelengthCurrent", "CheckWavelengthCurrent",
            "General", "Actual check wavelength for wavelength shift in nm")]
        [DataMember]
        public double? CheckWavelengthCurrent { get; set; }

        /// <summary>
        /// Specifies at what stage of the measurement the compensation was loaded to perform calibration or auto calculate.
        /// </summary>
        /// <remarks>
        /// This data is required to re-calculate the absolute intensities of an measurement by it's own (if ever required).
        /// </remarks>
        [Property("ExecutionStep", "ExecutionStep", "General", "")]
        [DataMember]
        public ModuleCompensationFlags ExecutionStep { get; set; }

        /// <summary>
        ///     Defines a measurement that is generically not valid. IsInvalid will be thrown on the driver layer on explicit
        ///     measurements.
        ///     I.e. ECSpectra cannot measure and calculate appropriate results over a long exposure time (because it's allways a
        ///     continuous lightning at ECSpectra)
        ///     OR a to low integration time will be used to measure and they are not available for calibration or
        ///     auto-calculate purposes.
        ///     Measurements that have set IsInvalid=true will also have IsUnsauce = true for reason.
        /// </summary>
        [Property("IsInvalid", "IsInvalid", "Validity", "")]
        [DataMember]
        public bool IsInvalid { get; set; }

        /// <summary>
        ///     Stands for measurements which can be made but are meaningful under certain conditions. (Similar to RDPS, Result
        ///     data packages possibe, but maybe not so good result).
        /// </summary>
        [Property("IsUnsafe", "IsUnsafe", "Validity", "")]
        [DataMember]
        public bool IsUnsafe { get; set; }

        /// <summary>
        ///     Integration times used to perform measurements on a reference part.
        /// </summary>
        [Property("ReferenceIntegTimesMs", "ReferenceIntegTimesMs",
            "References", "")]
        [DataMember]
        public double[] ReferenceIntegTimesMs { get; set; }

        /// <summary>
        ///     Number of averages that are used to perform measurements on the reference part.
        /// </summary>
        [Property("ReferenceAverages", "ReferenceAverages", "References",
            "")]
        [DataMember]
        public uint[] ReferenceAverages { get; set; }

        /// <summary>
        /// Describes the position of this measurement inside the Reference-/Measurement-Sequence executed in one cycle.
        /// </summary>
        /// <remarks>
        /// This data is optional. It is null by default. It is used to identify the index of a measurement inside all measurements in one cycle.
        /// A use case is the ini file interface. For each measurement of a sequence a dedicated ini file is written. Based on this CycleId the ini files
        /// of one sequence will be identified.
        /// </remarks>
        [Property("CycleId", "CycleId", "General", "Index in measurement sequence")]
        [DataMember]
        public int? CycleId { get; set; }

        /// <summary>
        ///     Additional property information
        /// </summary>
        [Property("AdditionalProperties", "AdditionalProperties", "General", "")]
        [DataMember]
        public List<Property> AdditionalProperties { get; set; }

        /// <summary>
        /// Static readonly field; the constructor uses it, so it is initialized before any instance
        /// is created.
        /// </summary>
        private static readonly DateTime MinValueUtc = new DateTime(0, DateTimeKind.Utc);

        public ModuleInformation Clone()
        {
            // Name, OrderIndex, SpectralRange and SpectralType go through the constructor, which
            // also sets a fresh AdditionalProperties list and a default timestamp that is then
            // overwritten from this instance.
            ModuleInformation clonedModuleInformation = new ModuleInformation(Name, OrderIndex, SpectralRange, SpectralType)
            {
                SerialNumber = SerialNumber,
                GeneralCompensationCertificateName = GeneralCompensationCertificateName,
                DirectedStraylightCompensationCertificateName = DirectedStraylightCompensationCertificateName,
                SensitivityCompensationCertificateName = SensitivityCompensationCertificateName,
                IntegTimeMs = IntegTimeMs,
                FlashNumber = FlashNumber,
                Average = Average,
                ExecutionStep = ExecutionStep,
                TemperatureInC = TemperatureInC,
                TimeStamp = TimeStamp,
                IsUnsafe = IsUnsafe,
                IsInvalid = IsInvalid,
                ReferenceIntegTimesMs = (double[])ReferenceIntegTimesMs?.Clone(),
                ReferenceAverages = (uint[])ReferenceAverages?.Clone(),
                CheckWavelengthOrig = CheckWavelengthOrig,
                CheckWavelengthCurrent = CheckWavelengthCurrent,
                CycleId = CycleId
            };

            // Replaces the list the constructor created; each element is cloned, so entries are
            // not shared with the source.
            clonedModuleInformation.AdditionalProperties = new List<Property>();
            // Throws NullReferenceException if AdditionalProperties was set to null.
            foreach(var element in AdditionalProperties)
                clonedModuleInformation.AdditionalProperties.Add(element.Clone());

            return clonedModuleInformation;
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
