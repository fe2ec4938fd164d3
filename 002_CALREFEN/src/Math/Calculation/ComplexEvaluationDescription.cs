/*
 * Holds tolerance limits for a complex-valued result and grades a measured complex number against
 * them. Each of the five limits (nominal, min and max warning, min and max error) is stored as
 * four doubles: real, imaginary, magnitude, and phase in degrees. NaN means unset, and the
 * constructor's Reset starts every value as NaN. The AsComplex properties choose the rectangular
 * or polar form of a limit, while EvaluatePolar reads only the magnitude and phase fields and
 * checks errors before warnings. Save and Load share one binary layout: a version number followed
 * by the twenty doubles in a fixed order.
 */
namespace CALREFEN.Math.Calculation
{
    using System;
    using System.IO;
    using System.Numerics;
    using System.Xml.Serialization;

    using CALREFEN.Common.Constants;
    using CALREFEN.Common.Extensions;

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ComplexEvaluationDescription : EvaluationDescription
    {
        /// <summary>
        /// Save writes this value first, and Load throws for any other value, so a stream stamped
        /// with a different number cannot be read back.
        /// </summary>
        public const uint BinaryFileVersion = 1;
        /// <summary>
        /// Reset sets every limit to NaN, so a newly built instance reports IsDefault as true.
        /// </summary>
        public ComplexEvaluationDescription() => this.Reset();

        /// <summary>
        /// Real and imaginary form the rectangular nominal. Magnitude and phase form the polar
        /// nominal, which NominalAsComplex uses when either rectangular part is NaN and which
        /// EvaluatePolar always uses.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [XmlElement("NominalRealValue")]
        public double NominalRealValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("NominalImaginaryValue")]
        public double NominalImaginaryValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("NominalMagnitudeValue")]
        public double NominalMagnitudeValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("NominalPhaseValue")]
        public double NominalPhaseValue { get; set; }

        /// <summary>
        /// Prefers the rectangular pair and falls back to polar when either part is NaN, converting
        /// degrees to radians. Example: real NaN, magnitude 2 and phase 90 give about (0, 2). If
        /// the polar pair is NaN as well, the result carries NaN.
        /// </summary>
        [XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public Complex NominalAsComplex => double.IsNaN(this.NominalRealValue) || double.IsNaN(this.NominalImaginaryValue)
                    ? Complex.FromPolarCoordinates(this.NominalMagnitudeValue, this.NominalPhaseValue * System.Math.PI / 180.0)
                    : new Complex(this.NominalRealValue, this.NominalImaginaryValue);

        /// <summary>
        /// Lower warning limit, combined by MinWarningAsComplex the same way as the nominal.
        /// EvaluatePolar uses its magnitude as a lower bound and its phase as the start of the
        /// warning phase window.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [XmlElement("MinWarningRealValue")]
        public double MinWarningRealValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MinWarningImaginaryValue")]
        public double MinWarningImaginaryValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MinWarningMagnitudeValue")]
        public double MinWarningMagnitudeValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MinWarningPhaseValue")]
        public double MinWarningPhaseValue { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [XmlIgnore]
        public Complex MinWarningAsComplex => double.IsNaN(this.MinWarningRealValue) || double.IsNaN(this.MinWarningImaginaryValue)
                    ? Complex.FromPolarCoordinates(this.MinWarningMagnitudeValue, this.MinWarningPhaseValue * System.Math.PI / 180.0)
                    : new Complex(this.MinWarningRealValue, this.MinWarningImaginaryValue);

        /// <summary>
        /// Upper warning limit: its magnitude is an upper bound and its phase closes the warning
        /// phase window in EvaluatePolar.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [XmlElement("MaxWarningRealValue")]
        public double MaxWarningRealValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MaxWarningImaginaryValue")]
        public double MaxWarningImaginaryValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MaxWarningMagnitudeValue")]
        public double MaxWarningMagnitudeValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MaxWarningPhaseValue")]
        public double MaxWarningPhaseValue { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [XmlIgnore]
        public Complex MaxWarningAsComplex => double.IsNaN(this.MaxWarningRealValue) || double.IsNaN(this.MaxWarningImaginaryValue)
                    ? Complex.FromPolarCoordinates(this.MaxWarningMagnitudeValue, this.MaxWarningPhaseValue * System.Math.PI / 180.0)
                    : new Complex(this.MaxWarningRealValue, this.MaxWarningImaginaryValue);

        /// <summary>
        /// Lower error limit, used like the warning pair but checked first, so an error outcome
        /// wins over a warning.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [XmlElement("MinErrorRealValue")]
        public double MinErrorRealValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MinErrorImaginaryValue")]
        public double MinErrorImaginaryValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MinErrorMagnitudeValue")]
        public double MinErrorMagnitudeValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MinErrorPhaseValue")]
        public double MinErrorPhaseValue { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [XmlIgnore]
        public Complex MinErrorAsComplex => double.IsNaN(this.MinErrorRealValue) || double.IsNaN(this.MinErrorImaginaryValue)
                    ? Complex.FromPolarCoordinates(this.MinErrorMagnitudeValue, this.MinErrorPhaseValue * System.Math.PI / 180.0)
                    : new Complex(this.MinErrorRealValue, this.MinErrorImaginaryValue);

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MaxErrorRealValue")]
        public double MaxErrorRealValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MaxErrorImaginaryValue")]
        public double MaxErrorImaginaryValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MaxErrorMagnitudeValue")]
        public double MaxErrorMagnitudeValue { get; set; }

        [System.Runtime.Serialization.DataMember]
        [XmlElement("MaxErrorPhaseValue")]
        public double MaxErrorPhaseValue { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        [XmlIgnore]
        public Complex MaxErrorAsComplex => double.IsNaN(this.MaxErrorRealValue) || double.IsNaN(this.MaxErrorImaginaryValue)
                    ? Complex.FromPolarCoordinates(this.MaxErrorMagnitudeValue, this.MaxErrorPhaseValue * System.Math.PI / 180.0)
                    : new Complex(this.MaxErrorRealValue, this.MaxErrorImaginaryValue);

        /// <summary>
        /// True only when all twenty stored values are NaN, which is the state Reset leaves. One
        /// non-NaN value in either form of any limit makes it false.
        /// </summary>
        [XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public override bool IsDefault => double.IsNaN(this.NominalRealValue) && double.IsNaN(this.NominalImaginaryValue) && double.IsNaN(this.NominalMagnitudeValue) && double.IsNaN(this.NominalPhaseValue) && double.IsNaN(this.MinWarningRealValue) && double.IsNaN(this.MinWarningImaginaryValue) && double.IsNaN(this.MinWarningMagnitudeValue) && double.IsNaN(this.MinWarningPhaseValue) && double.IsNaN(this.MaxWarningRealValue) && double.IsNaN(this.MaxWarningImaginaryValue) && double.IsNaN(this.MaxWarningMagnitudeValue) && double.IsNaN(this.MaxWarningPhaseValue) && double.IsNaN(this.MaxErrorRealValue) && double.IsNaN(this.MaxErrorImaginaryValue) && double.IsNaN(this.MaxErrorMagnitudeValue) && double.IsNaN(this.MaxErrorPhaseValue) && double.IsNaN(this.MinErrorRealValue) && double.IsNaN(this.MinErrorImaginaryValue) && double.IsNaN(this.MinErrorMagnitudeValue) && double.IsNaN(this.MinErrorPhaseValue);

        public override void Reset()
        {
            this.NominalRealValue = double.NaN;
            this.NominalImaginaryValue = double.NaN;
            this.NominalMagnitudeValue = double.NaN;
            this.NominalPhaseValue = double.NaN;
            this.MinWarningRealValue = double.NaN;
            this.MinWarningImaginaryValue = double.NaN;
            this.MinWarningMagnitudeValue = double.NaN;
            this.MinWarningPhaseValue = double.NaN;
            this.MaxWarningRealValue = double.NaN;
            this.MaxWarningImaginaryValue = double.NaN;
            this.MaxWarningMagnitudeValue = double.NaN;
            this.MaxWarningPhaseValue = double.NaN;
            this.MinErrorRealValue = double.NaN;
            this.MinErrorImaginaryValue = double.NaN;
            this.MinErrorMagnitudeValue = double.NaN;
            this.MinErrorPhaseValue = double.NaN;
            this.MaxErrorRealValue = double.NaN;
            this.MaxErrorImaginaryValue = double.NaN;
            this.MaxErrorMagnitudeValue = double.NaN;
            this.MaxErrorPhaseValue = double.NaN;
        }

        /// <summary>
        /// The new instance is first reset to NaN by its constructor, and then the initializer
        /// overwrites all twenty values with this instance's. Because they are plain doubles, the
        /// copy is independent.
        /// </summary>
        public override EvaluationDescription Clone()
        {
            ComplexEvaluationDescription description = new ComplexEvaluationDescription
            {
                NominalRealValue = this.NominalRealValue,
                NominalImaginaryValue = this.NominalImaginaryValue,
                NominalMagnitudeValue = this.NominalMagnitudeValue,
                NominalPhaseValue = this.NominalPhaseValue,
                MinWarningRealValue = this.MinWarningRealValue,
                MinWarningImaginaryValue = this.MinWarningImaginaryValue,
                MinWarningMagnitudeValue = this.MinWarningMagnitudeValue,
                MinWarningPhaseValue = this.MinWarningPhaseValue,
                MaxWarningRealValue = this.MaxWarningRealValue,
                MaxWarningImaginaryValue = this.MaxWarningImaginaryValue,
                MaxWarningMagnitudeValue = this.MaxWarningMagnitudeValue,
                MaxWarningPhaseValue = this.MaxWarningPhaseValue,
                MinErrorRealValue = this.MinErrorRealValue,
                MinErrorImaginaryValue = this.MinErrorImaginaryValue,
                MinErrorMagnitudeValue = this.MinErrorMagnitudeValue,
                MinErrorPhaseValue = this.MinErrorPhaseValue,
                MaxErrorRealValue = this.MaxErrorRealValue,
                MaxErrorImaginaryValue = this.MaxErrorImaginaryValue,
                MaxErrorMagnitudeValue = this.MaxErrorMagnitudeValue,
                MaxErrorPhaseValue = this.MaxErrorPhaseValue
            };
            return description;
        }
        /// <summary>
        /// Reads what Save writes: a uint version, then twenty doubles in the order nominal, min
        /// warning, max warning, min error, max error, each as real, imaginary, magnitude, phase.
        /// Initializer assignments run top to bottom, so the property order below is the stream
        /// order.
        /// </summary>
        public static ComplexEvaluationDescription Load(BinaryReader reader)
        {
            uint version = reader.ReadUInt32();
            if (version == BinaryFileVersion)
            {
                return new ComplexEvaluationDescription
                {
                    NominalRealValue = reader.ReadDouble(),
                    NominalImaginaryValue = reader.ReadDouble(),
                    NominalMagnitudeValue = reader.ReadDouble(),
                    NominalPhaseValue = reader.ReadDouble(),
                    MinWarningRealValue = reader.ReadDouble(),
                    MinWarningImaginaryValue = reader.ReadDouble(),
                    MinWarningMagnitudeValue = reader.ReadDouble(),
                    MinWarningPhaseValue = reader.ReadDouble(),
                    MaxWarningRealValue = reader.ReadDouble(),
                    MaxWarningImaginaryValue = reader.ReadDouble(),
                    MaxWarningMagnitudeValue = reader.ReadDouble(),
                    MaxWarningPhaseValue = reader.ReadDouble(),
                    MinErrorRealValue = reader.ReadDouble(),
                    MinErrorImaginaryValue = reader.ReadDouble(),
                    MinErrorMagnitudeValue = reader.ReadDouble(),
                    MinErrorPhaseValue = reader.ReadDouble(),
                    MaxErrorRealValue = reader.ReadDouble(),
                    MaxErrorImaginaryValue = reader.ReadDouble(),
                    MaxErrorMagnitudeValue = reader.ReadDouble(),
                    MaxErrorPhaseValue = reader.ReadDouble()
                };
            }
            // Reached for any version other than BinaryFileVersion. Only the four version bytes
            // have been consumed at this point.
            throw new InvalidDataException("Unsupported BinaryFileVersion of ComplexEvaluationDescription.");
        }

        /// <summary>
        /// Mirrors Load field for field. Moving one write without the matching read shifts every
        /// later value.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            writer.Write(BinaryFileVersion);
            writer.Write(this.NominalRealValue);
            writer.Write(this.NominalImaginaryValue);
            writer.Write(this.NominalMagnitudeValue);
            writer.Write(this.NominalPhaseValue);
            writer.Write(this.MinWarningRealValue);
            writer.Write(this.MinWarningImaginaryValue);
            writer.Write(this.MinWarningMagnitudeValue);
            writer.Write(this.MinWarningPhaseValue);
            writer.Write(this.MaxWarningRealValue);
            writer.Write(this.MaxWarningImaginaryValue);
            writer.Write(this.MaxWarningMagnitudeValue);
            writer.Write(this.MaxWarningPhaseValue);
            writer.Write(this.MinErrorRealValue);
            writer.Write(this.MinErrorImaginaryValue);
            writer.Write(this.MinErrorMagnitudeValue);
            writer.Write(this.MinErrorPhaseValue);
            writer.Write(this.MaxErrorRealValue);
            writer.Write(this.MaxErrorImaginaryValue);
            writer.Write(this.MaxErrorMagnitudeValue);
            writer.Write(this.MaxErrorPhaseValue);
        }

        /// <summary>
        /// Maps a finite angle in degrees into [0, 360). The first % keeps the sign, adding 360
        /// makes the value non-negative, and the second % folds 360 and above back down. Examples:
        /// -30 becomes -30, then 330, then 330; 370 becomes 10, then 370, then 10.
        /// </summary>
        public static double NormalizePhase(double phase) => ((phase % 360) + 360) % 360;

        /// <summary>
        /// Returns false when the phase lies outside the normalized min and max (min &lt; max).
        /// When min &gt; max (wrapping past 0), it returns false when the phase is below min and
        /// above max. Equal bounds or any NaN bound always return true.
        /// </summary>
        private static bool IsPhaseInRange(double phase, double minPhase, double maxPhase)
        {
            // A NaN bound on either side turns the phase check off.
            if (!double.IsNaN(minPhase) && !double.IsNaN(maxPhase))
            {
                // Only the bounds are normalized. The phase is compared as passed in, so it must
                // already use the 0–360 convention; EvaluatePolar supplies it from
                // PhaseInDegree360.
                double min = NormalizePhase(minPhase);
                double max = NormalizePhase(maxPhase);
                // Ordinary window, e.g. min 30, max 90: phase 100 is above max and fails, while 30
                // and 90 themselves pass.
                if (min < max)
                {
                    if (phase < min || phase > max)
                    {
                        return false;
                    }
                }
                else if (min > max)
                {
                    // Wrapping window, e.g. min 350, max 10: phase 5 is not above 10 and passes,
                    // while 180 is below 350 and above 10 and fails.
                    if (phase < min && phase > max)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Grades a value from its polar form only, using Complex.Magnitude and the
        /// PhaseInDegree360 extension. The first failing check returns, in this order: error
        /// magnitude bounds, error phase window, warning magnitude bounds, warning phase window.
        /// </summary>
        public virtual ToleranceLevel EvaluatePolar(Complex value, ToleranceLevel defaultToleranceLevel)
        {
            double magnitude = value.Magnitude;
            double phase = value.PhaseInDegree360();

            // double.Equals treats NaN as equal to NaN, so this test passes only for a set bound.
            // The comparison is strict, so a magnitude exactly on the bound is in range.
            if (!this.MaxErrorMagnitudeValue.Equals(double.NaN) && magnitude > this.MaxErrorMagnitudeValue)
            {
                return ToleranceLevel.Error;
            }
            if (!this.MinErrorMagnitudeValue.Equals(double.NaN) && magnitude < this.MinErrorMagnitudeValue)
            {
                return ToleranceLevel.Error;
            }
            // A zero magnitude skips the phase window, since the phase of zero carries no
            // information. For example, value 0 with a window of 30–90 still passes this step.
            if (magnitude != 0 && !IsPhaseInRange(phase, this.MinErrorPhaseValue, this.MaxErrorPhaseValue))
            {
                return ToleranceLevel.Error;
            }
            if (!this.MaxWarningMagnitudeValue.Equals(double.NaN) && magnitude > this.MaxWarningMagnitudeValue)
            {
                return ToleranceLevel.Warning;
            }
            if (!this.MinWarningMagnitudeValue.Equals(double.NaN) && magnitude < this.MinWarningMagnitudeValue)
            {
                return ToleranceLevel.Warning;
            }
            if (magnitude != 0 && !IsPhaseInRange(phase, this.MinWarningPhaseValue, this.MaxWarningPhaseValue))
            {
                return ToleranceLevel.Warning;
            }
            // A value inside every set limit gets Pass only when both nominal magnitude and
            // nominal phase are set; otherwise the caller's default is returned. Example: all
            // limits NaN with default Warning gives Warning.
            if (this.NominalMagnitudeValue.Equals(double.NaN) || this.NominalPhaseValue.Equals(double.NaN))
            {
                return defaultToleranceLevel;
            }
            return ToleranceLevel.Pass;
        }
    }
}
