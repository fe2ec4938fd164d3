/*
 * Represents one test data entry whose results are stored as QualityReportTestResult wrappers.
 * TestResultsList is a read-only view derived from those wrappers. The constructor copies Name and
 * Identifier and wraps each result, so only the wrapper list is serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Newtonsoft.Json;

namespace EvraFen.QualityReports
{
    public class QualityReportTestData : TestDataBase
    {
        /// <summary>
        /// JsonIgnore keeps this view out of the JSON. The getter builds a new list on every call,
        /// so adding to that list does not change the wrappers. The setter always throws.
        /// </summary>
        [JsonIgnore]
        public override List<ITestResult> TestResultsList
        {
            // A wrapper holding neither a double nor a string result gives a null entry in this
            // list.
            get => QualityReportTestResults.Select(qualityReportTestResult => qualityReportTestResult.TestResult).ToList();
            set => throw new NotSupportedException("Use property QualityReportTestResults instead.");
        }

        public List<QualityReportTestResult> QualityReportTestResults { get; set; } = new List<QualityReportTestResult>();

        public QualityReportTestData()
        {
        }

        public QualityReportTestData(ITestData testData)
        {
            if (testData == null)
            {
                throw new ArgumentNullException(nameof(testData));
            }

            Name = testData.Name;
            Identifier = testData.Identifier;

            // A null TestResultsList makes the foreach throw NullReferenceException.
            foreach (ITestResult tstResult in testData.TestResultsList)
            {
                // A null result element makes the wrapper constructor throw ArgumentNullException.
                QualityReportTestResults.Add(new QualityReportTestResult(tstResult));
            }
        }
    }
}
