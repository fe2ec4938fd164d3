/*
 * Extends the user message step with a table of test results. UpdateTestData turns each result of
 * an ITestData into a display row with decoded text and a status icon, then replaces TestDataList
 * and announces the change.
 */
using CALREFEN.Babel;
using Tool.TestCenter.ViewModel.Generic.Common;
using EvraFen.QualityData;
using System;
using System.Web;

namespace Tool.TestCenter.ViewModel.Generic
{
    public class TestSpecTestDataViewModel : UserMessageViewModel, IGenericContent
    {
        public TestSpecTestDataViewModel()
        {
            
        }

        public TestDataListViewModel TestDataList { get; set; }

        /// <summary>
        /// Builds a fresh collection on each call rather than updating the old list; a null
        /// iTestData throws when its results are read.
        /// </summary>
        public void UpdateTestData(ITestData iTestData)
        {
            TestDataItemCollection testItems = new();

            foreach (ITestResult itemResult in iTestData.TestResultsList)
            {
                // "&equals;" is mapped to "=" by hand, compared ignoring case; other operators go
                // through HtmlDecode.
                string htmlEncodedComparisonOperator = string.Compare(itemResult.HtmlEncodedComparisonOperator, "&equals;",
                    StringComparison.InvariantCultureIgnoreCase) == 0
                    ? "="
                    : HttpUtility.HtmlDecode(itemResult.HtmlEncodedComparisonOperator);

                TestStatus status = itemResult.Status;

                // Passed shows only the success icon and Warning only the warning icon. Skipped
                // shows no icon, and any other status, such as a failure, shows the error icon.
                var testItem = new TestDataItem
                {
                    Header = itemResult.Name,
                    Category = HttpUtility.HtmlDecode(itemResult.Parameter),
                    ComparisonOperator = htmlEncodedComparisonOperator,
                    FormattedNominal = itemResult.FormattedNominalValueWithUnit,
                    FormattedActual = itemResult.FormattedValueWithUnit,
                    ShowErrorIcon = status is not (TestStatus.Passed or TestStatus.Skipped or TestStatus.Warning),
                    ShowWarningIcon = status is TestStatus.Warning,
                    ShowSuccessIcon = status is TestStatus.Passed
                };

                testItems.Add(testItem);
            }

            // The list view model receives this instance as its first argument.
            TestDataList = new TestDataListViewModel(this, testItems);

            // TestDataList is an auto-property with no notification of its own, so the change is
            // raised here.
            OnPropertyChanged(nameof(TestDataList));
        }
    }
}
