/*
 * Walks the operator through the digital checklist for the current test block, one dialog per
 * item. Each answer is recorded as a string result in the quality data store under the task's
 * identifier, and each answered item is saved at once. An unrecognized answer stops the walk.
 * After the loop the summary row is recomputed and saved. The protocol initial test data hook
 * seeds the store with that summary row, whose nominal is the item count.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.CheckList;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.MouseControl;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("CheckList")]
    public class TcTaskCheckList : TcTaskRegistrar
    {
        const string RESULT_OK = "OK";
        const string RESULT_NOK = "NOK";
        const string RESULT_FIXED = "FIXED";
        const string RESULT_UNKNOWN = "UNKNOWN";
        /// <summary>
        /// Evaluates to "OK|FIXED" and becomes the nominal of every item result.
        /// </summary>
        const string RESULT_NOMINAL = RESULT_OK + "|" + RESULT_FIXED;

        private const string TestDescription = "Digital Checklist";
        /// <summary>
        /// Identifier of the summary row, which the per-item counts leave out.
        /// </summary>
        private const string IdSummaryRow = "CLRESUM";

        /// <summary>
        /// Built when the task is constructed, so TestCenterTestManager.Instance must exist by
        /// then.
        /// </summary>
        private readonly TestCenterCheckListManager _testCenterCheckListManager =
            new TestCenterCheckListManager(TestCenterTestManager.Instance.GetChecklistDirGlobal(),
                "CheckListDir");

        public TcTaskCheckList()
        {
        }

        public override TcTaskResult ExecuteOperations()
        {
            // A DeveloperTask attribute on the runtime type can supply a TestRun, which overrides
            // the block's full id.
            var developerTask = this.GetType().GetCustomAttributes(true).Where(a => a.GetType() == typeof(DeveloperTask))
                .Select(a => a as DeveloperTask)
                .FirstOrDefault();

            var testBlock = DataContext.GetCurrentTestBlock();
            string testBlockId = testBlock?.TestBlockIdShort;
            string runIdToTest = developerTask?.TestRun ?? testBlock?.TestBlockIdFull;

            try
            {
                // When there is neither a developer run nor a current block, the operator is told
                // and the task moves to a new device.
                if (runIdToTest == null)
                {
                    string msg = "ErrorGetProfilesFromTestSpec";
                    UILink.ShowUserMessage(msg, string.Empty, UserMessageType.Ok, null);
                    LogError(msg.Localize());
                    return TcTaskResult.AbortAndNewDevice;
                }

                // An empty path means no checklist: a status message is shown, the task waits two
                // seconds and continues without results.
                if (string.IsNullOrEmpty(_testCenterCheckListManager.TryGetCheckListByTestBlockId(runIdToTest, testBlockId, out var checkListItems)))
                {
                    string msgKey = "TcTaskCheckList_Message_NoCheckListFound{0}";
                    UILink.ShowStatusMessage(msgKey, false, new string[] { runIdToTest });
                    Thread.Sleep(2000);
                    return TcTaskResult.Continue;
                }

                // One-based position shown in the dialog, e.g. item 1 of 5; it advances only after
                // an item is saved.
                int itemCount = 1;

                bool isNok = false;

                foreach (var checkListItem in checkListItems)
                {
                    MouseControl.ResetCursor();

                    var msgKey = "TcTaskCheckList_Message_Checklist{0}{1}{2}";
                    string[] args = {
                        itemCount.ToString(),
                        checkListItems.Count.ToString(),
                        checkListItem.Text
                    };
                    var result = UILink.ShowUserMessage(string.Empty, msgKey, UserMessageType.OkNokFixed, checkListItem.FileNameImage, 0, null, args);

                    string itemResult;

                    // Button2 means NOK and Button3 means FIXED. Both NOK and any unrecognized
                    // button mark the run as failed.
                    switch (result)
                    {
                        case ButtonResult.Button2:
                            itemResult = RESULT_NOK;
                            isNok = true;
                            break;

                        case ButtonResult.Button3:
                            itemResult = RESULT_FIXED;
                            break;

                        case ButtonResult.ButtonOk:
                            itemResult = RESULT_OK;
                            break;

                        default:
                            itemResult = RESULT_UNKNOWN;
                            isNok = true;
                            break;
                    }

                    // An unrecognized answer ends the walk before saving, so that item and all
                    // later ones stay unrecorded; the summary is still updated below.
                    if (itemResult == RESULT_UNKNOWN)
                    {
                        break;
                    }

                    MouseControl.SetCursorWait();
                    TryUpdateQualityDataStoreByChecklistItem(checkListItem, itemResult);

                    itemCount += 1;
                }

                UILink.ShowStatusMessage("ActionSaving", true);
                TryUpdateQualityDataStoreResultSum();
                UILink.ShowStatusMessage("", false);

                // NOK does not stop the walk, but any NOK or unrecognized answer makes the task
                // return AbortAndErrorResult.
                return isNok ? TcTaskResult.AbortAndErrorResult : TcTaskResult.Continue;
            }
            catch (Exception e)
            {
                LogError(e.Message);
                var buttonResult = UILink.ShowErrorMessage(UserMessageType.RetryCancel, e.Message);
                // ButtonOk from the retry/cancel dialog reruns the task; any other answer goes to
                // the summary page.
                if (buttonResult == ButtonResult.ButtonOk)
                {
                    return TcTaskResult.Retry;
                }

                return TcTaskResult.AbortAndSummaryPage;
            }
        }

        /// <summary>
        /// In case of protocol resume first try to get existing <see cref="EvraFen.QualityData.ITestData"/> from DB.
        /// </summary>
        /// <param name="testBlock">The test block info to get the initial test data.</param>
        /// <returns>The initial test data from DB or <c>null</c>.</returns>
        public override EvraFen.QualityData.ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            // Same lookup as in ExecuteOperations; without a checklist there is no initial test
            // data.
            var checkListFile = _testCenterCheckListManager.TryGetCheckListByTestBlockId(testBlock.TestBlockIdFull, testBlock.TestBlockIdShort, out var checkListItems);
            if (string.IsNullOrEmpty(checkListFile))
            {
                return null;
            }

            var testData = new TestData
            {
                Name = TestDescription,
                Identifier = DatabaseIdentifier
            };

            // The nominal is the item count, e.g. "5" for five items; the value stays empty until
            // items are recorded.
            var summaryTestData = new StringTestResult
            {
                Identifier = IdSummaryRow,
                Name = $"Checkpoints completed ({Path.GetFileName(checkListFile)})",
                ComparisonOperator = EvraFen.QualityData.ComparisonOperator.SboMessageAlwaysPass,
                Nominal = checkListItems.Count.ToString(),
                Value = string.Empty,
            };

            testData.TestResultsList.Add(summaryTestData);

            return testData;
        }


        #region TcQualityDataStore
        private void TryUpdateQualityDataStoreByChecklistItem(CheckListItem item, string checkResult)
        {
            var qualityDataStore = TcQualityDataStore;
            if (qualityDataStore == null)
            {
                // No reference measurement running.
                // No saving neccessary.
                return;
            }
            var testData = qualityDataStore.GetTestDataByIdentifier(DatabaseIdentifier);
            if (testData?.TestResultsList == null)
            {
                return;
            }

            // E.g. item ID 7 gives CLID7.
            string resultIdentifier = $"CLID{item.ID}";

            var testResult = testData.TestResultsList.FirstOrDefault(x => x.Identifier.Equals(resultIdentifier));
            if (testResult == null)
            {
                // add new result
                testResult = new StringTestResult()
                {
                    Identifier = resultIdentifier,
                    ComparisonOperator = EvraFen.QualityData.ComparisonOperator.SboMessageOkAndFailed,
                    Nominal = RESULT_NOMINAL,
                    Name = item.Text,
                    Value = checkResult,
                };

                testData.TestResultsList.Add(testResult);

                // The summary value becomes the result count minus the summary row, e.g. the
                // summary plus three items gives "3". It is updated only when an item is first
                // added.
                var sumResult = testData.TestResultsList.OfType<StringTestResult>().FirstOrDefault(x => x.Identifier.Equals(IdSummaryRow));
                if (sumResult != null)
                {
                    sumResult.Value = (testData.TestResultsList.Count - 1).ToString(); // don't count summation line
                }
            }
            else
            {
                // result already existed
                if (testResult is StringTestResult stringResult)
                {
                    stringResult.Value = checkResult;
                }
            }

            // Saved after every item, so earlier answers are stored even if the walk stops later.
            SaveQualityDataStore(qualityDataStore);
        }

        private void TryUpdateQualityDataStoreResultSum()
        {
            var qualityDataStore = TcQualityDataStore;
            if (qualityDataStore == null)
            {
                // No reference measurement running.
                // No saving neccessary.
                return;
            }
            var testData = qualityDataStore.GetTestDataByIdentifier(DatabaseIdentifier);
            if (testData?.TestResultsList == null || testData.TestResultsList.Count == 0)
            {
                // nothing to do
                return;
            }

            // Counts the non-summary results whose Status is not Unknown, e.g. four items with
            // three known statuses give "3", which replaces the summary value.
            int nok = 0;
            foreach (var item in testData.TestResultsList)
            {
                if (IdSummaryRow.Equals(item.Identifier))
                    continue;

                if (item.Status != EvraFen.QualityData.TestStatus.Unknown)
                    nok += 1;
            }
            var sumResult = qualityDataStore.GetTestResultByIdentifier(IdSummaryRow, testData) as StringTestResult;
            if (sumResult != null)
            {
                sumResult.Value = nok.ToString();
            }

            if (SaveQualityDataStore(qualityDataStore))
            {
                LogInfo("TryUpdateQualityDataStoreResultSum saved.");
            }
        }
        #endregion
    }
}
