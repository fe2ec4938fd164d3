/*
 * One test result together with its limits. The measured value and each of its five limits
 * (nominal, warning minimum and maximum, error minimum and maximum) appear in the same five forms:
 * a raw object, a truncated raw object, an unformatted string, a formatted string and a formatted
 * string with unit. ComparisonOperator says how the value is checked,
 * HtmlEncodedComparisonOperator gives that operator for HTML output, and Status holds the verdict.
 * Identifier, Name, Unit, Parameter and the nullable DecimalPlaces can be set, while ResultType
 * and every value form are read-only.
 */
namespace EvraFen.QualityData
{
	public interface ITestResult
	{
		string ResultType { get; }

		string Identifier { get; set; }

		string Name { get; set; }

		object RawValue { get; }

		object RawTruncatedValue { get; }

		string UnformattedValue { get; }

		string FormattedValue { get; }

		string FormattedValueWithUnit { get; }

		// nominal value
		object RawNominalValue { get; }

		object RawTruncatedNominalValue { get; }

		string UnformattedNominalValue { get; }

		string FormattedNominalValue { get; }

		string FormattedNominalValueWithUnit { get; }

		// nominal warning min value
		object RawNominalWarningMinValue { get; }

		object RawTruncatedNominalWarningMinValue { get; }

		string UnformattedNominalWarningMinValue { get; }

		string FormattedNominalWarningMinValue { get; }

		string FormattedNominalWarningMinValueWithUnit { get; }

		// nominal warning max value
		object RawNominalWarningMaxValue { get; }

		object RawTruncatedNominalWarningMaxValue { get; }

		string UnformattedNominalWarningMaxValue { get; }

		string FormattedNominalWarningMaxValue { get; }

		string FormattedNominalWarningMaxValueWithUnit { get; }

		// nominal error min value
		object RawNominalErrorMinValue { get; }

		object RawTruncatedNominalErrorMinValue { get; }

		string UnformattedNominalErrorMinValue { get; }

		string FormattedNominalErrorMinValue { get; }

		string FormattedNominalErrorMinValueWithUnit { get; }

		// nominal error max value
		object RawNominalErrorMaxValue { get; }

		object RawTruncatedNominalErrorMaxValue { get; }

		string UnformattedNominalErrorMaxValue { get; }

		string FormattedNominalErrorMaxValue { get; }

		string FormattedNominalErrorMaxValueWithUnit { get; }

		string Unit { get; set; }

		ComparisonOperator ComparisonOperator { get; set; }

		string HtmlEncodedComparisonOperator { get; }

		string Parameter { get; set; }

		// decimal places
		uint? DecimalPlaces { get; set; }

		TestStatus Status { get; }
	}
}
