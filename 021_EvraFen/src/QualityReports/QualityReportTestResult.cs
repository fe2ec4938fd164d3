/*
 * Wraps one ITestResult by storing it in one of two typed properties, DoubleTestResult or
 * StringTestResult, which are the only members left in the JSON. All inherited TestResultBase
 * members are JsonIgnore'd and read through TestResult. When neither typed property is set, they
 * return null, NotSpecified or Unknown. The typed setters refuse to let both properties be
 * non-null at once.
 */
using System;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Newtonsoft.Json;

namespace EvraFen.QualityReports
{
    public class QualityReportTestResult : TestResultBase
    {
        /// <summary>
        /// Backing fields for the typed properties. The setters ensure that at most one of them is
        /// non-null.
        /// </summary>
        private DoubleTestResult _doubleTestResult;
        private StringTestResult _stringTestResult;

        /// <summary>
        /// Each forwarding member uses the null-conditional operator, so an empty wrapper yields
        /// null instead of throwing.
        /// </summary>
        [JsonIgnore]
        public override string ResultType => TestResult?.ResultType;

        [JsonIgnore]
        public override string Identifier => TestResult?.Identifier;

        [JsonIgnore]
        public override string Name => TestResult?.Name;

        [JsonIgnore]
        public override object RawValue => TestResult?.RawValue;

        [JsonIgnore]
        public override object RawTruncatedValue => TestResult?.RawTruncatedValue;

        [JsonIgnore]
        public override string UnformattedValue => TestResult?.UnformattedValue;

        [JsonIgnore]
        public override string FormattedValue => TestResult?.FormattedValue;

        [JsonIgnore]
        public override string FormattedValueWithUnit => TestResult?.FormattedValueWithUnit;

        [JsonIgnore]
        public override object RawNominalValue => TestResult?.RawNominalValue;

        [JsonIgnore]
        public override object RawTruncatedNominalValue => TestResult?.RawTruncatedNominalValue;

        [JsonIgnore]
        public override string UnformattedNominalValue => TestResult?.UnformattedNominalValue;

        [JsonIgnore]
        public override string FormattedNominalValue => TestResult?.FormattedNominalValue;

        [JsonIgnore]
        public override string FormattedNominalValueWithUnit => TestResult?.FormattedNominalValueWithUnit;

        [JsonIgnore]
        public override object RawNominalWarningMinValue => TestResult?.RawNominalWarningMinValue;

        [JsonIgnore]
        public override object RawTruncatedNominalWarningMinValue => TestResult?.RawTruncatedNominalWarningMinValue;

        [JsonIgnore]
        public override string UnformattedNominalWarningMinValue => TestResult?.UnformattedNominalWarningMinValue;

        [JsonIgnore]
        public override string FormattedNominalWarningMinValue => TestResult?.FormattedNominalWarningMinValue;

        [JsonIgnore]
        public override string FormattedNominalWarningMinValueWithUnit => TestResult?.FormattedNominalWarningMinValueWithUnit;

        [JsonIgnore]
        public override object RawNominalWarningMaxValue => TestResult?.RawNominalWarningMaxValue;

        [JsonIgnore]
        public override object RawTruncatedNominalWarningMaxValue => TestResult?.RawTruncatedNominalWarningMaxValue;

        [JsonIgnore]
        public override string UnformattedNominalWarningMaxValue => TestResult?.UnformattedNominalWarningMaxValue;

        [JsonIgnore]
        public override string FormattedNominalWarningMaxValue => TestResult?.FormattedNominalWarningMaxValue;

        [JsonIgnore]
        public override string FormattedNominalWarningMaxValueWithUnit => TestResult?.FormattedNominalWarningMaxValueWithUnit;

        [JsonIgnore]
        public override object RawNominalErrorMinValue => TestResult?.RawNominalErrorMinValue;

        [JsonIgnore]
        public override object RawTruncatedNominalErrorMinValue => TestResult?.RawTruncatedNominalErrorMinValue;

        [JsonIgnore]
        public override string UnformattedNominalErrorMinValue => TestResult?.UnformattedNominalErrorMinValue;

        [JsonIgnore]
        public override string FormattedNominalErrorMinValue => TestResult?.FormattedNominalErrorMinValue;

        [JsonIgnore]
        public override string FormattedNominalErrorMinValueWithUnit => TestResult?.FormattedNominalErrorMinValueWithUnit;

        [JsonIgnore]
        public override object RawNominalErrorMaxValue => TestResult?.RawNominalErrorMaxValue;

        [JsonIgnore]
        public override object RawTruncatedNominalErrorMaxValue => TestResult?.RawTruncatedNominalErrorMaxValue;

        [JsonIgnore]
        public override string UnformattedNominalErrorMaxValue => TestResult?.UnformattedNominalErrorMaxValue;

        [JsonIgnore]
        public override string FormattedNominalErrorMaxValue => TestResult?.FormattedNominalErrorMaxValue;

        [JsonIgnore]
        public override string FormattedNominalErrorMaxValueWithUnit => TestResult?.FormattedNominalErrorMaxValueWithUnit;

        [JsonIgnore]
        public override string Unit => TestResult?.Unit;

        /// <summary>
        /// Falls back to NotSpecified when the wrapper is empty. The setter always throws because
        /// the value belongs to the wrapped result.
        /// </summary>
        [JsonIgnore]
        public override ComparisonOperator ComparisonOperator { get => TestResult?.ComparisonOperator ?? ComparisonOperator.NotSpecified; set => throw new NotSupportedException(); }

        [JsonIgnore]
        public override string Parameter => TestResult?.Parameter;

        [JsonIgnore]
        public override uint? DecimalPlaces => TestResult?.DecimalPlaces;

        /// <summary>
        /// An empty wrapper reports Unknown.
        /// </summary>
        [JsonIgnore]
        public override TestStatus Status => TestResult?.Status ?? TestStatus.Unknown;

        /// <summary>
        /// Assigning null always succeeds, which is how the other typed property is cleared. With
        /// DoubleTestResult set, assigning StringTestResult throws NotSupportedException. Setting
        /// DoubleTestResult to null first lets the assignment through.
        /// </summary>
        public DoubleTestResult DoubleTestResult {
            get => _doubleTestResult;
            set
            {
                if (value != null && StringTestResult != null)
                {
                    throw new NotSupportedException($"Property {nameof(StringTestResult)} set. Only one of the properties {nameof(DoubleTestResult)} and {nameof(StringTestResult)} can be set!");
                }
                _doubleTestResult = value;
            }
        }

        public StringTestResult StringTestResult
        {
            get => _stringTestResult;
            set
            {
                if (value != null && DoubleTestResult != null)
                {
                    throw new NotSupportedException($"Property {nameof(DoubleTestResult)} set. Only one of the properties {nameof(DoubleTestResult)} and {nameof(StringTestResult)} can be set!");
                }
                _stringTestResult = value;
            }
        }

        /// <summary>
        /// DoubleTestResult wins when it is non-null. The cast gives both operands of ?? the common
        /// type ITestResult.
        /// </summary>
        [JsonIgnore]
        public ITestResult TestResult => (ITestResult)DoubleTestResult ?? StringTestResult;

        public QualityReportTestResult()
        {
        }

        /// <summary>
        /// A result of any type other than DoubleTestResult or StringTestResult leaves both typed
        /// properties null, so TestResult is null.
        /// </summary>
        public QualityReportTestResult(ITestResult testResult)
        {
            if (testResult == null)
            {
                throw new ArgumentNullException(nameof(testResult));
            }

            if (testResult is DoubleTestResult doubleTestResult)
            {
                DoubleTestResult = doubleTestResult;
            }

            if (testResult is StringTestResult stringTestResult)
            {
                StringTestResult = stringTestResult;
            }
        }
    }
}
