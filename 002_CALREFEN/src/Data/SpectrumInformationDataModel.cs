/*
 * Maps the domain SpectrumInformation to a data-contract model and back, and reads and writes that
 * model as JSON or XML with static serializers shared by all instances. The converting constructor
 * copies the fields and turns timestamps into local time. It moves the unsafe and invalid state
 * out of the status flags into two booleans, and turns each additional property into a
 * PropertyDataModel holding a name, a full type name and the value as text; ToSpectrumInformation
 * reverses these steps. DateTimes, enums, flag collections and the two booleans reach the
 * serializers only through private string properties. Data contract deserialization skips
 * constructors, so FromJsonStream and FromXmlStream call EnsureExistantAdditionalProperties to
 * replace null property lists before the model is used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Serialization;

namespace CALREFEN.Data
{
    [DataContract]
    public class SpectrumInformationDataModel
    {
        /// <summary>
        /// Name suffix, compared ignoring case, that marks a property whose NamedByteData value is
        /// stored under the type name of string. PropertyDataModel.ToProperty checks the same
        /// suffix to turn that string back into NamedByteData, so both sides must keep using this
        /// constant.
        /// </summary>
        public const string MarkerNamedByteData = "_NBD";

        #region Static

        /// <summary>
        /// DateTime.MinValue with Kind Utc; the parameterless constructor uses it as the TimeStamp
        /// of a model that has not been filled yet.
        /// </summary>
        private static readonly DateTime MinValueUtc = new DateTime(0, DateTimeKind.Utc);
        /// <summary>
        /// Built once for the type and shared by every instance; the JSON serializer serves the
        /// Json methods and the XML one the Xml methods.
        /// </summary>
        private static readonly DataContractJsonSerializer JsonSerializer = new DataContractJsonSerializer(typeof(SpectrumInformationDataModel));
        private static readonly DataContractSerializer XmlSerializer = new DataContractSerializer(typeof(SpectrumInformationDataModel));

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves the three metadata lists null and starts AdditionalProperties empty;
        /// deserialization does not run this constructor.
        /// </summary>
        public SpectrumInformationDataModel()
        {
            TimeStamp = MinValueUtc;
            AdditionalProperties = new List<PropertyDataModel>();
        }

        /// <summary>
        /// src and src.AdditionalProperties must not be null, since neither is checked. The three
        /// metadata lists may be null or empty in src and then become empty lists here, never null.
        /// </summary>
        public SpectrumInformationDataModel(SpectrumInformation src)
        {
            InfoVersion = src.InfoVersion;

            ListMetaInfoModule = new List<ModuleInformationDataModel>();
            if ((src.ListMetaInfoModule?.Count ?? 0) > 0)
            {
                foreach (ModuleInformation moduleInfo in src.ListMetaInfoModule)
                    ListMetaInfoModule.Add(new ModuleInformationDataModel(moduleInfo));
            }

            ListMetaInfoLamp = new List<LampInformationDataModel>();
            if ((src.ListMetaInfoLamp?.Count ?? 0) > 0)
            {
                foreach (LampInformation lampInfo in src.ListMetaInfoLamp)
                    ListMetaInfoLamp.Add(new LampInformationDataModel(lampInfo));
            }

            ListMetaInfoHead = new List<HeadInformationDataModel>();
            if ((src.ListMetaInfoHead?.Count ?? 0) > 0)
            {
                foreach (HeadInformation headInfo in src.ListMetaInfoHead)
                    ListMetaInfoHead.Add(new HeadInformationDataModel(headInfo));
            }

            // Stored as local time: ToLocalTime converts a Utc value, treats an Unspecified one as
            // UTC and leaves a Local one as it is, so the serialized text carries the local
            // offset.
            TimeStamp = src.TimeStamp.ToLocalTime();
            if (src.TimeOfLastInternalReference != null)
                TimeOfLastInternalReference = src.TimeOfLastInternalReference.Value.ToLocalTime();

            if (src.TimeOfLastExternalReference != null)
                TimeOfLastExternalReference = src.TimeOfLastExternalReference.Value.ToLocalTime();

            DeviceTemperature = src.DeviceTemperature;
            DistanceInMm = src.DistanceInMm;

            OperationBehaviour = src.OperationBehaviour;
            ExecutionStep = src.ExecutionStep;
            UnsafeFlags = src.UnsafeFlags;
            InvalidFlags = src.InvalidFlags;

            // The overall state derived from src is ORed with src's own booleans, so the model is
            // marked unsafe or invalid if either source says so. For example, src.IsUnsafe false
            // with unsafeState true gives IsUnsafe true.
            SpectrumInformationExtensions.GetOverallState(src, out bool unsafeState, out bool invalidState);

            // Only the bits inside the NotUnsafeOrInvalidFlags mask are kept here; the rest of the
            // state travels in IsUnsafe and IsInvalid, and ToSpectrumInformation rebuilds the
            // flags from GetOverallState.
            StatusFlags = src.StatusFlags & FlagsExtension.NotUnsafeOrInvalidFlags;
            IsInvalid = src.IsInvalid | invalidState;
            IsUnsafe = src.IsUnsafe | unsafeState;

            ProducingApplication = src.ProducingApplication;
            DeviceType = src.DeviceType;
            DeviceSerial = src.DeviceSerial;
            // The profile passes through LocalizeIfIsEncodedLocalizableText with the invariant
            // culture rather than the culture of the running thread.
            DeviceProfile = src.DeviceProfile.LocalizeIfIsEncodedLocalizableText(CultureInfo.InvariantCulture);
            WhiteCertificateName = src.WhiteCertificateName;
            BlackCertificateName = src.BlackCertificateName;
            RfbCertificateName = src.RfbCertificateName;
            AdditionalCorrectionNameR = src.AdditionalCorrectionNameR;
            AdditionalCorrectionNameT = src.AdditionalCorrectionNameT;

            AdditionalProperties = new List<PropertyDataModel>();
            // Each value is turned into text by PropertyDataModel; a value of a type
            // ConvertValueToString does not handle makes this constructor throw
            // NotSupportedException.
            foreach (Property property in src.AdditionalProperties)
            {
                var p = new PropertyDataModel(property);

                // A NamedByteData property whose name ends in the marker is relabelled as a string
                // while its Value keeps the Base64 text. For example, "Raw_NBD" typed
                // NamedByteData is stored with type System.String, and ToProperty later restores
                // NamedByteData from the suffix. Without the suffix, the NamedByteData type name
                // is kept.
                if (p.Type == typeof(NamedByteData).FullName &&
                    p.Name.EndsWith(MarkerNamedByteData, StringComparison.InvariantCultureIgnoreCase))
                {
                    p.Type = typeof(string).FullName;
                }

                AdditionalProperties.Add(p);
            }

            // Replaces any null AdditionalProperties on the converted modules, which
            // ToSpectrumInformation iterates without null checks.
            EnsureExistantAdditionalProperties();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds a new SpectrumInformation with fresh lists and cloned module arrays, so later
        /// changes to the model's lists or arrays do not reach the result.
        /// </summary>
        public SpectrumInformation ToSpectrumInformation()
        {
            // The model may come from setters or deserialization with null property lists, and the
            // loops below iterate them without null checks.
            EnsureExistantAdditionalProperties();

            // TimeStamp passes through as it is, so its Kind is Local after the converting
            // constructor but Utc after reading from JSON or XML.
            var res = new SpectrumInformation(TimeStamp)
            {
                TimeOfLastInternalReference = TimeOfLastInternalReference,
                TimeOfLastExternalReference = TimeOfLastExternalReference,

                DeviceTemperature = DeviceTemperature,
                DistanceInMm = DistanceInMm,

                OperationBehaviour = OperationBehaviour,
                ExecutionStep = ExecutionStep,
                UnsafeFlags = UnsafeFlags,
                InvalidFlags = InvalidFlags,
            };
            // GetOverallState is computed from the values assigned so far. Its flags are ORed with
            // the stored StatusFlags to restore the bits the constructor masked out, and its
            // booleans are ORed with the stored ones as in the constructor.
            var st = res.GetOverallState(out bool ius, out bool ivs);
            res.StatusFlags = st | StatusFlags;
            res.IsInvalid = IsInvalid | ivs;
            res.IsUnsafe = IsUnsafe | ius;

            res.ProducingApplication = ProducingApplication;
            res.DeviceType = DeviceType;
            res.DeviceSerial = DeviceSerial;
            res.DeviceProfile = DeviceProfile;
            res.WhiteCertificateName = WhiteCertificateName;
            res.BlackCertificateName = BlackCertificateName;
            res.RfbCertificateName = RfbCertificateName;
            res.AdditionalCorrectionNameR = AdditionalCorrectionNameR;
            res.AdditionalCorrectionNameT = AdditionalCorrectionNameT;

            res.ListMetaInfoModule = new List<ModuleInformation>();
            if ((ListMetaInfoModule?.Count ?? 0) > 0)
            {
                foreach (ModuleInformationDataModel moduleInfo in ListMetaInfoModule)
                {
                    var moduleInformation = new ModuleInformation(
                        moduleInfo.Name, 
                        moduleInfo.OrderIndex, 
                        moduleInfo.SpectralRange, 
                        moduleInfo.SpectralType)
                    {
                        SerialNumber = moduleInfo.SerialNumber,

                        GeneralCompensationCertificateName = moduleInfo.GeneralCompensationCertificateName,
                        DirectedStraylightCompensationCertificateName = moduleInfo.DirectedStraylightCompensationCertificateName,
                        SensitivityCompensationCertificateName = moduleInfo.SensitivityCompensationCertificateName,

                        IntegTimeMs = moduleInfo.IntegTimeMs,
                        FlashNumber = moduleInfo.FlashNumber,
                        Average = moduleInfo.Average,

                        ExecutionStep = moduleInfo.ExecutionStep,
                        TemperatureInC = moduleInfo.TemperatureInC,
                        TimeStamp = moduleInfo.TimeStamp,
                        IsUnsafe = moduleInfo.IsUnsafe,
                        IsInvalid = moduleInfo.IsInvalid,

                        ReferenceAverages = (uint[])moduleInfo.ReferenceAverages?.Clone(),
                        ReferenceIntegTimesMs = (double[])moduleInfo.ReferenceIntegTimesMs?.Clone(),

                        CheckWavelengthCurrent = moduleInfo.CheckWavelengthCurrent,
                        CheckWavelengthOrig = moduleInfo.CheckWavelengthOrig,

                        CycleId = moduleInfo.CycleId
                    };

                    // ToProperty returns null for an unknown type name or an unsupported
                    // conversion, and such properties are left out. Malformed value text makes it
                    // throw instead, which aborts the whole conversion.
                    foreach (PropertyDataModel property in moduleInfo.AdditionalProperties)
                    {
                        var p = property.ToProperty();
                        if (p != null)
                            moduleInformation.AdditionalProperties.Add(p);
                    }

                    res.ListMetaInfoModule.Add(moduleInformation);
                }
            }

            // Lamps and heads carry no additional properties; only the listed fields are copied,
            // and a head keeps just its name and serial number.
            res.ListMetaInfoLamp = new List<LampInformation>();
            if ((ListMetaInfoLamp?.Count ?? 0) > 0)
            {
                foreach (LampInformationDataModel lampInfo in ListMetaInfoLamp)
                {
                    var lampInformation = new LampInformation
                    {
                        IsFlash = lampInfo.IsFlash,
                        Name = lampInfo.Name,
                        TimeForFlashInMs = lampInfo.TimeForFlashInMs,
                        TemperatureInC = lampInfo.TemperatureInC,
                        CurrentMa = lampInfo.CurrentMa,
                        VoltageMv = lampInfo.VoltageMv,
                        CurrentLifeTimeHours = lampInfo.CurrentLifeTimeHours,
                        MaximumLifeTimeHours = lampInfo.MaximumLifeTimeHours,
                        SerialNumber = lampInfo.SerialNumber
                    };
                    res.ListMetaInfoLamp.Add(lampInformation);
                }
            }

            res.ListMetaInfoHead = new List<HeadInformation>();
            if ((ListMetaInfoHead?.Count ?? 0) > 0)
            {
                foreach (HeadInformationDataModel headInfo in ListMetaInfoHead)
                {
                    var headInformation = new HeadInformation
                    {
                        Name = headInfo.Name,
                        SerialNumber = headInfo.SerialNumber
                    };
                    res.ListMetaInfoHead.Add(headInformation);
                }
            }

            // Top-level properties follow the same rule as the module ones: entries whose
            // ToProperty gives null are skipped.
            foreach (PropertyDataModel property in AdditionalProperties)
            {
                var p = property.ToProperty();
                if (p != null)
                    res.AdditionalProperties.Add(p);
            }

            return res;
        }
        #endregion

        #region Data contract properties

        /// <summary>
        /// Not a data member itself; it is written and read through TimeStamp_ISO8601 as the
        /// Timestamp member.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        public DateTime? TimeOfLastInternalReference { get; set; }

        public DateTime? TimeOfLastExternalReference { get; set; }

        /// <summary>
        /// Written with millisecond precision, so finer ticks are lost on a round trip. The K
        /// specifier appends "Z" for a Utc value, an offset such as "+01:00" for a Local one and
        /// nothing for Unspecified. Reading treats text without an offset as local and converts
        /// everything to UTC. Unparsable text throws, which fails the whole deserialization.
        /// </summary>
        [DataMember(Name = "Timestamp", Order = 1)]
        private string TimeStamp_ISO8601
        {
            get => TimeStamp.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture);
            set => TimeStamp = DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite);
        }

        /// <summary>
        /// Same format as Timestamp, and a null value is written as a null member. Reading uses
        /// TryParse, so missing or unparsable text becomes null instead of an error. This member
        /// shares Order 10 with InfoVersion, and data contract serializers order such ties by
        /// member name.
        /// </summary>
        [DataMember(Name = "TimeOfLastInternalReference", Order = 10)]
        private string TimeOfLastInternalReference_ISO8601
        {
            get => TimeOfLastInternalReference?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture);
            set => TimeOfLastInternalReference = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite, out DateTime dt) ? dt : (DateTime?)null;
        }

        [DataMember(Name = "TimeOfLastExternalReference", Order = 11)]
        private string TimeOfLastExternalReference_ISO8601
        {
            get => TimeOfLastExternalReference?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture);
            set => TimeOfLastExternalReference = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite, out DateTime dt) ? dt : (DateTime?)null;
        }

        /// <summary>
        /// IsInvalid and IsUnsafe are serialized only through the combined Validity string.
        /// </summary>
        public bool IsInvalid { get; set; }

        public bool IsUnsafe { get; set; }

        /// <summary>
        /// Folds both booleans into one word, with Invalid taking precedence: when both are true
        /// the value is written as "Invalid" and reads back with IsUnsafe false. Reading matches
        /// "Invalid" or "Uncertain" ignoring case, and any other text, including empty or null,
        /// clears both.
        /// </summary>
        [DataMember(Order = 15)]
        private string Validity
        {
            get
            {
                {
                    if (IsInvalid)
                    {
                        return "Invalid";
                    }
                    if (IsUnsafe)
                    {
                        return "Uncertain";
                    }
                }
                return "";
            }
            set
            {
                IsInvalid = string.Compare(value, "Invalid", StringComparison.InvariantCultureIgnoreCase) == 0;
                IsUnsafe = string.Compare(value, "Uncertain", StringComparison.InvariantCultureIgnoreCase) == 0;
            }
        }

        public SpectralOperationBehavior OperationBehaviour { get; set; }

        public ModuleCompensationFlags ExecutionStep { get; set; }

        public SpectralStatusFlags StatusFlags { get; set; }

        public KeyedSpectralStatusFlagCollection UnsafeFlags { get; set; }

        public KeyedSpectralStatusFlagCollection InvalidFlags { get; set; }

        /// <summary>
        /// Flag collections travel as the text BuildValidityInfoLong produces and are rebuilt from
        /// it by ParseValidityInfoLong; a null collection is written as an empty string.
        /// </summary>
        [DataMember(Name = "StatusFlagsUnsafe", Order = 20)]
        private string StatusFlagsUnsafeString
        {
            get => UnsafeFlags?.BuildValidityInfoLong() ?? string.Empty;
            set => UnsafeFlags = KeyedSpectralStatusFlagCollection.ParseValidityInfoLong(value);
        }

        [DataMember(Name = "StatusFlagsInvalid", Order = 21)]
        private string StatusFlagsInvalidString
        {
            get => InvalidFlags?.BuildValidityInfoLong() ?? string.Empty;
            set => InvalidFlags = KeyedSpectralStatusFlagCollection.ParseValidityInfoLong(value);
        }

        /// <summary>
        /// Enum.ToString writes the value's name, comma-separated names for combined bits of a
        /// flags enum, or the number when no name fits. Enum.Parse with ignoreCase accepts each of
        /// these forms and throws on anything else, including null.
        /// </summary>
        [DataMember(Name = "StatusFlags", Order = 20)]
        private string StatusFlagsString
        {
            get => StatusFlags.ToString();
            set => StatusFlags = (SpectralStatusFlags)Enum.Parse(typeof(SpectralStatusFlags), value, true);
        }

        [DataMember(Name = "Behaviour", Order = 50)]
        private string OperationBehaviourString
        {
            // Enum.GetName gives null for a value that is not exactly one named member, so such a
            // value is written as a null member.
            get => Enum.GetName(typeof(SpectralOperationBehavior), OperationBehaviour);
            set => OperationBehaviour = (SpectralOperationBehavior)Enum.Parse(typeof(SpectralOperationBehavior), value, true);
        }

        /// <summary>
        /// Written and read the same way as StatusFlags.
        /// </summary>
        [DataMember(Name = "ExecutionSteps", Order = 55)]
        private string ExecutionStepString
        {
            get => ExecutionStep.ToString();
            set => ExecutionStep = (ModuleCompensationFlags)Enum.Parse(typeof(ModuleCompensationFlags), value, true);
        }

        [DataMember(Name = "InfoVersion", Order = 10)]
        public int InfoVersion { get; set; }

        [DataMember(Order = 12)]
        public string ProducingApplication { get; set; }

        [DataMember(Order = 13)]
        public string DeviceType { get; set; }

        [DataMember(Order = 14)]
        public string DeviceSerial { get; set; }

        [DataMember(Order = 15)]
        public string DeviceProfile { get; set; }

        [DataMember(Order = 520)]
        public string WhiteCertificateName { get; set; }

        [DataMember(Order = 521)]
        public string BlackCertificateName { get; set; }

        [DataMember(Order = 522)]
        public string RfbCertificateName { get; set; }

        [DataMember(Order = 523)]
        public string AdditionalCorrectionNameR { get; set; }

        [DataMember(Order = 524)]
        public string AdditionalCorrectionNameT { get; set; }

        /// <summary>
        /// EmitDefaultValue false leaves the member out when it is null, and a missing member
        /// leaves the property null after reading.
        /// </summary>
        [DataMember(Order = 30, EmitDefaultValue = false)]
        public float? DeviceTemperature { get; set; }

        [DataMember(Order = 35, EmitDefaultValue = false)]
        public int? DistanceInMm { get; set; }

        /// <summary>
        /// The metadata lists are written under shorter member names; a list that is null in the
        /// model is written as null.
        /// </summary>
        [DataMember(Name = "ModuleInformation", Order = 500)]
        public List<ModuleInformationDataModel> ListMetaInfoModule { get; set; }

        [DataMember(Name = "LampInformation", Order = 510)]
        public List<LampInformationDataModel> ListMetaInfoLamp { get; set; }

        [DataMember(Name = "HeadInformation", Order = 520)]
        public List<HeadInformationDataModel> ListMetaInfoHead { get; set; }

        /// <summary>
        /// The private setter still lets the serializers assign the list, and after reading it may
        /// be null until EnsureExistantAdditionalProperties runs.
        /// </summary>
        [DataMember(Name = "AdditionalProperties", Order = 1000)]
        public List<PropertyDataModel> AdditionalProperties { get; private set; }

        #endregion

        #region Json methods

        /// <summary>
        /// Replaces a null top-level property list and a null list on each module with an empty
        /// one; a null module list itself is left null.
        /// </summary>
        private void EnsureExistantAdditionalProperties()
        {
            if (AdditionalProperties == null)
                AdditionalProperties = new List<PropertyDataModel>();

            foreach (ModuleInformationDataModel m in ListMetaInfoModule ?? Enumerable.Empty<ModuleInformationDataModel>())
            {
                if (m.AdditionalProperties == null)
                    m.AdditionalProperties = new List<PropertyDataModel>();
            }
        }

        /// <summary>
        /// The text is encoded as UTF-8 and parsed by FromJsonStream; the temporary stream is
        /// disposed once that returns.
        /// </summary>
        public static SpectrumInformationDataModel FromJson(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return FromJsonStream(stream);
        }

        /// <summary>
        /// Reads from the stream's current position and does not dispose it. A null result is
        /// returned without the list repair.
        /// </summary>
        public static SpectrumInformationDataModel FromJsonStream(Stream stream)
        {
            SpectrumInformationDataModel result = JsonSerializer.ReadObject(stream) as SpectrumInformationDataModel;
            result?.EnsureExistantAdditionalProperties();
            return result;
        }

        /// <summary>
        /// ToArray copies the whole buffer regardless of Position, and the serializer writes UTF-8,
        /// which GetString decodes.
        /// </summary>
        public string ToJson()
        {
            using (var stream = new MemoryStream())
            {
                JsonSerializer.WriteObject(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// The stream is returned positioned at its end, so a caller must reset Position before
        /// reading it and is responsible for disposing it.
        /// </summary>
        public MemoryStream ToJsonStream()
        {
            var stream = new MemoryStream();
            JsonSerializer.WriteObject(stream, this);
            return stream;
        }

        #endregion

        #region Xml methods

        /// <summary>
        /// Same path as FromJson, using the XML serializer.
        /// </summary>
        public static SpectrumInformationDataModel FromXml(string xml)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                return FromXmlStream(stream);
        }

        public static SpectrumInformationDataModel FromXmlStream(Stream stream)
        {
            SpectrumInformationDataModel result = XmlSerializer.ReadObject(stream) as SpectrumInformationDataModel;
            result?.EnsureExistantAdditionalProperties();
            return result;
        }

        /// <summary>
        /// WriteObject on a plain stream writes UTF-8 XML, which is decoded back into a string
        /// here.
        /// </summary>
        public string ToXml()
        {
            using (var stream = new MemoryStream())
            {
                XmlSerializer.WriteObject(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Returned positioned at its end, like ToJsonStream.
        /// </summary>
        public MemoryStream ToXmlStream()
        {
            var stream = new MemoryStream();
            XmlSerializer.WriteObject(stream, this);
            return stream;
        }

        #endregion
    }

    /// <summary>
    /// A Property in serializable form: a name, a full type name and the value as text, which
    /// ConvertValueToString and ConvertValueFromString convert in both directions.
    /// </summary>
    [DataContract]
    public class PropertyDataModel
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Value { get; set; } // Saved/Loaded as String

        public PropertyDataModel()
        {
        }

        /// <summary>
        /// Type is stored as the full name, for example System.Int32 for an int, and ToProperty
        /// resolves it through Factory.GetType. The value must be of a type ConvertValueToString
        /// handles, or this constructor throws NotSupportedException.
        /// </summary>
        public PropertyDataModel(Property src)
        {
            Name = src.Name;
            Type = src.Type.FullName;
            Value = ConvertValueToString(src.Value);
        }

        /// <summary>
        /// Returns null, with a logged warning, when the type name cannot be resolved or the type
        /// has no conversion. Malformed value text throws from the Convert call instead.
        /// </summary>
        public Property ToProperty()
        {
            Type t = Factory.GetType(Type);

            if (t == null)
            {
                Logger.Warning($"Type {Type} is not supported");
                return null;
            }

            // For example, Name "Raw_nbd" with Type System.String is read as NamedByteData from
            // its Base64 Value, undoing the relabelling in SpectrumInformationDataModel's
            // constructor.
            if (t == typeof(string) &&
                Name.EndsWith(SpectrumInformationDataModel.MarkerNamedByteData, StringComparison.InvariantCultureIgnoreCase))
            {
                t = typeof(NamedByteData);
            }

            object v = ConvertValueFromString(t);

            return v == null ? null : new Property(Name, t, v);
        }

        /// <summary>
        /// Each branch must mirror the matching case of ConvertValueToString. For bool and the
        /// numeric types, Convert returns false or 0 on a null Value and throws FormatException or
        /// OverflowException on bad text. float, double and decimal are read with the invariant
        /// culture, so "1.5" means one and a half under any culture.
        /// </summary>
        private object ConvertValueFromString(Type type)
        {
            // Parses the same TimeFormat.Extended format the writer uses, and the result has Kind
            // Local.
            if (type == typeof(DateTime)) // using special format supporting local time
                return DateTime.ParseExact(Value, TimeFormat.Extended.ToFormatString(), CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeLocal);

            if (type == typeof(string))
                return Value ?? "";

            if (type == typeof(bool))
                return Convert.ToBoolean(Value);

            if (type == typeof(byte))
                return Convert.ToByte(Value);

            if (type == typeof(int))
                return Convert.ToInt32(Value);

            if (type == typeof(long))
                return Convert.ToInt64(Value);

            if (type == typeof(uint))
                return Convert.ToUInt32(Value);

            if (type == typeof(ulong))
                return Convert.ToUInt64(Value);

            if (type == typeof(float))
                return Convert.ToSingle(Value, CultureInfo.InvariantCulture);

            if (type == typeof(double))
                return Convert.ToDouble(Value, CultureInfo.InvariantCulture);

            if (type == typeof(decimal))
                return Convert.ToDecimal(Value, CultureInfo.InvariantCulture);

            if (type == typeof(NamedByteData))
                return NamedByteData.FromBase64String(Value);

            Logger.Warning(string.Format("The conversion from string to {0} of property {1} is not supported!", type, Name));
            return null;
        }

        /// <summary>
        /// Any value type not listed reaches the default case and throws NotSupportedException,
        /// which aborts the SpectrumInformationDataModel constructor.
        /// </summary>
        private string ConvertValueToString(object value)
        {
            switch (value)
            {
                case string val:
                    return val;

                case DateTime dtm: // using special format supporting local time
                    // Converted to local time first and written in the format
                    // ConvertValueFromString parses, so a property read back has Kind Local.
                    return dtm.ToLocalTime().ToString(TimeFormat.Extended.ToFormatString(), CultureInfo.InvariantCulture);

                case bool val:  // values are saved/loaded as string - convert to string using invariant culture
                    return Convert.ToString(val);

                case byte val:  // values are saved/loaded as string - convert to string using invariant culture
                    return Convert.ToString(val);

                case int val:  // values are saved/loaded as string - convert to string using invariant culture
                    return Convert.ToString(val);

                case long val:  // values are saved/loaded as string - convert to string using invariant culture
                    return Convert.ToString(val);

                case uint val:  // values are saved/loaded as string - convert to string using invariant culture
                    return Convert.ToString(val);

                case ulong val:  // values are saved/loaded as string - convert to string using invariant culture
                    return Convert.ToString(val);

                case float val:  // values are saved/loaded as string - convert to string using invariant culture
                    return Convert.ToString(val, CultureInfo.InvariantCulture);

                case double val:  // values are saved/loaded as string - convert to string using invariant culture
                    return Convert.ToString(val, CultureInfo.InvariantCulture);

                case decimal val:  // values are saved/loaded as string - convert to string using invariant culture
                    return Convert.ToString(val, CultureInfo.InvariantCulture);

                // Base64 text, read back by NamedByteData.FromBase64String.
                case NamedByteData val:
                    return val.ToBase64String();

                default:
                    throw new NotSupportedException(string.Format("The conversion of {0} to string of property {1} is not supported!",
                                                                    value.GetType(), Name));
            }
        }

    }
}
