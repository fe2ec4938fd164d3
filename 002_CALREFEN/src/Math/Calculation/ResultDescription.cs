/*
 * Identifies and labels one calculation result: its IDs, labels, unit, type, input IDs and
 * optional type-specific extended info. It supports data-contract and XML serialization, and it
 * also has its own versioned binary format. Save always writes the newest version, and Load
 * accepts every earlier one. Value equality and hashing cover the identity and label fields. The
 * localization helpers build display names from CalculationName, ResultCategory and the custom or
 * plain label, translating any part that is encoded localizable text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;

namespace CALREFEN.Math.Calculation
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(ConstantResultDescription))]
    [XmlInclude(typeof(ConstantResultDescription))]
    public class ResultDescription : ICloneable<ResultDescription>, IEquatable<ResultDescription>
    {
        /// <summary>
        /// Save writes this number first and Load chooses the layout from it. A new field needs
        /// this value raised together with a new Load case.
        /// </summary>
        public const uint BinaryFileVersion = 5;

        /// <summary>
        /// Inputs is left null here. Load relies on this for versions 1 to 3, which therefore give
        /// Inputs null rather than an empty list.
        /// </summary>
        public ResultDescription()
        {
            UnitLabel = string.Empty;
            ResultType = ResultType.Unknown;
        }

        public ResultDescription(Guid resultID, string resultLabel, string resultCategory, string calculationName)
            : this(resultID, Guid.Empty, resultLabel, resultCategory, calculationName)
        {
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one starts Inputs as an empty list.
        /// </summary>
        public ResultDescription(Guid resultID, Guid trendID, string resultLabel, string resultCategory, string calculationName)
        {
            this.ResultID = resultID;
            this.TrendID = trendID;
            this.ResultLabel = resultLabel;
            this.ResultCategory = resultCategory;
            this.CalculationName = calculationName;
            this.UnitLabel = string.Empty;
            this.ResultType = ResultType.Unknown;
            this.Inputs = new List<Guid>();
        }

        [DataMember(Name = "ResultID")]
        [XmlAttribute("ResultID")]
        public Guid ResultID { get; set; }

        /// <summary>
        /// XML serialization skips this property and the binary format does not store it. Only
        /// data-contract serialization and Clone keep it.
        /// </summary>
        [DataMember(Name = "GlobalResultId")]
        [XmlIgnore]
        public Guid GlobalResultId { get; set; }

        /// <summary>
        /// The binary format does not store TrendID, so descriptions read by Load have Guid.Empty.
        /// </summary>
        [DataMember(Name = "TrendID")]
        [XmlAttribute("TrendID")]
        public Guid TrendID { get; set; }

        [DataMember(Name = "ResultLabel")]
        [XmlAttribute("ResultLabel")]
        public string ResultLabel { get; set; }

        [DataMember(Name = "ResultCategory")]
        [XmlAttribute("ResultCategory")]
        public string ResultCategory { get; set; }

        [DataMember(Name = "CalculationName")]
        [XmlAttribute("CalculationName")]
        public string CalculationName { get; set; }

        [DataMember(Name = "CustomLabel")]
        [XmlAttribute("CustomLabel")]
        public string CustomLabel { get; set; }

        [DataMember(Name = "UnitLabel")]
        [XmlElement("UnitLabel")]
        public string UnitLabel { get; set; }

        [DataMember(Name = "ResultSourceType")]
        [XmlElement("ResultSourceType")]
        public ResultSourceType ResultSourceType { get; set; }
        
        [DataMember(Name = "ResultType")]
        [XmlElement("ResultType")]
        public ResultType ResultType { get; set; }

        [DataMember(Name = "ResultTypeExtendedInfo")]
        [XmlElement("ResultTypeExtendedInfo")]
        public ResultTypeExtendedInfoBase ResultTypeExtendedInfo { get; set; }

        [DataMember(Name = "Inputs")]
        [XmlElement("Inputs")]
        public List<Guid> Inputs { get; set; }

        public string GetResultName()
        {
            // Example: CustomLabel "   " counts as unset, so ResultLabel is returned; CustomLabel
            // "Mean" wins over any ResultLabel.
            return string.IsNullOrWhiteSpace(this.CustomLabel) ? this.ResultLabel : this.CustomLabel;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The runtime types must match exactly, so through this overload a
            // ConstantResultDescription is never equal to a plain ResultDescription.
            if (obj.GetType() != this.GetType())
                return false;
            return this.Equals((ResultDescription)obj);
        }

        public bool Equals(ResultDescription other)
        {
            if (other == null)
                return false;
            // GlobalResultId, Inputs, ResultSourceType and ResultTypeExtendedInfo play no part in
            // equality.
            return ReferenceEquals(this, other) ||
                   (this.ResultID.Equals(other.ResultID) &&
                    this.TrendID.Equals(other.TrendID) &&
                    this.ResultType == other.ResultType &&
                    string.Equals(this.ResultLabel, other.ResultLabel) &&
                    string.Equals(this.ResultCategory, other.ResultCategory) &&
                    string.Equals(this.CalculationName, other.CalculationName) &&
                    string.Equals(this.UnitLabel, other.UnitLabel) &&
                    string.Equals(this.CustomLabel, other.CustomLabel));
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing. CustomLabel is left out of the hash, which still
            // keeps equal objects with equal hashes.
            unchecked
            {
                var hashCode = this.ResultID.GetHashCode();
                hashCode = (hashCode * 397) ^ this.TrendID.GetHashCode();
                hashCode = (hashCode * 397) ^ (this.ResultLabel?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (this.ResultCategory?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (this.CalculationName?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (this.UnitLabel?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (int)this.ResultType;
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}) [{2}-{3}]",
                new LazyLocalizationString(this.GetResultName()),
                new LazyLocalizationString(this.ResultCategory),
                this.ResultID,
                new LazyLocalizationString(this.CalculationName));
        }

        public static ResultDescription Load(BinaryReader reader)
        {
            // The first four bytes match the uint version that Save writes.
            var version = reader.ReadUInt32();
            switch (version)
            {
                case 1:
                    // Version 1 stored only ID and labels. UnitLabel stays empty and ResultType
                    // stays Unknown from the parameterless constructor.
                    return new ResultDescription
                    {
                        ResultID = new Guid(reader.ReadBytes(16)),
                        ResultLabel = reader.ReadString(),
                        ResultCategory = reader.ReadString(),
                        CalculationName = reader.ReadString()
                    };
                case 2:
                    return new ResultDescription
                    {
                        ResultID = new Guid(reader.ReadBytes(16)),
                        ResultLabel = reader.ReadString(),
                        ResultCategory = reader.ReadString(),
                        CalculationName = reader.ReadString(),
                        UnitLabel = reader.ReadString(),
                        ResultType = (ResultType)reader.ReadInt32()
                    };
                // Each newer version adds fields after the previous layout. Version 3 adds
                // CustomLabel after the ResultType integer.
                case 3:
                    return new ResultDescription
                    {
                        ResultID = new Guid(reader.ReadBytes(16)),
                        ResultLabel = reader.ReadString(),
                        ResultCategory = reader.ReadString(),
                        CalculationName = reader.ReadString(),
                        UnitLabel = reader.ReadString(),
                        ResultType = (ResultType)reader.ReadInt32(),
                        CustomLabel = reader.ReadString()
                    };
                case 4:
                    return new ResultDescription
                    {
                        ResultID = new Guid(reader.ReadBytes(16)),
                        ResultLabel = reader.ReadString(),
                        ResultCategory = reader.ReadString(),
                        CalculationName = reader.ReadString(),
                        UnitLabel = reader.ReadString(),
                        ResultType = (ResultType)reader.ReadInt32(),
                        CustomLabel = reader.ReadString(),
                        Inputs = ReadInputs(reader)
                    };
                // This case must read fields in exactly the order Save writes them.
                case 5:
                    return new ResultDescription
                    {
                        ResultID = new Guid(reader.ReadBytes(16)),
                        ResultLabel = reader.ReadString(),
                        ResultCategory = reader.ReadString(),
                        CalculationName = reader.ReadString(),
                        UnitLabel = reader.ReadString(),
                        ResultType = (ResultType)reader.ReadInt32(),
                        CustomLabel = reader.ReadString(),
                        Inputs = ReadInputs(reader),
                        ResultTypeExtendedInfo = ReadResultTypeExtendedInfo(reader)
                    };
                default:
                    // Any version above 5, or a 0, stops the read with InvalidDataException.
                    throw new InvalidDataException("Unsupported BinaryFileVersion of ResultDescription.");
            }
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(BinaryFileVersion); //Save version number
            writer.Write(this.ResultID.ToByteArray());
            // Null strings are written as empty ones, so after a round trip a null label comes
            // back as "".
            writer.Write(this.ResultLabel ?? string.Empty);
            writer.Write(this.ResultCategory ?? string.Empty);
            writer.Write(this.CalculationName ?? string.Empty);
            writer.Write(this.UnitLabel ?? string.Empty);
            writer.Write(Convert.ToInt32(this.ResultType));
            writer.Write(this.CustomLabel ?? string.Empty);
            this.SaveInputs(writer);
            this.SaveResultTypeExtendedInfo(writer);
        }

        private void SaveInputs(BinaryWriter writer)
        {
            if (this.Inputs == null)
            {
                // A count of -1 marks a null list, while 0 marks an empty one, and ReadInputs
                // keeps the two apart.
                writer.Write(-1); //Note: Just writes -1 if we do not have inputs.
                return;
            }
            writer.Write(this.Inputs.Count);
            foreach (var id in this.Inputs)
                writer.Write(id.ToString());
        }

        private static List<Guid> ReadInputs(BinaryReader reader)
        {
            var numberOfInputs = reader.ReadInt32();
            if (numberOfInputs == -1)
                return null;
            var inputs = new List<Guid>();
            for (var x = 0; x < numberOfInputs; x++)
                inputs.Add(new Guid(reader.ReadString()));
            return inputs;
        }

        private void SaveResultTypeExtendedInfo(BinaryWriter writer)
        {
            // A boolean is written first so the reader knows whether any extended info follows.
            writer.Write(this.ResultTypeExtendedInfo != null);
            if (this.ResultTypeExtendedInfo == null) 
                return;
            //NOTE: Must also save the resulttype as we need it to read the extended info back properly.
            writer.Write((int)this.ResultType);
            // The payload format belongs to the concrete extended-info class and must match its
            // Load.
            this.ResultTypeExtendedInfo.Save(writer);
        }

        private static ResultTypeExtendedInfoBase ReadResultTypeExtendedInfo(BinaryReader reader)
        {
            // False means nothing more was written for this field.
            if (!reader.ReadBoolean()) 
                return null;
            var resultType = (ResultType) reader.ReadInt32();
            // Only Double and Complex have a loader; any other stored type falls through to the
            // exception below.
            switch (resultType)
            {
                case ResultType.Double:
                    return ResultTypeScalarExtendedInfo.Load(reader);
                case ResultType.Complex:
                    return ResultTypeComplexExtendedInfo.Load(reader);
            }

            throw new InvalidDataException(string.Format("Unsupported ResultType '{0}' for ExtendedResultTypeInfo.", resultType));
        }

        public virtual ResultDescription Clone()
        {
            return new ResultDescription(ResultID, TrendID, ResultLabel, ResultCategory, CalculationName)
            {
                GlobalResultId = this.GlobalResultId,
                UnitLabel = UnitLabel,
                ResultType = ResultType,
                CustomLabel = CustomLabel,
                Inputs = this.Inputs == null ? new List<Guid>() : new List<Guid>(Inputs),
                ResultTypeExtendedInfo = ResultTypeExtendedInfo?.Clone(),
                ResultSourceType = this.ResultSourceType,
            };
        }

        Object ICloneable.Clone()
        {
            return this.Clone();
        }

        public string GetLocalizedResultName(CultureInfo ci)
        {
            var unlocalizedName = this.GetResultName();
            // Plain text is returned unchanged; only encoded localizable text is translated into
            // ci.
            return !unlocalizedName.IsEncodedLocalizableText() ? unlocalizedName : unlocalizedName.LocalizeSpecific(ci);
        }

        public string GetLocalizedQualifiedName(CultureInfo ci, string separator = " / ")
        {
            var l = new List<string>();

            // Empty parts are left out along with their separators. Example: CalculationName
            // "Color", no category and name "L" give "Color / L".
            if (!string.IsNullOrEmpty(CalculationName))
                l.Add(CalculationName.IsEncodedLocalizableText() ? CalculationName.LocalizeSpecific(ci) : CalculationName);

            if (!string.IsNullOrEmpty(ResultCategory))
                l.Add(ResultCategory.IsEncodedLocalizableText() ? ResultCategory.LocalizeSpecific(ci) : ResultCategory);

            l.Add(GetLocalizedResultName(ci));

            return string.Join(separator, l);
        }

        public string GetLocalizedQualifiedNameWithoutCategory(CultureInfo ci, string separator = " / ")
        {
            var l = new List<string>();
            if (!string.IsNullOrEmpty(CalculationName))
                l.Add(CalculationName.IsEncodedLocalizableText() ? CalculationName.LocalizeSpecific(ci) : CalculationName);
            // The same as the qualified name, except that ResultCategory is never included.
            l.Add(GetLocalizedResultName(ci));
            return string.Join(separator, l);
        }

        /// <summary>
        /// Returns a <see cref="LazyLocalizationString"/> which is the qualified result name.
        /// </summary>
        /// <param name="separator"></param>
        /// <returns></returns>
        public LazyLocalizationString GetLocalizableQualifiedName(string separator = " / ")
        {
            const string encodedFirst = "{0}";
            const string encodedSecond = "{1}";
            const string encodedThird = "{2}";
            // The separator is placed inside the format pattern between the placeholders. Example:
            // both parts set with " / " give "{0} / {1} / {2}", filled with calculation, category
            // and name.
            if (!string.IsNullOrEmpty(CalculationName) && !string.IsNullOrEmpty(ResultCategory))
                return
                    new LazyLocalizationString(new LocalizableText(false, encodedFirst + separator + encodedSecond + separator + encodedThird, 
                        new object[] { CalculationName, ResultCategory, GetResultName() }));
            if (!string.IsNullOrEmpty(CalculationName))
                return new LazyLocalizationString(new LocalizableText(false, encodedFirst + separator + encodedSecond,
                        new object[] { CalculationName, GetResultName() }));
            if (!string.IsNullOrEmpty(ResultCategory))
                return
                    new LazyLocalizationString(new LocalizableText(false, encodedFirst + separator + encodedSecond,
                        new object[] { ResultCategory, GetResultName() }));
            // With neither part set, only the custom or plain label is returned.
            return new LazyLocalizationString(this.GetResultName());
        }

        /// <summary>
        /// Localizes this calculation name.
        /// </summary>
        /// <param name="ci"></param>
        public string GetLocalizedCalculationName(CultureInfo ci)
        {
            var unlocalizedName = this.CalculationName;
            // Text that is not encoded for localization, for example a plain name, is returned as
            // it is.
            if (!unlocalizedName.IsEncodedLocalizableText())
                return unlocalizedName;
            return unlocalizedName.LocalizeSpecific(ci);
        }
    }
}
