/*
 * Collects one device's quality record: identifying header fields plus lists of comments,
 * components, equipment and tests. The overall Status is recomputed on each read by merging every
 * test's status, and each test's status in turn comes from its own results. GetTestResult finds
 * one result by test identifier and result identifier.
 */
namespace EvraFen.QualityData.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;


    public class QualityDataStore : IQualityDataStore
    {
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Composite key of configuration, serial number, and the date as zero-padded
        /// year-month-day and hour:minute:second, independent of the current culture. A null
        /// Configuration or SerialNumber leaves an empty segment between the slashes.
        /// </summary>
        public string QvId => $"{Configuration}/{SerialNumber}/{Date.Year:D4}-{Date.Month:D2}-{Date.Day:D2}/{Date.Hour:D2}:{Date.Minute:D2}:{Date.Second:D2}";

        public string MaterialNumber { get; set; }
        public string SerialNumber { get; set; }
        public DateTime Date { get; set; }
        public string Configuration { get; set; }
        public string ClearName { get; set; }
        public string ClearNameDescription { get; set; }
        public string Order { get; set; }
        public string Operator { get; set; }
        public string Computer { get; set; }
        public string DriverVersion { get; set; }
        public string MacroVersion { get; set; }
        public string SpecVersion { get; set; }
        public string ApplicationMode { get; set; }
        public TestStatus Status
        {
            get
            {
                // Starts from Passed, so an empty test list reports Passed; each test's status is
                // merged in through TestStatusChecker in list order.
                var resultant = TestStatus.Passed;

                foreach (var test in TestDataList)
                {
                    resultant = TestStatusChecker.GetOverallStatusTestStatus(resultant, test.Status);
                }

                return resultant;
            }
        }


        /// <summary>
        /// Lists start empty rather than null, so callers can add to them right away.
        /// </summary>
        public List<ITestComment> CommentsList { get; set; } = new List<ITestComment>();
        public List<ITestComponent> ComponentsList { get; set; } = new List<ITestComponent>();
        public List<ITestEquipment> EquipmentsList { get; set; } = new List<ITestEquipment>();
        public List<ITestData> TestDataList { get; set; } = new List<ITestData>();


        public QualityDataStore()
        {
        }

        /// <summary>
        /// Copies header fields one by one but shares the four list instances rather than copying
        /// them, so items added to either store appear in both. The argument must not be null.
        /// </summary>
        public QualityDataStore(IQualityDataStore qualityDataStore)
        {
            DeviceType = qualityDataStore.DeviceType;

            MaterialNumber = qualityDataStore.MaterialNumber;
            SerialNumber = qualityDataStore.SerialNumber;
            Date = qualityDataStore.Date;

            Order = qualityDataStore.Order;
            Operator = qualityDataStore.Operator;
            Computer = qualityDataStore.Computer;

            DriverVersion = qualityDataStore.DriverVersion;
            MacroVersion = qualityDataStore.MacroVersion;
            SpecVersion = qualityDataStore.SpecVersion;
            ClearName = qualityDataStore.ClearName;
            ClearNameDescription = qualityDataStore.ClearNameDescription;

            Configuration = qualityDataStore.Configuration;
            ApplicationMode = qualityDataStore.ApplicationMode;

            CommentsList = qualityDataStore.CommentsList;
            ComponentsList = qualityDataStore.ComponentsList;
            EquipmentsList = qualityDataStore.EquipmentsList;
            TestDataList = qualityDataStore.TestDataList;
        }



        public ITestResult GetTestResult(string testIdentifier, string resultIdentifier)
        {
            return GetTestResult(this, testIdentifier, resultIdentifier);
        }

        /// <summary>
        /// Blank or whitespace identifiers throw ArgumentNullException, not only null ones.
        /// Matching uses ordinal, case-sensitive equality and takes the first match, so later
        /// entries with a duplicate identifier are never returned. Null comes back when either the
        /// test or the result is not found.
        /// </summary>
        public static ITestResult GetTestResult(IQualityDataStore qualityDataStore, string testIdentifier, string resultIdentifier)
        {
            if (qualityDataStore == null)
            {
                throw new ArgumentNullException(nameof(qualityDataStore));
            }
            if (string.IsNullOrWhiteSpace(testIdentifier))
            {
                throw new ArgumentNullException(nameof(testIdentifier));
            }
            if (string.IsNullOrWhiteSpace(resultIdentifier))
            {
                throw new ArgumentNullException(nameof(resultIdentifier));
            }

            var test = qualityDataStore.TestDataList.FirstOrDefault(t => t.Identifier.Equals(testIdentifier));

            if (test == null)
            {
                return null;
            }
            else
            {
                return test.TestResultsList.FirstOrDefault(r => r.Identifier.Equals(resultIdentifier));
            }
        }


        /// <summary>
        /// Date is formatted in the current culture here, and Status is recomputed over all tests
        /// on every call.
        /// </summary>
        public override string ToString()
        {
            return $"[{Configuration}] {SerialNumber} / {Date} ({Status})";
        }
    }
}
