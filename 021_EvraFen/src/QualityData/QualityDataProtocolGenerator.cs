/*
 * Turns an IQualityDataStore into a PDF device test protocol. CreateProtocol builds two ReportData
 * blocks, one holding a single issue of header fields and one holding an issue for each shown test
 * result, and passes them to the injected PdfReportGenerator together with a ReportConfig and a
 * file name. Each block has a ReportFilter whose HtmlTarget key picks where the template places
 * its issues. Values reach the template as named IssueCustomField entries, and several of them
 * already hold HTML markup. The store's Date sets the report date, the readable header date and
 * the file name timestamp.
 */
using System;
using System.Collections.Generic;
using EvraFen.Data;
using EvraFen.ReportGenerator;
using EvraFen.Utilities;
using String = System.String;

namespace EvraFen.QualityData
{
    public class QualityDataProtocolGenerator
    {
        /// <summary>
        /// The only instance state. It is set once by the constructor and used only by
        /// CreateProtocol.
        /// </summary>
        private readonly PdfReportGenerator _pdfReportGenerator;

        /// <summary>
        /// Names the report template. The two keys below are the HtmlTarget values that route the
        /// metadata block and the test data block.
        /// </summary>
        private const string TemplateName = "DeviceTestProtocol";
        private const string MetaDataHtmlTargetKey = "MetaDataIssues";
        private const string TestDataHtmlTargetKey = "TestDataIssues";

        public QualityDataProtocolGenerator(PdfReportGenerator pdfReportGenerator)
        {
            _pdfReportGenerator = pdfReportGenerator;
        }

        /// <summary>
        /// Returns whatever the PDF generator returns for the report. QvId becomes the title, and
        /// Date serves as both report time and the file name timestamp.
        /// </summary>
        public string CreateProtocol(IQualityDataStore qualityDataStore, String outputDirectory)
        {
            ReportDataCollection reportDataCollection = CreateReportDataCollection(qualityDataStore);

            var reportConfig = new ReportConfig();
            reportConfig.Template = TemplateName;
            reportConfig.ReportDateTime = qualityDataStore.Date;
            reportConfig.Title = qualityDataStore.QvId;

            // The file name comes from GetProtocolFileName, so the store's Configuration,
            // SerialNumber and Date decide it.
            return _pdfReportGenerator.CreateReport(reportConfig, reportDataCollection, outputDirectory, GetProtocolFileName(qualityDataStore));
        }

        private ReportDataCollection CreateReportDataCollection(IQualityDataStore qualityDataStore)
        {
            // The collection initializer adds the metadata block first and the test data block
            // second.
            var reportDataCollection = new ReportDataCollection
            {
                CreateProtocolMetaData(qualityDataStore),
                CreateProtocolTestData(qualityDataStore)
            };

            return reportDataCollection;
        }

        /// <summary>
        /// Packs every header value into one Issue, so the metadata target receives a single entry
        /// with many named fields.
        /// </summary>
        private static ReportData CreateProtocolMetaData(IQualityDataStore qualityDataStore)
        {
            var reportFilter = new ReportFilter
            {
                Mode = Gemini.FilterMode.List,
                HtmlTarget = MetaDataHtmlTargetKey
            };

            Issue issue = new Issue
            {
                Title = "" // Must not be null
            };
            issue.AdditionalProperties.Add(new IssueCustomField("ClearName", qualityDataStore.ClearName));
            issue.AdditionalProperties.Add(new IssueCustomField("ClearNameDescription", qualityDataStore.ClearNameDescription));
            issue.AdditionalProperties.Add(new IssueCustomField("Configuration", qualityDataStore.Configuration));

            // The "???" StatusUnknown markup is the fallback for any store status the switch does
            // not list, such as Unknown.
            string htmlCompleteStatus = "<div class=\"CompleteStatus StatusUnknown\">???</div>";
            switch (qualityDataStore.Status)
            {
                case TestStatus.Passed:
                    htmlCompleteStatus = "<div class=\"CompleteStatus StatusPassed\">PASSED</div>";
                    break;
                case TestStatus.Warning:
                    htmlCompleteStatus = "<div class=\"CompleteStatus StatusWarning\">WARNING</div>";
                    break;
                case TestStatus.Failed:
                    htmlCompleteStatus = "<div class=\"CompleteStatus StatusFailed\">FAILED</div>";
                    break;
                case TestStatus.Incomplete:
                    htmlCompleteStatus = "<div class=\"CompleteStatus StatusIncomplete\">INCOMPLETE</div>";
                    break;
            }
            issue.AdditionalProperties.Add(new IssueCustomField("CompleteStatus", htmlCompleteStatus));

            DateTime dateTime = qualityDataStore.Date;
            issue.AdditionalProperties.Add(new IssueCustomField("Date", DateTimeUtility.GetReadableTimeStampWithoutMilliseconds(dateTime)));
            issue.AdditionalProperties.Add(new IssueCustomField("Operator", qualityDataStore.Operator));
            issue.AdditionalProperties.Add(new IssueCustomField("Order", qualityDataStore.Order));
            // A non-breaking space stands in for missing text. Only the first entry of
            // CommentsList is shown, and later comments are ignored.
            string commentValue = "&nbsp;";
            if (qualityDataStore.CommentsList.Count > 0)
            {
                commentValue = qualityDataStore.CommentsList[0].Comment;
            }
            issue.AdditionalProperties.Add(new IssueCustomField("CommentValue", commentValue));
            // Exactly ten component slots, thirty fields in all, are always written. With 3
            // components, slots 1 to 3 get their data and slots 4 to 10 get "&nbsp;". Components
            // past the tenth are dropped.
            for (int i = 0; i < 10; i++)
            {
                String componentName = "&nbsp;";
                String componentMaterialNumber = "&nbsp;";
                String componentSerialNumber = "&nbsp;";
                if (qualityDataStore.ComponentsList.Count > i)
                {
                    componentName = qualityDataStore.ComponentsList[i].Name;
                    componentMaterialNumber = qualityDataStore.ComponentsList[i].MaterialNumber;
                    componentSerialNumber = qualityDataStore.ComponentsList[i].SerialNumber;
                }
                // Field names count from 1, so index 0 yields Component1Name,
                // Component1MaterialNumber and Component1SerialNumber.
                issue.AdditionalProperties.Add(new IssueCustomField($"Component{i + 1}Name", componentName));
                issue.AdditionalProperties.Add(new IssueCustomField($"Component{i + 1}MaterialNumber", componentMaterialNumber));
                issue.AdditionalProperties.Add(new IssueCustomField($"Component{i + 1}SerialNumber", componentSerialNumber));
            }

            return new ReportData(reportFilter, new List<Issue> { issue });
        }

        /// <summary>
        /// Creates one issue for each test result whose status is not Unknown, NominalValueMissing
        /// or Tracking. All of these issues go to the test data target in store order.
        /// </summary>
        private static ReportData CreateProtocolTestData(IQualityDataStore qualityDataStore)
        {
            var reportFilter = new ReportFilter
            {
                Mode = Gemini.FilterMode.List,
                HtmlTarget = TestDataHtmlTargetKey
            };

            var issues = new List<Issue>();
            // The counter grows once per test data entry even when all of that entry's results are
            // filtered out. If the second of three entries has only Tracking results, the chapters
            // read "1 …" and "3 …".
            int chapterIndex = 1;
            foreach (ITestData testData in qualityDataStore.TestDataList)
            {
                // Reset for each test data entry, so hiding a repeated name never carries over
                // into the next chapter.
                string lastName = null;
                foreach (ITestResult testResult in testData.TestResultsList)
                {
                    if (testResult.Status != TestStatus.Unknown && testResult.Status != TestStatus.NominalValueMissing && testResult.Status != TestStatus.Tracking)
                    {
                        var issue = new Issue();

                        issue.Chapter = $"{chapterIndex} {testData.Name}";

                        string resultName = testResult.Name;
                        // A non-blank name that matches the previous shown result's name, compared
                        // case-sensitively, is blanked so it appears only once. Names "Dist",
                        // "Dist", "Temp" become "Dist", "", "Temp". Filtered results never update
                        // lastName.
                        if (!string.IsNullOrWhiteSpace(lastName) && !string.IsNullOrWhiteSpace(resultName) && resultName.Equals(lastName))
                        {
                            lastName = resultName;
                            resultName = string.Empty;
                        }
                        else
                        {
                            lastName = resultName;
                        }
                        issue.AdditionalProperties.Add(new IssueCustomField("ResultName", resultName));
                        issue.AdditionalProperties.Add(new IssueCustomField("ResultParameter", testResult.Parameter));
                        issue.AdditionalProperties.Add(new IssueCustomField("ResultOperator", testResult.HtmlEncodedComparisonOperator));
                        issue.AdditionalProperties.Add(new IssueCustomField("ResultUnit", testResult.Unit));
                        issue.AdditionalProperties.Add(new IssueCustomField("ResultNominalWithUnit", testResult.FormattedNominalValueWithUnit));
                        issue.AdditionalProperties.Add(new IssueCustomField("ResultValueWithUnit", testResult.FormattedValueWithUnit));

                        // Statuses that pass the filter but are not listed, such as Info, keep the
                        // empty string and show no status marker.
                        var resultStatusHtml = string.Empty;
                        switch (testResult.Status)
                        {
                            case TestStatus.Passed:
                                resultStatusHtml = "<div class=\"StatusPassed\">Ok</div>";
                                break;
                            case TestStatus.Warning:
                                resultStatusHtml = "<div class=\"StatusWarning\">Wa</div>";
                                break;
                            case TestStatus.Failed:
                                resultStatusHtml = "<div class=\"StatusFailed\">X</div>";
                                break;
                            case TestStatus.Incomplete:
                                resultStatusHtml = "<div class=\"StatusIncomplete\">?</div>";
                                break;
                            default:
                                break;
                        }
                        issue.AdditionalProperties.Add(new IssueCustomField("ResultStatus", resultStatusHtml));

                        issues.Add(issue);
                    }
                }
                chapterIndex++;
            }

            return new ReportData(reportFilter, issues);
        }

        /// <summary>
        /// Builds "PP_" + Configuration + "_" + SerialNumber + "_" + file name timestamp + ".pdf".
        /// CreateProtocol uses this same method, so both always agree on the name.
        /// </summary>
        public string GetProtocolFileName(IQualityDataStore qualityDataStore)
        {
            DateTime dateTime = qualityDataStore.Date;
            return "PP_" + qualityDataStore.Configuration + "_" + qualityDataStore.SerialNumber + "_" + DateTimeUtility.GetFileNameTimeStampWithoutMilliseconds(dateTime) + ".pdf";
        }
    }
}
