/*
 * Holds the metadata of a single measurement module. That covers its identity, its spectral range
 * and type, its order index, the names of three compensation certificates, acquisition settings,
 * the applied compensation flags and two validity markers. The constructor sets the time stamp to
 * a UTC minimum value that marks "not yet set". Clone copies every property by plain assignment
 * into a new instance. MetaInfoSpectrum keeps a list of these objects and clones it along with
 * itself.
 */
namespace CALREFEN.Common.Data
{
    using System;

    using CALREFEN.Common.Constants;
    using CALREFEN.Composables;

    [Serializable]
    public class MetaInfoModule : ICloneable<MetaInfoModule>
    {
        /// <summary>
        /// The minimal valid utc time stamp. Used as invalid time.
        /// </summary>
        private static readonly DateTime MinValueUtc = new DateTime(0, DateTimeKind.Utc);

        public MetaInfoModule()
        {
            // DateTime is a value type and would default to tick 0 with an unspecified kind
            // anyway. Assigning the shared marker makes the kind UTC, so an untouched instance
            // carries the documented invalid time rather than a plain default.
            this.TimeStamp = MinValueUtc;
        }

        [Property("Name", "Name", "General")]
        public string Name { get; set; }

        [Property("SerialNumber", "SerialNumber", "General")]
        public string SerialNumber { get; set; }

        [Property("SpectralRange", "SpectralRange", "General")]
        public SpectralRange SpectralRange { get; set; }

        [Property("SpectralType", "SpectralType", "General")]
        public SpectralMeasurementChannelType SpectralType { get; set; }

        [Property("Index", "Index", "General")]
        public int OrderIndex { get; set; }

        [Property("GeneralCompensationCertificateName", "GeneralCompensationCertificateName", "Certificates", "Revision pixel  and diffuse stray light compensation")]
        public string GeneralCompensationCertificateName { get; set; }

        [Property("DirectedStraylightCompensationCertificateName", "DirectedStraylightCompensationCertificateName", "Certificates", "Directed stray light compensation")]
        public string DirectedStraylightCompensationCertificateName { get; set; }

        [Property("SensitivityCompensationCertificateName", "SensitivityCompensationCertificateName", "Certificates", "Spectral sensitivity compensation")]
        public string SensitivityCompensationCertificateName { get; set; }

        [Property("TimeStamp", "TimeStamp", "General")]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// This single double holds either an integration time in milliseconds or a flash count.
        /// Nothing in this class records which one it is, so the reader has to know from context,
        /// for example from the lamp information in the same spectrum.
        /// </summary>
        [Property("IntegTimeMsOrFlashNumber", "IntegTimeMsOrFlashNumber", "General", "Integration time in milliseconds or number of flashes")]
        public double IntegTimeMsOrFlashNumber { get; set; }

        [Property("Average", "Average", "General")]
        public uint Average { get; set; }

        [Property("TemperatureInC", "TemperatureInC", "General", "Temperature in °C")]
        public double? TemperatureInC { get; set; }

        [Property("ExecutionStep", "ExecutionStep", "General")]
        public ModuleCompensationFlags ExecutionStep { get; set; }

        [Property("IsInvalid", "IsInvalid", "Validity")]
        public bool IsInvalid { get; set; }

        [Property("IsUnsafe", "IsUnsafe", "Validity")]
        public bool IsUnsafe { get; set; }

        /// <summary>
        /// Creates a new clone of this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public MetaInfoModule Clone()
        {
            // All fifteen properties are assigned one to one, including TimeStamp. A clone
            // therefore keeps the source's time, or the UTC minimum marker, rather than receiving
            // a fresh one from the constructor. When a property is added, it must also be added
            // here, or clones will silently drop it.
            return new MetaInfoModule()
            {
                Name = this.Name,
                SerialNumber = this.SerialNumber,
                SpectralRange = this.SpectralRange,
                SpectralType = this.SpectralType,
                OrderIndex = this.OrderIndex,
                GeneralCompensationCertificateName = this.GeneralCompensationCertificateName,
                DirectedStraylightCompensationCertificateName = this.DirectedStraylightCompensationCertificateName,
                SensitivityCompensationCertificateName = this.SensitivityCompensationCertificateName,
                IntegTimeMsOrFlashNumber = this.IntegTimeMsOrFlashNumber,
                Average = this.Average,
                ExecutionStep = this.ExecutionStep,
                TemperatureInC = this.TemperatureInC,
                TimeStamp = this.TimeStamp,
                IsUnsafe = this.IsUnsafe,
                IsInvalid = this.IsInvalid
            };
        }

        /// <summary>
        /// Forwards to the typed Clone so both clone entry points produce identical results.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
