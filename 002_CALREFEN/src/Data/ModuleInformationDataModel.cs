using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using MathNet.Numerics;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Data
{
    [DataContract]
    public class ModuleInformationDataModel
    {
        private double? _checkWavelengthOrig;
        private double? _checkWavelengthCurrent;
        private double? _temperatureInC;

        public ModuleInformationDataModel()
        {
            AdditionalProperties = new List<PropertyDataModel>();
        }

        public ModuleInformationDataModel(ModuleInformation src)
        {
            Name = src.Name;
            SerialNumber = src.SerialNumber;
            SpectralType = src.SpectralType;
            SpectralRange = src.SpectralRange;
            OrderIndex = src.OrderIndex;
            GeneralCompensationCertificateName = src.GeneralCompensationCertificateName;
            SensitivityCompensationCertificateName = src.SensitivityCompensationCertificateName;
            DirectedStraylightCompensationCertificateName = src.DirectedStraylightCompensationCertificateName;
            IntegTimeMs = src.IntegTimeMs;
            FlashNumber = src.FlashNumber;
            Average = src.Average;
            ExecutionStep = src.ExecutionStep;
            TemperatureInC = src.TemperatureInC;
            // Converted to local time because TimeStamp is documented as local.
            TimeStamp = src.TimeStamp.ToLocalTime();
            IsUnsafe = src.IsUnsafe;
            IsInvalid = src.IsInvalid;

            // Arrays are cloned so later changes to the source do not affect the model.
            ReferenceIntegTimesMs = (double[]) src.ReferenceIntegTimesMs?.Clone();
            ReferenceAverages = (uint[]) src.ReferenceAverages?.Clone();
            CheckWavelengthOrig = src.CheckWavelengthOrig;
            CheckWavelengthCurrent = src.CheckWavelengthCurrent;
            CycleId = src.CycleId;

            AdditionalProperties = new List<PropertyDataModel>();
            foreach (var prop in src.AdditionalProperties)
            {
                var obj = new PropertyDataModel(prop);
                AdditionalProperties.Add(obj);
            }
        }

        /// <summary>
        /// These are not data members themselves; they are serialized through the private string
        /// properties below.
        /// </summary>
        public ModuleCompensationFlags ExecutionStep { get; set; }
        public SpectralRange SpectralRange { get; set; }
        public SpectralMeasurementChannelType SpectralType { get; set; }

        /// <summary>
        /// The time the data acquisition ended. In local time zone.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        public bool IsInvalid { get; set; }
        public bool IsUnsafe { get; set; }

        /// <summary>
        /// Written as the enum name; read case-insensitively, and a name that does not exist makes
        /// Enum.Parse throw.
        /// </summary>
        [DataMember(Name = "SpectralRange", Order = 3)]
        private string SpectralRangeString
        {
            get { return SpectralRange.ToString(); }
            set { SpectralRange = (SpectralRange) Enum.Parse(typeof (SpectralRange), value, true); }
        }

        [DataMember(Name = "SpectralType", Order = 4)]
        private string SpectralTypeString
        {
            get { return SpectralType.ToString(); }
            set
            {
                SpectralType = (SpectralMeasurementChannelType) Enum.Parse(typeof (SpectralMeasurementChannelType),
                    value,
                    true);
            }
        }

        /// <summary>
        /// Serialized as "ExecutionSteps"; a combination of flags is written as a comma-separated
        /// list, which Enum.Parse reads back.
        /// </summary>
        [DataMember(Name = "ExecutionSteps", Order = 105)]
        private string ExecutionStepString
        {
            get { return ExecutionStep.ToString(); }
            set { ExecutionStep = (ModuleCompensationFlags) Enum.Parse(typeof (ModuleCompensationFlags), value, true); }
        }


        /// <summary>
        /// Written in invariant culture with milliseconds and the offset, e.g.
        /// 2000-01-01T12:00:00.000+01:00. On reading, AdjustToUniversal turns the value into UTC,
        /// and a value with no zone is taken as local first.
        /// </summary>
        [DataMember(Name = "Timestamp", Order = 100)]
        private string TimeStamp_ISO8601
        {
            get { return TimeStamp.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture); }
            set
            {
                TimeStamp = DateTime.Parse(value, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite |
                    DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite |
                    DateTimeStyles.AssumeLocal);
            }
        }


        /// <summary>
        /// Invalid takes priority over Uncertain on write. An empty or unknown value clears both
        /// flags on read.
        /// </summary>
        [DataMember(Order = 15)]
        private string Validity
        {
            get
            {
                if (IsInvalid)
                    return "Invalid";
                if (IsUnsafe)
                    return "Uncertain";
                return string.Empty;
            }
            set
            {
                IsInvalid = String.Compare(value, "Invalid", StringComparison.InvariantCultureIgnoreCase) == 0;
                IsUnsafe = String.Compare(value, "Uncertain", StringComparison.InvariantCultureIgnoreCase) == 0;
            }
        }

        /// <summary>
        /// The Modulename.
        /// </summary>
        [DataMember(Order = 1)]
        public string Name { get; set; }

        /// <summary>
        /// The serial number of our module. The name is not identical to a particular module. The only safe identifier is the serial number.
        /// </summary>
        [DataMember(Order = 2)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// A value reflecting which spectrometer optics order this module is assigned to.
        /// </summary>
        [DataMember(Order = 5)]
        public int? OrderIndex { get; set; }
        
        /// <summary>
        /// The title of the general instrument compensation certificate we used to compensate the spectra of this spectrometer instance  if no sensitivity nor straylight correction certificate was applied.
        /// </summary>
        [DataMember(Order = 500)]
        public string GeneralCompensationCertificateName { get; set; }
        /// <summary>
        /// The title of the certificate we used to compensate the straylight of this spectrometer instance. 
        /// </summary>
        [DataMember(Order = 505)]
        public string DirectedStraylightCompensationCertificateName { get; set; }
        /// <summary>
        /// The title of the sensitivity compensation certificate we used to compensate the spectra of this spectrometer instance.
        /// </summary>
        [DataMember(Order = 510)]
        public string SensitivityCompensationCertificateName { get; set; }
        /// <summary>
        /// This is the total accumulation time of the scan (contains the integration time and the flash time if it's a flash sample. 
        /// </summary>
        [DataMember(Order = 101)]
        public double IntegTimeMs { get; set; }
        /// <summary>
        /// Legacy field name, read only so that OnDeserialized can move it into IntegTimeMs; it is
        /// reset to 0 afterwards so it is not written again.
        /// </summary>
        [DataMember(Name = "IntegTimeMsOrFlashNumber", EmitDefaultValue = false)]
        double _obsoleteIntegTimeMsOrFlashNumber;
        /// <summary>
        /// If it's a flash module it contains the number of the flash. It would be better to replace it by the real 
        /// flashtime. Due to compatibility, we kept this value.
        /// </summary>
        [DataMember(Order = 102, EmitDefaultValue = false)]
        public uint FlashNumber { get; set; }
        /// <summary>
        /// The number of averages used for the scan acquisition.
        /// </summary>
        [DataMember(Name = "Average_FW", Order = 103)]
        public uint Average { get; set; }
        /// <summary>
        /// The field is filled with a unique number for a complete cycle of the spectrometer in that way, it's possible to identify 
        /// a synchronous measurement. If the field is empty it wasn't synchronous measurement.
        /// </summary>
        [DataMember(Order = 104, EmitDefaultValue = false)]
        public int? CycleId { get; set; }
        /// <summary>
        /// The temperature of the spectrometer shortly before the acquisition (TE/Simul cooler element temperature)
        /// </summary>
        [DataMember(Order = 108, EmitDefaultValue = false)]
        public double? TemperatureInC
        {
            get { return _temperatureInC; }
            set
            {
                // Non-finite input such as NaN or infinity is stored as null; otherwise the value
                // is rounded by RoundValue with factor 100.
                _temperatureInC = value.HasValue && Precision.IsFinite(value.Value)
                    ? CalculationSource.RoundValue(value.Value, 100)
                    : (double?) null;
            }
        }

        /// <summary>
        /// For accelerated stream measurements (PH results), this field tells us the wavelength of luminescence detected at analog 
        /// output 0
        /// in nm. In case of absent luminescence, this field is null.
        /// </summary>
        [DataMember(Order = 109, EmitDefaultValue = false)]
        public double? CheckWavelengthOrig
        {
            get { return _checkWavelengthOrig; }
            set
            {
                // Same rule as TemperatureInC, but with factor 1000.
                _checkWavelengthOrig = value.HasValue && Precision.IsFinite(value.Value)
                    ? CalculationSource.RoundValue(value.Value, 1000)
                    : (double?) null;
            }
        }

        /// <summary>
        /// For accelerated stream measurements (PH results), this field tells us the wavelength of luminescence detected with 
        /// consideration of a user-defined hysteresis. I.e. in case of absent luminescence, the last valid value is returned.
        /// in nm. In case of absent luminescence, this field is null.
        /// </summary>
        [DataMember(Order = 110, EmitDefaultValue = false)]
        public double? CheckWavelengthCurrent
        {
            get { return _checkWavelengthCurrent; }
            set
            {
                _checkWavelengthCurrent = value.HasValue && Precision.IsFinite(value.Value)
                    ? CalculationSource.RoundValue(value.Value, 1000)
                    : (double?) null;
            }
        }

        /// <summary>
        /// The integration times used for comparison in Transmission/Absorbance-mode [milliseconds].
        /// </summary>
        [DataMember(Order = 120)]
        public double[] ReferenceIntegTimesMs { get; set; }
        
        /// <summary>
        /// Legacy array field name; it is moved into ReferenceIntegTimesMs after deserializing and
        /// then set to null.
        /// </summary>
        [DataMember(Name = "ReferenceIntegTimeMsOrFlashNumber", EmitDefaultValue = false)]
        double[] _obsoleteReferenceIntegTimeMsOrFlashNumber;

        /// <summary>
        /// The numbers of averages used for comparison in Transmission/Absorbance-mode.
        /// </summary>
        [DataMember(Order = 121)]
        public uint[] ReferenceAverages { get; set; }


        /// <summary>
        /// Free additional properties of unspecified type.
        /// </summary>
        [DataMember(Order = 130)]
        public List<PropertyDataModel> AdditionalProperties { get; set; }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            // The legacy value is used only when it is nonzero and the new field is still 0, so
            // the new field wins when both are present.
            if (_obsoleteIntegTimeMsOrFlashNumber != 0 && IntegTimeMs == 0)
                IntegTimeMs = _obsoleteIntegTimeMsOrFlashNumber;
            _obsoleteIntegTimeMsOrFlashNumber = 0;

            if (_obsoleteReferenceIntegTimeMsOrFlashNumber != null && ReferenceIntegTimesMs == null)
                ReferenceIntegTimesMs = _obsoleteReferenceIntegTimeMsOrFlashNumber;
            _obsoleteReferenceIntegTimeMsOrFlashNumber = null;
        }
    }
}
