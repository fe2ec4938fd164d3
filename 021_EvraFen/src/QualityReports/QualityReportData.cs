/*
 * Holds the data of one quality report as plain settable properties: job and material details,
 * defect details, error text and a list of QualityReportTestData. QualityReportWebService
 * serializes an instance to JSON and sends it. The list constructor wraps each ITestData, and
 * GetExampleQualityReport returns a filled sample built through that constructor.
 */
using System;
using System.Collections.Generic;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;

namespace EvraFen.QualityReports
{
    public class QualityReportData
    {
        public string ProductionJobNumber { get; set; }
        public string ProductGroup { get; set; }

        public string MaterialNumberFromJob { get; set; }
        public string MaterialNameFromJob { get; set; }
        public string DeliveryDate { get; set; }
        public string SerialNumbersEndProduct { get; set; }
        public string Workplace { get; set; }

        public string MaterialNumberFromDefect { get; set; }
        public string MaterialNameFromDefect { get; set; }
        /// <summary>
        /// QuantityFromOrder is an int, while Quantity is a uint and cannot hold negative counts.
        /// </summary>
        public int QuantityFromOrder { get; set; }
        public uint Quantity { get; set; }

        public string SerialNumbersDefectUnit { get; set; }
        public string ProcessStep { get; set; }

        public string ErrorText { get; set; }
        public string ErrorDescription { get; set; }
        /// <summary>
        /// Holds HTML markup rather than plain text, as the sample's &lt;b&gt; and &lt;i&gt; tags
        /// show.
        /// </summary>
        public string HtmlFormattedAdditionalErrorDescription { get; set; }
        /// <summary>
        /// Defaults to "St" when no value is set.
        /// </summary>
        public string QuantityUnit { get; set; } = "St";

        /// <summary>
        /// Starts as an empty list, so the list constructor can Add to it directly and an instance
        /// made without test data serializes with an empty list.
        /// </summary>
        public List<QualityReportTestData> TestData { get; set; } = new List<QualityReportTestData>();

        /// <summary>
        /// Leaves TestData as the empty list and every other property at its default.
        /// </summary>
        public QualityReportData()
        {
        }

        /// <summary>
        /// Wraps each ITestData in a QualityReportTestData and keeps the input order. A null list
        /// throws ArgumentNullException here, and a null element throws from the
        /// QualityReportTestData constructor.
        /// </summary>
        public QualityReportData(List<ITestData> testData)
        {
            if (testData == null)
            {
                throw new ArgumentNullException(nameof(testData));
            }

            foreach (ITestData tstData in testData)
            {
                TestData.Add(new QualityReportTestData(tstData));
            }
        }

        /// <summary>
        /// Builds a sample report with three test data entries. Their results cover values inside
        /// and outside range limits, a Greater comparison and non-finite values.
        /// </summary>
        public static QualityReportData GetExampleQualityReport()
        {
            var testData = new List<ITestData>
            {
                new TestData("P2", "Pe Zwei")
                {
                    // Result D1's value 4.9 lies between error min 4.5 and warning min 5. Result
                    // D2's value 12 lies below error min 15.
                    TestResultsList = new List<ITestResult>
                    {
                        new DoubleTestResult("D1", "Ergebnis 1")
                        {
                            Parameter = "Parameter 1",
                            ComparisonOperator = ComparisonOperator.Range,
                            NominalWarningMin = 5,
                            NominalWarningMax = 6,
                            NominalErrorMin = 4.5,
                            NominalErrorMax = 6.5,
                            Value = 4.9,
                            Unit = "nm"
                        },
                        new DoubleTestResult("D2", "Ergebnis 2")
                        {
                            Parameter = "Parameter 2",
                            ComparisonOperator = ComparisonOperator.Range,
                            NominalWarningMin = 17,
                            NominalWarningMax = 21,
                            NominalErrorMin = 15,
                            NominalErrorMax = 23,
                            Value = 12,
                            Unit = "counts"
                        }
                    }
                },
                new TestData("P4", "Pe Vier")
                {
                    TestResultsList = new List<ITestResult>
                    {
                        new DoubleTestResult("M7", "Ergebnis 73")
                        {
                            // Uses a Greater comparison against Nominal 5 with value 4, and no
                            // unit is set.
                            Parameter = "Parameter 7",
                            ComparisonOperator = ComparisonOperator.Greater,
                            Nominal = 5,
                            Value = 4
                        }
                    }
                },
                new TestData("PX", "Pe X")
                {
                    TestResultsList = new List<ITestResult>
                    {
                        new DoubleTestResult("Z1", "Ergebnis 19")
                        {
                            // Z1's value 19 lies inside the 17 to 21 warning range. Z2 to Z4 use
                            // NaN and negative and positive infinity with the same limits, so they
                            // test how non-finite values are handled.
                            Parameter = "Parameter 1",
                            ComparisonOperator = ComparisonOperator.Range,
                            NominalWarningMin = 17,
                            NominalWarningMax = 21,
                            NominalErrorMin = 15,
                            NominalErrorMax = 23,
                            Value = 19,
                            Unit = "counts"
                        },
                        new DoubleTestResult("Z2", "Ergebnis NaN")
                        {
                            Parameter = "Parameter 2",
                            ComparisonOperator = ComparisonOperator.Range,
                            NominalWarningMin = 17,
                            NominalWarningMax = 21,
                            NominalErrorMin = 15,
                            NominalErrorMax = 23,
                            Value = double.NaN,
                            Unit = "counts"
                        },
                        new DoubleTestResult("Z3", "Ergebnis NegativeInfinity")
                        {
                            Parameter = "Parameter 3",
                            ComparisonOperator = ComparisonOperator.Range,
                            NominalWarningMin = 17,
                            NominalWarningMax = 21,
                            NominalErrorMin = 15,
                            NominalErrorMax = 23,
                            Value = double.NegativeInfinity,
                            Unit = "counts"
                        },
                        new DoubleTestResult("Z4", "Ergebnis PositiveInfinity")
                        {
                            Parameter = "Parameter 4",
                            ComparisonOperator = ComparisonOperator.Range,
                            NominalWarningMin = 17,
                            NominalWarningMax = 21,
                            NominalErrorMin = 15,
                            NominalErrorMax = 23,
                            Value = double.PositiveInfinity,
                            Unit = "counts"
                        }
                    }
                },
            };

            // The object initializer runs after the constructor has filled TestData. QuantityUnit
            // repeats its "St" default.
            return new QualityReportData(testData)
            {
                ErrorText = "MMS - Endprüfung - P4 Streulicht a.T. *** TEST-ISSUE - BITTE LÖSCHEN ***",
                ErrorDescription = "*** TEST-ISSUE - BITTE LÖSCHEN ***",
                HtmlFormattedAdditionalErrorDescription = "<b>Hinweis: </b>Bei <b>P2</b> gab es Probleme mit dem <i>LWL</i>",
                ProductionJobNumber = "100006267339",
                MaterialNumberFromJob = "224001-9001-000",
                SerialNumbersEndProduct = "141887",
                MaterialNumberFromDefect = "224001-9001-000",
                SerialNumbersDefectUnit = "141887",
                Quantity = 1,
                QuantityUnit = "St",
                Workplace = "0113",
                ProcessStep = "Endprüfung",
            };
        }
    }
}
