/*
 * Holds linear scaling and scalar tolerance limits for a numeric result and grades a value against
 * them. NaN marks an unset limit or range bound, while Offset 0 and Slope 1 are the neutral
 * scaling set by Reset. The out-parameter Evaluate scales the raw value and then calls the virtual
 * two-argument Evaluate, so a subclass override of either overload changes the result. Extend
 * merges unset values from another description. Save always writes version 2, and Load also reads
 * the shorter version 1 layout.
 */
namespace CALREFEN.Math.Calculation
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    using CALREFEN.Common.Reflection;

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class NumericalEvaluationDescription : EvaluationDescription
    {
        /// <summary>
        /// Save writes this number. Load still accepts 1, which lacks the evaluation range fields.
        /// </summary>
        public const uint BinaryFileVersion = 2;
        /// <summary>
        /// Reset is virtual, so in a subclass this call already reaches the subclass override
        /// before the subclass constructor body runs.
        /// </summary>
        public NumericalEvaluationDescription() => this.Reset();

        [System.Runtime.Serialization.DataMember]
        [XmlElement("Offset")]
        public double Offset { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("Slope")]
        public double Slope { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("NominalValue")]
        public double NominalValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("EvaluationRangeMin")]
        public double EvaluationRangeMin { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("EvaluationRangeMax")]
        public double EvaluationRangeMax { get; set; }

        /// <summary>
        /// Neither Evaluate overload reads this flag or the evaluation range bounds.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [XmlElement("FilterOutsideEvaluationRange")]
        public bool FilterOutsideEvaluationRange { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MaxWarningValue")]
        public double MaxWarningValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MinWarningValue")]
        public double MinWarningValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MaxErrorValue")]
        public double MaxErrorValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MinErrorValue")]
        public double MinErrorValue { get; set; }
        
        /// <summary>
        /// Matches the state Reset leaves, except that IsEnabled is not part of the test.
        /// </summary>
        [XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public override bool IsDefault => this.Offset == 0 && this.Slope == 1 && double.IsNaN(this.EvaluationRangeMin) && double.IsNaN(this.EvaluationRangeMax) && !this.FilterOutsideEvaluationRange && double.IsNaN(this.NominalValue) && double.IsNaN(this.MaxWarningValue) && double.IsNaN(this.MinWarningValue) && double.IsNaN(this.MaxErrorValue) && double.IsNaN(this.MinErrorValue);

        /// <summary>
        /// True once any of the five limits is set. Scaling and the evaluation range do not count.
        /// </summary>
        [XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public bool IsAnyLimitDefined => !double.IsNaN(this.NominalValue) || !double.IsNaN(this.MaxWarningValue) || !double.IsNaN(this.MinWarningValue) || !double.IsNaN(this.MaxErrorValue) || !double.IsNaN(this.MinErrorValue);

        public override void Reset()
        {
            this.Offset = 0;
            this.Slope = 1;
            this.EvaluationRangeMin = double.NaN;
            this.EvaluationRangeMax = double.NaN;
            this.FilterOutsideEvaluationRange = false;
            // IsEnabled is inherited, and Reset turns it back on together with the neutral
            // scaling.
            this.IsEnabled = true;
            this.NominalValue = double.NaN;
            this.MaxWarningValue = double.NaN;
            this.MinWarningValue = double.NaN;
            this.MaxErrorValue = double.NaN;
            this.MinErrorValue = double.NaN;
        }

        public override EvaluationDescription Clone()
        {
            NumericalEvaluationDescription description = new NumericalEvaluationDescription
            {
                IsEnabled = this.IsEnabled,
                Offset = this.Offset,
                Slope = this.Slope,
                EvaluationRangeMin = this.EvaluationRangeMin,
                EvaluationRangeMax = this.EvaluationRangeMax,
                FilterOutsideEvaluationRange = this.FilterOutsideEvaluationRange,
                NominalValue = this.NominalValue,
                MaxWarningValue = this.MaxWarningValue,
                MinWarningValue = this.MinWarningValue,
                MaxErrorValue = this.MaxErrorValue,
                MinErrorValue = this.MinErrorValue
            };
            return description;
        }
        /// <summary>
        /// Each case builds a fresh, already reset instance and reads only the fields its layout
        /// holds, in initializer order. For version 1 the evaluation range stays NaN and the filter
        /// flag stays false. Any other version throws after the four version bytes.
        /// </summary>
        public static NumericalEvaluationDescription Load(BinaryReader reader)
        {
            uint version = reader.ReadUInt32();
            switch (version)
            {
                case 1:
                    return new NumericalEvaluationDescription
                    {
                        Offset = reader.ReadDouble(),
                        Slope = reader.ReadDouble(),
                        NominalValue = reader.ReadDouble(),
                        MaxWarningValue = reader.ReadDouble(),
                        MinWarningValue = reader.ReadDouble(),
                        MaxErrorValue = reader.ReadDouble(),
                        MinErrorValue = reader.ReadDouble()
                    };
                case 2:
                    return new NumericalEvaluationDescription
                    {
                        Offset = reader.ReadDouble(),
                        Slope = reader.ReadDouble(),
                        EvaluationRangeMin = reader.ReadDouble(),
                        EvaluationRangeMax = reader.ReadDouble(),
                        FilterOutsideEvaluationRange = reader.ReadBoolean(),
                        NominalValue = reader.ReadDouble(),
                        MaxWarningValue = reader.ReadDouble(),
                        MinWarningValue = reader.ReadDouble(),
                        MaxErrorValue = reader.ReadDouble(),
                        MinErrorValue = reader.ReadDouble()
                    };
            }
            throw new InvalidDataException("Unsupported BinaryFileVersion of NumericalEvaluationDescription.");
        }
        public override void Save(BinaryWriter writer)
        {
            // The order here must match case 2 of Load, including the one-byte bool that
            // BinaryWriter writes between the range bounds and the nominal value.
            writer.Write(BinaryFileVersion);
            writer.Write(this.Offset);
            writer.Write(this.Slope);
            writer.Write(this.EvaluationRangeMin);
            writer.Write(this.EvaluationRangeMax);
            writer.Write(this.FilterOutsideEvaluationRange);
            writer.Write(this.NominalValue);
            writer.Write(this.MaxWarningValue);
            writer.Write(this.MinWarningValue);
            writer.Write(this.MaxErrorValue);
            writer.Write(this.MinErrorValue);
        }
        /// <summary>
        /// Copies in from the other description only what this one leaves unset: NaN limits and
        /// range bounds, Offset still 0 and Slope still 1. Values already set here win. A Slope
        /// deliberately set to 1 counts as unset, so this Slope 1 with other Slope 2 ends as 2. The
        /// filter flag and IsEnabled are not merged.
        /// </summary>
        public void Extend(NumericalEvaluationDescription description)
        {
            if (double.IsNaN(this.NominalValue))
                this.NominalValue = description.NominalValue;
            if (double.IsNaN(this.MaxErrorValue))
                this.MaxErrorValue = description.MaxErrorValue;
            if (double.IsNaN(this.MinErrorValue))
                this.MinErrorValue = description.MinErrorValue;
            if (double.IsNaN(this.MaxWarningValue))
                this.MaxWarningValue = description.MaxWarningValue;
            if (double.IsNaN(this.MinWarningValue))
                this.MinWarningValue = description.MinWarningValue;
            if (double.IsNaN(this.MinWarningValue))
                this.MinWarningValue = description.MinWarningValue;
            if (this.Offset == 0)
                this.Offset = description.Offset;
            if (this.Slope == 1)
                this.Slope = description.Slope;
            if (double.IsNaN(this.EvaluationRangeMin))
                this.EvaluationRangeMin = description.EvaluationRangeMin;
            if (double.IsNaN(this.EvaluationRangeMax))
                this.EvaluationRangeMax = description.EvaluationRangeMax;
        }

        /// <summary>
        /// Limits are checked in the order max error, min error, max warning, min warning, and the
        /// first one crossed decides. Comparisons are strict and unset limits are skipped. Example:
        /// MaxError 10, MaxWarning 8 and value 9 give Warning; value 10 also gives Warning, not
        /// Error.
        /// </summary>
        public virtual CALREFEN.Common.Constants.ToleranceLevel Evaluate(double value, CALREFEN.Common.Constants.ToleranceLevel defaulToleranceLevel = CALREFEN.Common.Constants.ToleranceLevel.Pass)
        {
            if (!this.MaxErrorValue.Equals(double.NaN) && value > this.MaxErrorValue)
            {
                return CALREFEN.Common.Constants.ToleranceLevel.Error;
            }
            if (!this.MinErrorValue.Equals(double.NaN) && value < this.MinErrorValue)
            {
                return CALREFEN.Common.Constants.ToleranceLevel.Error;
            }
            if (!this.MaxWarningValue.Equals(double.NaN) && value > this.MaxWarningValue)
            {
                return CALREFEN.Common.Constants.ToleranceLevel.Warning;
            }
            if (!this.MinWarningValue.Equals(double.NaN) && value < this.MinWarningValue)
            {
                return CALREFEN.Common.Constants.ToleranceLevel.Warning;
            }
            // Inside all limits, the caller's default is returned while no nominal is set; only a
            // set nominal turns that into Pass.
            if (this.NominalValue.Equals(double.NaN))
            {
                return defaulToleranceLevel;
            }
            return CALREFEN.Common.Constants.ToleranceLevel.Pass;
        }

        /// <summary>
        /// Applies the slope first, then the offset: value 2, Slope 3 and Offset 1 give 2·3+1 = 7,
        /// which goes out in newValue and is then graded. A NaN slope or offset is skipped rather
        /// than making the value NaN. The final call is virtual, so a subclass override of the
        /// two-argument overload applies.
        /// </summary>
        public virtual CALREFEN.Common.Constants.ToleranceLevel Evaluate(double value, CALREFEN.Common.Constants.ToleranceLevel defaulToleranceLevel, out double newValue)
        {
            if (!this.Slope.Equals(double.NaN))
            {
                value *= this.Slope;
            }
            if (!this.Offset.Equals(double.NaN))
            {
                value += this.Offset;
            }
            newValue = value;
            return this.Evaluate(value, defaulToleranceLevel);
        }

        /// <summary>
        /// Lists the limits from low to high (min error, min warning, nominal, max warning, max
        /// error), with NaN shown for unset ones.
        /// </summary>
        public override string ToString() => $"[{this.GetType().Name}] {{ Default = {this.IsDefault}, Limits = ({this.MinErrorValue}; {this.MinWarningValue}; {this.NominalValue}; {this.MaxWarningValue}; {this.MaxErrorValue}) }}";
    }
}
