/*
 * Holds one numeric test measurement with its nominal and warning/error limits, and derives a
 * pass/fail status from them. Every numeric field is stored raw. The Truncated properties round it
 * to the DecimalPlaces setting through TruncateValue. The Formatted strings print that rounded
 * value through FormatValue and GetFormattedValue with exactly that many decimals. The Status
 * getter compares rounded values, so changing DecimalPlaces can change the outcome, and it
 * branches on whatever operator the ComparisonOperator setter allowed to be stored.
 */
namespace EvraFen.QualityData.Data 
{
    using System;
    using System.Globalization;


    public class DoubleTestResult : TestResultBase
    {
        private new const MidpointRounding DefaultMidpointRounding = MidpointRounding.AwayFromZero;

        /// <summary>
        /// Starts as NotSpecified, so a new result reports Info until a nominal is set, and Unknown
        /// after that.
        /// </summary>
        private ComparisonOperator _comparisonOperator = ComparisonOperator.NotSpecified;

        public override string ResultType => "Double";

        public double? Value { get; set; }
        /// <summary>
        /// Recomputed on every read; null stays null, and with no DecimalPlaces the value passes
        /// through unrounded.
        /// </summary>
        public double? TruncatedValue => TruncateValue(Value);
        public override object RawValue => Value;
        public override object RawTruncatedValue => TruncatedValue;
        /// <summary>
        /// Raw value in invariant culture, so the decimal separator is a dot whatever the machine's
        /// culture, and no rounding is applied.
        /// </summary>
        public override string UnformattedValue => Value?.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Built from the rounded value, e.g. Value 1.25 with DecimalPlaces 1 gives "1.3", while
        /// UnformattedValue gives "1.25".
        /// </summary>
        public override string FormattedValue => FormatValue(TruncatedValue);

        /// <summary>
        /// Reference value for the single-limit operators and for Info and Tracking; Range ignores
        /// it and uses the four limits below.
        /// </summary>
        public double? Nominal { get; set; }
        public double? TruncatedNominal => TruncateValue(Nominal);
        public override object RawNominalValue => Nominal;
        public override object RawTruncatedNominalValue => TruncatedNominal;
        public override string UnformattedNominalValue => Nominal?.ToString(CultureInfo.InvariantCulture);
        public override string FormattedNominalValue => FormatValue(TruncatedNominal);

        /// <summary>
        /// One of four limits read only by Range: values inside the warning band pass, values
        /// outside the error band fail, and values between the two bands warn.
        /// </summary>
        public double? NominalWarningMin { get; set; }
        public double? TruncatedNominalWarningMin => TruncateValue(NominalWarningMin);
        public override object RawNominalWarningMinValue => NominalWarningMin;
        public override object RawTruncatedNominalWarningMinValue => TruncatedNominalWarningMin;
        public override string UnformattedNominalWarningMinValue => NominalWarningMin?.ToString(CultureInfo.InvariantCulture);
        public override string FormattedNominalWarningMinValue => FormatValue(TruncatedNominalWarningMin);

        public double? NominalWarningMax { get; set; }
        public double? TruncatedNominalWarningMax => TruncateValue(NominalWarningMax);
        public override object RawNominalWarningMaxValue => NominalWarningMax;
        public override object RawTruncatedNominalWarningMaxValue => TruncatedNominalWarningMax;
        public override string UnformattedNominalWarningMaxValue => NominalWarningMax?.ToString(CultureInfo.InvariantCulture);
        public override string FormattedNominalWarningMaxValue => FormatValue(TruncatedNominalWarningMax);

        public double? NominalErrorMin { get; set; }
        public double? TruncatedNominalErrorMin => TruncateValue(NominalErrorMin);
        public override object RawNominalErrorMinValue => NominalErrorMin;
        public override object RawTruncatedNominalErrorMinValue => TruncatedNominalErrorMin;
        public override string UnformattedNominalErrorMinValue => NominalErrorMin?.ToString(CultureInfo.InvariantCulture);
        public override string FormattedNominalErrorMinValue => FormatValue(TruncatedNominalErrorMin);

        public double? NominalErrorMax { get; set; }
        
        public double? TruncatedNominalErrorMax => TruncateValue(NominalErrorMax);

        public override object RawNominalErrorMaxValue => NominalErrorMax;
        public override object RawTruncatedNominalErrorMaxValue => TruncatedNominalErrorMax;
        public override string UnformattedNominalErrorMaxValue => NominalErrorMax?.ToString(CultureInfo.InvariantCulture);
        public override string FormattedNominalErrorMaxValue => FormatValue(TruncatedNominalErrorMax);

        public override ComparisonOperator ComparisonOperator
        {
            get => _comparisonOperator;
            // Accepts only numeric comparisons plus NotSpecified, Info and Tracking. String-style
            // operators throw NotSupportedException, and any other enum value, such as a cast
            // integer, throws QualityDataException; in both cases the stored operator is left
            // unchanged.
            set
            {
                switch (value)
                {
                    case ComparisonOperator.Equal:
                    case ComparisonOperator.String:
                    case ComparisonOperator.MultipleString:
                    case ComparisonOperator.Cert:
                        throw new NotSupportedException($"ComparisonOperator '{value}' not supported for result type '{nameof( DoubleTestResult )}'");

                    case ComparisonOperator.NotSpecified:
                    case ComparisonOperator.Less:
                    case ComparisonOperator.LessAbs:
                    case ComparisonOperator.LessOrEqual:
                    case ComparisonOperator.LessOrEqualAbs:
                    case ComparisonOperator.Greater:
                    case ComparisonOperator.GreaterAbs:
                    case ComparisonOperator.GreaterOrEqual:
                    case ComparisonOperator.GreaterOrEqualAbs:
                    case ComparisonOperator.Range:
                    case ComparisonOperator.Info:
                    case ComparisonOperator.Tracking:
                        _comparisonOperator = value;
                        break;

                    default:
                        throw new QualityDataException($"ComparisonOperator '{value}' not handled");
                }
            }
        }

        public override TestStatus Status
        {
            get
            {
                // With no operator and no nominal the result counts as plain information; with a
                // nominal but still no operator it falls through to Unknown below.
                if (ComparisonOperator == ComparisonOperator.NotSpecified && !TruncatedNominal.HasValue)
                {
                    return TestStatus.Info;
                }

                switch (ComparisonOperator)
                {
                    case ComparisonOperator.NotSpecified:
                        return TestStatus.Unknown;

                    // Info and Tracking compare nothing, but they still need a nominal and report
                    // NominalValueMissing without one.
                    case ComparisonOperator.Info:
                        if (!TruncatedNominal.HasValue)
                        {
                            return TestStatus.NominalValueMissing;
                        }
                        return TestStatus.Info;
                    case ComparisonOperator.Tracking:
                        if (!TruncatedNominal.HasValue)
                        {
                            return TestStatus.NominalValueMissing;
                        }
                        return TestStatus.Tracking;

                    case ComparisonOperator.Less:
                    case ComparisonOperator.LessAbs:
                    case ComparisonOperator.LessOrEqual:
                    case ComparisonOperator.LessOrEqualAbs:
                    case ComparisonOperator.Greater:
                    case ComparisonOperator.GreaterAbs:
                    case ComparisonOperator.GreaterOrEqual:
                    case ComparisonOperator.GreaterOrEqualAbs:

                        // Nominal is checked before the measured value, so a result missing both
                        // reports NominalValueMissing rather than Incomplete.
                        if (!TruncatedNominal.HasValue)
                        {
                            return TestStatus.NominalValueMissing;
                        }
                        else if (!TruncatedValue.HasValue)
                        {
                            return TestStatus.Incomplete;
                        }

                        // Each case compares rounded values, e.g. Value 9.96, Nominal 10 and
                        // DecimalPlaces 1 rounds to 10.0, so Less fails while LessOrEqual passes.
                        // A NaN value makes every comparison false and ends in Failed.
                        switch (ComparisonOperator)
                        {
                            case ComparisonOperator.Less:
                                if (TruncatedValue.Value < TruncatedNominal.Value)
                                {
                                    return TestStatus.Passed;
                                }
                                break;
                            case ComparisonOperator.LessOrEqual:
                                if (TruncatedValue.Value <= TruncatedNominal.Value)
                                {
                                    return TestStatus.Passed;
                                }
                                break;

                            case ComparisonOperator.GreaterOrEqual:
                                if (TruncatedValue.Value >= TruncatedNominal.Value)
                                {
                                    return TestStatus.Passed;
                                }
                                break;
                            case ComparisonOperator.Greater:
                                if (TruncatedValue.Value > TruncatedNominal.Value)
                                {
                                    return TestStatus.Passed;
                                }
                                break;

                            // The Abs variants compare the magnitude of the value against the
                            // nominal as given, e.g. Value -4 with Nominal 5 passes LessAbs
                            // because 4 < 5; the nominal itself is not made positive.
                            case ComparisonOperator.LessAbs:
                                if (Math.Abs(TruncatedValue.Value) < TruncatedNominal.Value)
                                {
                                    return TestStatus.Passed;
                                }
                                break;

                            case ComparisonOperator.LessOrEqualAbs:
                                if (Math.Abs(TruncatedValue.Value) <= TruncatedNominal.Value)
                                {
                                    return TestStatus.Passed;
                                }
                                break;

                            case ComparisonOperator.GreaterOrEqualAbs:
                                if (Math.Abs(TruncatedValue.Value) >= TruncatedNominal.Value)
                                {
                                    return TestStatus.Passed;
                                }
                                break;
                            case ComparisonOperator.GreaterAbs:
                                if (Math.Abs(TruncatedValue.Value) > TruncatedNominal.Value)
                                {
                                    return TestStatus.Passed;
                                }
                                break;

                            default:
                                return TestStatus.Unknown;
                        }

                        // Reached when the chosen comparison did not hold.
                        return TestStatus.Failed;

                    case ComparisonOperator.Range:

                        // All four limits must be present; a single missing limit reports
                        // NominalValueMissing even when the value is set.
                        if (!TruncatedNominalWarningMin.HasValue
                            || !TruncatedNominalWarningMax.HasValue
                            || !TruncatedNominalErrorMin.HasValue
                            || !TruncatedNominalErrorMax.HasValue)
                        {
                            return TestStatus.NominalValueMissing;
                        }
                        else if (!Value.HasValue)
                        {
                            return TestStatus.Incomplete;
                        }
                        else if (double.IsNaN(Value.Value))
                        {
                            return TestStatus.Failed;
                        }
                        else
                        {
                            // The error band is tested first and excludes its limits; the warning
                            // band includes them. With errors 3..7 and warnings 4..6, 5 passes,
                            // 6.5 warns and 7.2 fails. With DecimalPlaces 0, a value of 7.4 rounds
                            // to 7 and only warns.
                            if (TruncatedValue.Value < TruncatedNominalErrorMin.Value || TruncatedValue.Value > TruncatedNominalErrorMax.Value)
                            {
                                return TestStatus.Failed;
                            }
                            else if (TruncatedValue.Value >= TruncatedNominalWarningMin.Value && TruncatedValue.Value <= TruncatedNominalWarningMax.Value)
                            {
                                return TestStatus.Passed;
                            }
                            else
                            {
                                return TestStatus.Warning;
                            }
                        }

                    // Same operators the setter rejects, so a stored operator does not normally
                    // reach this branch.
                    case ComparisonOperator.Equal:
                    case ComparisonOperator.String:
                    case ComparisonOperator.MultipleString:
                    case ComparisonOperator.Cert:
                        throw new NotSupportedException($"ComparisonOperator '{ComparisonOperator}' not supported for result type '{nameof( DoubleTestResult )}'");

                    default:
                        return TestStatus.Unknown;
                }
            }
        }


        /// <summary>
        /// Passes a null identifier and a null name to the base constructor.
        /// </summary>
        public DoubleTestResult()
            : this(null, null)
        {

        }

        public DoubleTestResult(string identifier, string name)
            : base(identifier, name)
        {

        }


        /// <summary>
        /// Uses custom formats with a fixed count of zero digits, so trailing zeros are kept: 1.5
        /// with 3 places gives "1.500" and 2 with 0 places gives "2". The formats round again, but
        /// values from FormatValue are already rounded to the same places. FormatValue passes only
        /// 0 to 10, so the default branch is not reached from there.
        /// </summary>
        private string GetFormattedValue(double value, uint decimalPlaces)
        {
            switch (decimalPlaces)
            {
                case 0:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0}", value);
                case 1:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0}", value);
                case 2:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", value);
                case 3:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.000}", value);
                case 4:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0000}", value);
                case 5:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00000}", value);
                case 6:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.000000}", value);
                case 7:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0000000}", value);
                case 8:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00000000}", value);
                case 9:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.000000000}", value);
                case 10:
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.0000000000}", value);
                default:
                    return value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Rounds half away from zero, e.g. 1.25 to one place gives 1.3 and -1.25 gives -1.3, where
        /// Math.Round's default to-even rule would give 1.2.
        /// </summary>
        private double? TruncateValue(double? value)
        {
            if (!value.HasValue)
            {
                return null;
            }

            if (!DecimalPlaces.HasValue)
            {
                return value;
            }

            return Math.Round(value.Value, (int)DecimalPlaces, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Null in, null out. With no DecimalPlaces, or with more than 10, the value is printed in
        /// default invariant formatting instead of with a fixed number of decimals.
        /// </summary>
        private string FormatValue(double? value)
        {
            if (!value.HasValue)
            {
                return null;
            }

            if (!DecimalPlaces.HasValue || DecimalPlaces > 10)
            {
                return value.Value.ToString(CultureInfo.InvariantCulture);
            }

            return GetFormattedValue(value.Value, DecimalPlaces.Value);
        }
    }
}
