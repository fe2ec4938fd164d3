/*
 * Holds a text test result and its expected text, and derives a status by exact comparison. The
 * raw, truncated, unformatted and formatted views all return the stored strings unchanged, since
 * no rounding applies. The ComparisonOperator setter admits only the text-style operators plus
 * Info, Tracking and NotSpecified, and Status branches on the stored one. The warning and error
 * limit strings are only stored and exposed; Status does not read them.
 */
namespace EvraFen.QualityData.Data 
{
    using System;
    using System.Linq;

    public class StringTestResult : TestResultBase
    {
        /// <summary>
        /// Starts as NotSpecified, which gives Info while Nominal is blank and Unknown once it is
        /// set.
        /// </summary>
        private ComparisonOperator _comparisonOperator = ComparisonOperator.NotSpecified;

        public override string ResultType => "String";

        public string Value { get; set; }
        public override object RawValue => Value;
        public override object RawTruncatedValue => Value;
        public override string UnformattedValue => Value;
        public override string FormattedValue => Value;

        public string Nominal { get; set; }
        public override object RawNominalValue => Nominal;
        public override object RawTruncatedNominalValue => Nominal;
        public override string UnformattedNominalValue => Nominal;
        public override string FormattedNominalValue => Nominal;

        public string NominalWarningMin { get; set; }
        public override object RawNominalWarningMinValue => NominalWarningMin;
        public override object RawTruncatedNominalWarningMinValue => NominalWarningMin;
        public override string UnformattedNominalWarningMinValue => NominalWarningMin;
        public override string FormattedNominalWarningMinValue => NominalWarningMin;

        public string NominalWarningMax { get; set; }
        public override object RawNominalWarningMaxValue => NominalWarningMax;
        public override object RawTruncatedNominalWarningMaxValue => NominalWarningMax;
        public override string UnformattedNominalWarningMaxValue => NominalWarningMax;
        public override string FormattedNominalWarningMaxValue => NominalWarningMax;

        public string NominalErrorMin { get; set; }
        public override object RawNominalErrorMinValue => NominalErrorMin;
        public override object RawTruncatedNominalErrorMinValue => NominalErrorMin;
        public override string UnformattedNominalErrorMinValue => NominalErrorMin;
        public override string FormattedNominalErrorMinValue => NominalErrorMin;

        public string NominalErrorMax { get; set; }
        public override object RawNominalErrorMaxValue => NominalErrorMax;
        public override object RawTruncatedNominalErrorMaxValue => NominalErrorMax;
        public override string UnformattedNominalErrorMaxValue => NominalErrorMax;
        public override string FormattedNominalErrorMaxValue => NominalErrorMax;

        public override ComparisonOperator ComparisonOperator
        {
            get => _comparisonOperator;
            set
            {
                // Mirror image of the numeric result: ordering and Range operators throw
                // NotSupportedException, unlisted enum values throw QualityDataException, and on
                // either exception the field keeps its old value.
                switch (value)
                {
                    case ComparisonOperator.Less:
                    case ComparisonOperator.LessAbs:
                    case ComparisonOperator.LessOrEqual:
                    case ComparisonOperator.LessOrEqualAbs:
                    case ComparisonOperator.Greater:
                    case ComparisonOperator.GreaterAbs:
                    case ComparisonOperator.GreaterOrEqual:
                    case ComparisonOperator.GreaterOrEqualAbs:
                    case ComparisonOperator.Range:
                        throw new NotSupportedException($"ComparisonOperator '{value}' not supported for result type '{nameof( StringTestResult )}'");

                    case ComparisonOperator.NotSpecified:
                    case ComparisonOperator.Equal:
                    case ComparisonOperator.String:
                    case ComparisonOperator.MultipleString:
                    case ComparisonOperator.Cert:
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
                // Blank here means null, empty or whitespace only, the same test used for the
                // NominalValueMissing check below.
                if (ComparisonOperator == ComparisonOperator.NotSpecified && string.IsNullOrWhiteSpace(Nominal))
                {
                    return TestStatus.Info;
                }

                switch (ComparisonOperator)
                {
                    // Cert, Info and Tracking return before the nominal check, so unlike the
                    // numeric result they never report NominalValueMissing.
                    case ComparisonOperator.Cert:
                    case ComparisonOperator.Info:
                        return TestStatus.Info;
                    case ComparisonOperator.Tracking:
                        return TestStatus.Tracking;
                }

                if (string.IsNullOrWhiteSpace(Nominal))
                {
                    return TestStatus.NominalValueMissing;
                }

                switch (ComparisonOperator)
                {
                    // Reached only with a non-blank nominal, since the blank case already returned
                    // Info.
                    case ComparisonOperator.NotSpecified:
                        return TestStatus.Unknown;

                    // Matches the setter's rejection list, so a stored operator does not normally
                    // reach this branch.
                    case ComparisonOperator.Less:
                    case ComparisonOperator.LessAbs:
                    case ComparisonOperator.LessOrEqual:
                    case ComparisonOperator.LessOrEqualAbs:
                    case ComparisonOperator.Greater:
                    case ComparisonOperator.GreaterAbs:
                    case ComparisonOperator.GreaterOrEqual:
                    case ComparisonOperator.GreaterOrEqualAbs:
                    case ComparisonOperator.Range:
                        throw new NotSupportedException($"ComparisonOperator '{ComparisonOperator}' not supported for result type '{nameof( StringTestResult )}'");

                    case ComparisonOperator.Equal:
                    case ComparisonOperator.String:
                        // A blank Value reports Incomplete; a blank Nominal was already handled
                        // above.
                        if (string.IsNullOrWhiteSpace(Value) || string.IsNullOrWhiteSpace(Nominal))
                        {
                            return TestStatus.Incomplete;
                        }

                        // Ordinal and case-sensitive, with no trimming: "ABC" matches neither
                        // "abc" nor "ABC ".
                        if (Value.Equals(Nominal))
                        {
                            return TestStatus.Passed;
                        }

                        return TestStatus.Failed;

                    case ComparisonOperator.MultipleString:
                        if (string.IsNullOrWhiteSpace(Value) || string.IsNullOrWhiteSpace(Nominal))
                        {
                            return TestStatus.Incomplete;
                        }

                        // Pipe-separated alternatives, e.g. Nominal "A|B|C" passes Value "B".
                        // Entries are not trimmed, so "A| B" does not accept "B". Empty entries
                        // from "A||B" can never match, because a blank Value already returned
                        // Incomplete.
                        var possibleNominals = Nominal.Split('|').ToList();

                        foreach (var possibleNominal in possibleNominals)
                        {
                            if (Value.Equals(possibleNominal))
                            {
                                return TestStatus.Passed;
                            }
                        }

                        return TestStatus.Failed;

                    default:
                        return TestStatus.Unknown;
                }
            }
        }
            
    
        /// <summary>
        /// Passes a null identifier and a null name to the base constructor.
        /// </summary>
        public StringTestResult()
            : this(null, null)
        {
        }

        public StringTestResult(string identifier, string name)
            : base(identifier, name)
        {
        }
    }
}
