/*
 * Guides the operator through the setup checklist of the current test block. The constructor binds
 * a checklist manager to the global checklist directory. ExecuteOperations works out the test
 * block id, loads that block's setup steps and shows each step in a dialog with back and skip
 * buttons. Missing data is only reported and the task continues. An exception lets the user retry
 * the task or abort to the summary page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CALREFEN.Babel;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.CheckList;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("TestSetup")]
    public class TcTaskTestSetup : TcTaskRegistrar
    {
        private readonly TestCenterCheckListManager _testCenterCheckListManager;

        public TcTaskTestSetup()
        {
            _testCenterCheckListManager =  new TestCenterCheckListManager(TestCenterTestManager.Instance.GetChecklistDirGlobal(), "CheckListDir");
        }

        public override TcTaskResult ExecuteOperations()
        {
            // Only attributes whose runtime type is exactly DeveloperTask count. A DeveloperTask's
            // TestRun overrides the current block's full id.
            var attributes = GetType().GetCustomAttributes(true)
                                                    .Where(a => a.GetType() == typeof(DeveloperTask))
                                                    .Select(a => a as DeveloperTask);
            var developerTask = attributes.FirstOrDefault();

            var currentTestBlock = DataContext.GetCurrentTestBlock();
            var testRunInfoString = currentTestBlock?.TestBlockIdShort;
            var testBlockIdFull = developerTask?.TestRun ?? currentTestBlock?.TestBlockIdFull;

            // Without an id, the user is told and the task still continues instead of aborting.
            if (testBlockIdFull == null)
            {
                var msg = "ErrorGetProfilesFromTestSpec";
                this.UILink.ShowUserMessage(msg, string.Empty, UserMessageType.Ok);
                LogError(msg.Localize());
                return TcTaskResult.Continue;
            }

            try
            {
                var setupList = new List<CheckListItem>();

                var state = _testCenterCheckListManager.TryGetSetupListByTestBlockId(testBlockIdFull, testRunInfoString, out setupList);
                // A null or empty state from the manager means this block has no setup list. That
                // is logged, not shown to the user.
                if (string.IsNullOrEmpty(state))
                {
                    var msg = "TcTaskTestSetup_Message_NoSetupListFound";
                    LogInfo(string.Format(msg.Localize(), testBlockIdFull));
                    return TcTaskResult.Continue;
                }

                int stepNum = 1;
                for (int index = 0; index < setupList.Count; index++)
                {
                    stepNum = index + 1;
                    var setupItem = setupList[index];
                    var message = "TcTaskTestSetup_Message_Setuplist";
                    var messageArgs = new string[2] { stepNum.ToString(), setupList.Count.ToString() };
                    var buttonType = UserMessageType.ContinueGoBackSkip;
                    // The first step gets the NoGoBack button set and the last step the NoContinue
                    // set. A single step is overridden below with the set that has neither.
                    if (index == 0)
                    {
                        buttonType = UserMessageType.ContinueNoGoBackSkip;
                    }
                    else if (index == setupList.Count - 1)
                    {
                        buttonType = UserMessageType.NoContinueGoBackSkip;
                    }

                    if (setupList.Count == 1)
                    {
                        buttonType = UserMessageType.NoContinueNoGoBackSkip;
                    }

                    var btnResult = UILink.ShowUserMessage(message, setupItem.Text, buttonType, setupItem.FileNameImage, 0, messageArgs);

                    // Button2 moves to the next step. ButtonOk steps back one, because the loop
                    // increment follows: index 3 becomes 1 and then 2, while index 0 becomes -1
                    // and then 0, repeating the first step. Any other result ends the checklist
                    // with Continue.
                    switch (btnResult)
                    {
                        case ButtonResult.Button2:
                            break;

                        case ButtonResult.ButtonOk:
                            index = Math.Max(index - 2, -1);
                            break;

                        case ButtonResult.Button3:
                        default:
                            return TcTaskResult.Continue;
                    }
                }

                return TcTaskResult.Continue;
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                var btnResult = this.UILink.ShowErrorMessage(UserMessageType.RetryCancel, ex.Message);
                if (btnResult == ButtonResult.ButtonOk)
                {
                    return TcTaskResult.Retry;
                }

                return TcTaskResult.AbortAndSummaryPage;
            }
        }

    }
}
