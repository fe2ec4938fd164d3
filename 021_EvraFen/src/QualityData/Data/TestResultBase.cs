/*
 * Abstract base for one test result. Derived classes supply the raw, truncated, unformatted and
 * formatted forms of a measured value, of its nominal value and of its warning and error limits,
 * together with the comparison operator and the status. This base adds the six "with unit" strings
 * by running each formatted value through one helper that appends Unit. It also maps the
 * comparison operator to an HTML symbol and builds a short display string from identifier, name
 * and status. Identifier, Name, Unit, Parameter and DecimalPlaces are plain virtual
 * auto-properties and are the only state held here.
 */
using System;

namespace EvraFen.QualityData.Data
{
    public abstract class TestResultBase : ITestResult
    {
        public abstract string ResultType { get; }
        public virtual string Identifier { get; set; }
        public virtual string Name { get; set; }

        /// <summary>
        /// Formatted result value with unit.
        /// </summary>
        public virtual string FormattedValueWithUnit => FormatValueWithUnit(FormattedValue);
        /// <summary>
        /// Formatted nominal value with unit.
        /// </summary>
        public virtual string FormattedNominalValueWithUnit => FormatValueWithUnit(FormattedNominalValue);
        /// <summary>
        /// Formatted nominal minimal warning value with unit.
        /// </summary>
        public virtual string FormattedNominalWarningMinValueWithUnit => FormatValueWithUnit(FormattedNominalWarningMinValue);
        /// <summary>
        /// Formatted nominal maximal warning value with unit.
        /// </summary>
        public virtual string FormattedNominalWarningMaxValueWithUnit => FormatValueWithUnit(FormattedNominalWarningMaxValue);
        /// <summary>
        /// Formatted nominal minimal error value with unit.
        /// </summary>
        public virtual string FormattedNominalErrorMinValueWithUnit => FormatValueWithUnit(FormattedNominalErrorMinValue);
        /// <summary>
        /// Formatted nominal maximal error value with unit.
        /// </summary>
        public virtual string FormattedNominalErrorMaxValueWithUnit => FormatValueWithUnit(FormattedNominalErrorMaxValue);

        public virtual string Unit { get; set; }
        public virtual string Parameter { get; set; }
        public virtual uint? DecimalPlaces { get; set; }

        public abstract object RawValue { get; }
        public abstract object RawTruncatedValue { get; }

        public abstract string UnformattedValue { get; }
        public abstract string FormattedValue { get; }

        public abstract object RawNominalValue { get; }
        public abstract object RawTruncatedNominalValue { get; }

        public abstract string UnformattedNominalValue { get; }
        public abstract string FormattedNominalValue { get; }

        public abstract object RawNominalWarningMinValue { get; }
        public abstract object RawTruncatedNominalWarningMinValue { get; }

        public abstract string UnformattedNominalWarningMinValue { get; }
        public abstract string FormattedNominalWarningMinValue { get; }

        public abstract object RawNominalWarningMaxValue { get; }
        public abstract object RawTruncatedNominalWarningMaxValue { get; }

        public abstract string UnformattedNominalWarningMaxValue { get; }
        public abstract string FormattedNominalWarningMaxValue { get; }

        public abstract object RawNominalErrorMinValue { get; }
        public abstract object RawTruncatedNominalErrorMinValue { get; }

        public abstract string UnformattedNominalErrorMinValue { get; }
        public abstract string FormattedNominalErrorMinValue { get; }

        public abstract object RawNominalErrorMaxValue { get; }
        public abstract object RawTruncatedNominalErrorMaxValue { get; }

        public abstract string UnformattedNominalErrorMaxValue { get; }
        public abstract string FormattedNominalErrorMaxValue { get; }

        /// <summary>
        /// Declared with a setter, so every derived class must accept an operator as well as report
        /// it.
        /// </summary>
        public abstract ComparisonOperator ComparisonOperator { get; set; }

        public abstract TestStatus Status { get; }

        /// <summary>
        /// The Abs variants give the same symbol as their plain counterparts, so this text does not
        /// tell them apart. Range gives the literal "[min..max]", and any operator not listed gives
        /// an empty string.
        /// </summary>
        public string HtmlEncodedComparisonOperator => ComparisonOperator switch
        {
            ComparisonOperator.Less or ComparisonOperator.LessAbs => "&lt;",
            ComparisonOperator.LessOrEqual or ComparisonOperator.LessOrEqualAbs => "&le;",
            ComparisonOperator.GreaterOrEqual or ComparisonOperator.GreaterOrEqualAbs => "&ge;",
            ComparisonOperator.Greater or ComparisonOperator.GreaterAbs => "&gt;",
            ComparisonOperator.Range => "[min..max]",
            ComparisonOperator.Equal or ComparisonOperator.String or ComparisonOperator.MultipleString => "&equals;",
            _ => string.Empty,
        };

        protected TestResultBase()
        {
        }

        /// <summary>
        /// The assignments go through the virtual setters, so an override in a derived class runs
        /// here, before that class's own constructor body.
        /// </summary>
        protected TestResultBase(string identifier, string name)
        {
            Identifier = identifier;
            Name = name;
        }

        /// <summary>
        /// Null, empty or whitespace input passes through unchanged, so a missing value never turns
        /// into a bare unit. A blank Unit also leaves the value as it is.
        /// </summary>
        private string FormatValueWithUnit(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(Unit))
            {
                return value;
            }

            // Example: value "12.5" and Unit "mm" give "12.5 mm". With value " 3" and Unit "V ",
            // Trim drops the outer spaces and gives "3 V".
            return $"{value} {Unit}".Trim();
        }

        public override string ToString()
        {
            // String.Format renders a null Identifier or Name as empty text. For example, a null
            // Identifier with Name "Torque" gives "[] Torque (…)", followed by the status's own
            // ToString.
            return string.Format("[{0}] {1} ({2})", Identifier, Name, Status);
        }
    }
}
