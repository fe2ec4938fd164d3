/*
 * Stores an optional user comment from the summary page in the quality data store. SaveComment
 * replaces any existing comments with this single one and turns line breaks into spaces. It then
 * saves the store and logs whether saving worked; without a store it only logs a warning.
 */
using EvraFen.QualityData.Data;
using EvraFen.QualityData;
using System.Collections.Generic;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Workflow.DeliveryTest;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("TC-SUM.01")]
    public class TcTaskSummaryPageFsMode : TcTaskDelivery
    {
        #region Methods

        internal void SaveComment(string optionalUserComment)
        {
            var tcQualityDataStore = TcQualityDataStore;
            if (tcQualityDataStore == null)
            {
                LogWarn($"{nameof(TcQualityDataStore)} is null.");
                return;
            }
            tcQualityDataStore.CommentsList = new List<ITestComment>();
            var aComment = new TestComment();
            aComment.Comment = optionalUserComment.ReplaceLineEndings(" ");
            tcQualityDataStore.CommentsList.Add(aComment);
            if (SaveQualityDataStore(tcQualityDataStore))
                LogInfo("Custom User Comment saved.");
            else
                LogWarn($"Could not save User Comment in {nameof(TcQualityDataStore)}.");
        }
        #endregion Methods
    }

}
