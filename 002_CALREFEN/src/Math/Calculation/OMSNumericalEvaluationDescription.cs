/*
 * Extends the numeric description with a fifth-order polynomial in place of linear scaling, plus
 * an input range checked on the raw value before any scaling. Evaluation checks IsEnabled, then
 * the input range, then computes the polynomial and passes the result to the base limit checks.
 * Neither Save nor Load is redefined here, so D2 to D5 and the input range travel only through the
 * XML and data-contract members.
 */
namespace CALREFEN.Math.Calculation
{
    using System;
    using System.Xml.Serialization;

    using CALREFEN.Common.Reflection;

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [ReflectionKnownType(ReflectionScope.Default, typeof(OMSNumericalEvaluationDescription))]
    public class OMSNumericalEvaluationDescription : NumericalEvaluationDescription
    {
        /// <summary>
        /// Coefficient of value squared. D3, D4 and D5 cover the third to fifth powers, while
        /// Offset and Slope supply the constant and linear terms.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [XmlElement("D2")]
        public double D2 { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("D3")]
        public double D3 { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("D4")]
        public double D4 { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("D5")]
        public double D5 { get; set; }

        /// <summary>
        /// Bounds on the raw input: a value outside them is reported as NotEvaluated and is not
        /// scaled. Evaluate does not read FilterOutsideInputRange.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [XmlElement("InputRangeMin")]
        public double InputRangeMin { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("InputRangeMax")]
        public double InputRangeMax { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("FilterOutsideInputRange")]
        public bool FilterOutsideInputRange { get; set; }

        /// <summary>
        /// The base constructor has already dispatched to this Reset override, so this call runs it
        /// a second time with the same result.
        /// </summary>
        public OMSNumericalEvaluationDescription() => this.Reset();

        /// <summary>
        /// Unlike the base test, this also requires IsEnabled to be true, all four extra
        /// coefficients to be zero and the input range to be unset.
        /// </summary>
        [XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public override bool IsDefault => (base.IsDefault && this.IsEnabled && this.D2 == 0 && this.D3 == 0 && this.D4 == 0 && this.D5 == 0) && double.IsNaN(this.InputRangeMin) && double.IsNaN(this.InputRangeMax) && !this.FilterOutsideInputRange;
        public override void Reset()
        {
            base.Reset();
            this.IsEnabled = true;
            this.D2 = 0;
            this.D3 = 0;
            this.D4 = 0;
            this.D5 = 0;
            this.InputRangeMin = double.NaN;
            this.InputRangeMax = double.NaN;
            this.FilterOutsideInputRange = false;
        }

        public override EvaluationDescription Clone()
        {
            OMSNumericalEvaluationDescription description = new OMSNumericalEvaluationDescription()
            {
                IsEnabled = this.IsEnabled,
                Offset = this.Offset,
                Slope = this.Slope,
                D2 = this.D2,
                D3 = this.D3,
                D4 = this.D4,
                D5 = this.D5,
                EvaluationRangeMin = this.EvaluationRangeMin,
                EvaluationRangeMax = this.EvaluationRangeMax,
                FilterOutsideEvaluationRange = this.FilterOutsideEvaluationRange,
                InputRangeMin = this.InputRangeMin,
                InputRangeMax = this.InputRangeMax,
                FilterOutsideInputRange = this.FilterOutsideInputRange,
                NominalValue = this.NominalValue,
                MaxWarningValue = this.MaxWarningValue,
                MinWarningValue = this.MinWarningValue,
                MaxErrorValue = this.MaxErrorValue,
                MinErrorValue = this.MinErrorValue
            };
            return description;
        }

        /// <summary>
        /// A default of NotEvaluated bypasses every limit check, even for a value far outside the
        /// error limits. Any other default goes through the base checks.
        /// </summary>
        public override CALREFEN.Common.Constants.ToleranceLevel Evaluate(double value, CALREFEN.Common.Constants.ToleranceLevel defaulToleranceLevel)
        {
            if (defaulToleranceLevel == CALREFEN.Common.Constants.ToleranceLevel.NotEvaluated)
            {
                return CALREFEN.Common.Constants.ToleranceLevel.NotEvaluated;
            }
            return base.Evaluate(value, defaulToleranceLevel);
        }

        public override CALREFEN.Common.Constants.ToleranceLevel Evaluate(double value, CALREFEN.Common.Constants.ToleranceLevel defaulToleranceLevel, out double newValue)
        {
            if (!this.IsEnabled)
            {
                newValue = value;
                return CALREFEN.Common.Constants.ToleranceLevel.NotEvaluatedDisabled;
            }
            // && binds tighter than ||, so this reads (min set and value below it) or (max set and
            // value above it). The bounds themselves are inside the range, and newValue keeps the
            // raw input.
            if (!this.InputRangeMin.Equals(double.NaN) && value < this.InputRangeMin ||
                !this.InputRangeMax.Equals(double.NaN) && value > this.InputRangeMax)
            {
                newValue = value;
                return CALREFEN.Common.Constants.ToleranceLevel.NotEvaluated;
            }
            // Neutral fallbacks, so a NaN coefficient drops its term instead of turning the result
            // into NaN.
            double offset = 0;
            double slope = 1;
            double d2 = 0;
            double d3 = 0;
            double d4 = 0;
            double d5 = 0;
            if (!this.Offset.Equals(double.NaN))
            {
                offset = this.Offset;
            }
            if (!this.Slope.Equals(double.NaN))
            {
                slope = this.Slope;
            }
            if (!this.D2.Equals(double.NaN))
            {
                d2 = this.D2;
            }
            if (!this.D3.Equals(double.NaN))
            {
                d3 = this.D3;
            }
            if (!this.D4.Equals(double.NaN))
            {
                d4 = this.D4;
            }
            if (!this.D5.Equals(double.NaN))
            {
                d5 = this.D5;
            }
            // Example: value 2, Offset 1, Slope 3, D2 0.5 and the other coefficients 0 give 1 + 6
            // + 0.5·4 = 9.
            value = offset + value * slope + System.Math.Pow(value, 2) * d2 + System.Math.Pow(value, 3) * d3 + System.Math.Pow(value, 4) * d4 + System.Math.Pow(value, 5) * d5;
            newValue = value;
            // A virtual call, so the NotEvaluated bypass in the override above still applies to
            // the scaled value.
            return this.Evaluate(value, defaulToleranceLevel);
        }

        /// <summary>
        /// Same text as the base version, with the enabled flag added.
        /// </summary>
        public override string ToString() => $"[{this.GetType().Name}] {{ Default = {this.IsDefault}, Enabled = {this.IsEnabled}, Limits = ({this.MinErrorValue}; {this.MinWarningValue}; {this.NominalValue}; {this.MaxWarningValue}; {this.MaxErrorValue}) }}";
    }
}
