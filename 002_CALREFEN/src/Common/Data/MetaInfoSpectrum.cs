/*
 * Carries the metadata of a whole spectrum measurement. It has one entry per module and per lamp,
 * time stamps for the measurement and the last internal and external referencing, validity flags,
 * and device details such as temperature, distance, profile and serial. A further block names the
 * white, black and reference certificates and two additional corrections. The constructor starts
 * with empty module and lamp lists and the UTC minimum time as the "unset" stamp. Clone copies
 * every property, passing both lists through the Clone extension instead of sharing the original
 * list references.
 */
namespace CALREFEN.Common.Data
{
    using System;
    using System.Collections.Generic;

    using CALREFEN.Common.Constants;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Composables;

    [Serializable]
    public class MetaInfoSpectrum : ICloneable<MetaInfoSpectrum>
    {
        /// <summary>
        /// The minimal valid utc time stamp. Used as invalid time.
        /// </summary>
        private static readonly DateTime MinValueUtc = new DateTime(0, DateTimeKind.Utc);

        public MetaInfoSpectrum()
        {
            this.TimeStamp = MinValueUtc;
            // Both lists start empty rather than null, so code can add module and lamp entries to
            // a new instance right away.
            this.ListMetaInfoModule = new List<MetaInfoModule>();
            this.ListMetaInfoLamp = new List<MetaInfoLamp>();
        }

        [Property("ModuleInfo", "ModuleInfo", "General", "List of available module information")]
        public List<MetaInfoModule> ListMetaInfoModule { get; set; }

        [Property("LampInfo", "LampInfo", "General", "List of available lamp information")]
        public List<MetaInfoLamp> ListMetaInfoLamp { get; set; }

        [Property("TimeStamp", "TimeStamp", "General")]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Unlike TimeStamp, which falls back to a marker value, the two referencing times are
        /// nullable. Null here means no referencing time is recorded.
        /// </summary>
        [Property("TimeOfLastInternalReference", "TimeOfLastInternalReference", "Referencing")]
        public DateTime? TimeOfLastInternalReference { get; set; }

        [Property("TimeOfLastExternalReference", "TimeOfLastExternalReference", "Referencing")]
        public DateTime? TimeOfLastExternalReference { get; set; }

        [Property("IsInvalid", "IsInvalid", "Validity")]
        public bool IsInvalid { get; set; }

        [Property("IsUnsafe", "IsUnsafe", "Validity")]
        public bool IsUnsafe { get; set; }

        [Property("DeviceTemperature", "DeviceTemperature", "General")]
        public float? DeviceTemperature { get; set; }

        /// <summary>
        /// Sensor distance in mm
        /// </summary>
        [Property("DistanceInMm", "DistanceInMm", "General")]
        public int? DistanceInMm { get; set; }

        /// <summary>
        /// Behavior of measurement, i.e. dependence on target components
        /// </summary>
        [Property("OperationBehaviour", "OperationBehaviour", "General")]
        public SpectralOperationBehavior OperationBehaviour { get; set; }

        /// <summary>
        /// What is to applied to measured data
        /// </summary>
        [Property("ExecutionStep", "ExecutionStep", "General")]
        public ModuleCompensationFlags ExecutionStep { get; set; }

        [Property("ProducingApplication", "ProducingApplication", "General")]
        public string ProducingApplication { get; set; }

        [Property("DeviceType", "DeviceType", "General")]
        public string DeviceType { get; set; }

        [Property("DeviceSerial", "DeviceSerial", "General")]
        public string DeviceSerial { get; set; }

        [Property("DeviceProfile", "DeviceProfile", "General")]
        public string DeviceProfile { get; set; }
        
        //---------------------------------------------------------
        // extended information
        //---------------------------------------------------------
        
        [Property("WhiteCertificateName", "WhiteCertificateName", "Certificates")]
        public string WhiteCertificateName { get; set; }

        [Property("BlackCertificateName", "BlackCertificateName", "Certificates")]
        public string BlackCertificateName { get; set; }

        [Property("RfbCertificateName", "RfbCertificateName", "Certificates")]
        public string RfbCertificateName { get; set; }

        [Property("AdditionalCorrectionNameR", "AdditionalCorrectionNameR", "Certificates")]
        public string AdditionalCorrectionNameR { get; set; }

        [Property("AdditionalCorrectionNameT", "AdditionalCorrectionNameT", "Certificates")]
        public string AdditionalCorrectionNameT { get; set; }

        /// <summary>
        /// Creates a new clone of this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public MetaInfoSpectrum Clone()
        {
            // Twenty properties are copied. The two lists go through the Clone extension, so the
            // new instance does not receive the same list objects as the source. Every other
            // property is assigned directly. A property added to the class has to be added here
            // too.
            return new MetaInfoSpectrum()
                {
                    ListMetaInfoModule = this.ListMetaInfoModule.Clone(),
                    ListMetaInfoLamp = this.ListMetaInfoLamp.Clone(),
                    TimeStamp = this.TimeStamp,
                    TimeOfLastInternalReference = this.TimeOfLastInternalReference,
                    TimeOfLastExternalReference = this.TimeOfLastExternalReference,
                    IsInvalid = this.IsInvalid,
                    IsUnsafe = this.IsUnsafe,
                    DeviceTemperature = this.DeviceTemperature,
                    DistanceInMm = this.DistanceInMm,
                    OperationBehaviour = this.OperationBehaviour,
                    ExecutionStep = this.ExecutionStep,
                    ProducingApplication = this.ProducingApplication,
                    DeviceType = this.DeviceType,
                    DeviceSerial = this.DeviceSerial,
                    DeviceProfile = this.DeviceProfile,
                    WhiteCertificateName = this.WhiteCertificateName,
                    BlackCertificateName = this.BlackCertificateName,
                    RfbCertificateName = this.RfbCertificateName,
                    AdditionalCorrectionNameR = this.AdditionalCorrectionNameR,
                    AdditionalCorrectionNameT = this.AdditionalCorrectionNameT
                };
        }

        /// <summary>
        /// Forwards to the typed Clone so the interface and typed calls return the same copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
