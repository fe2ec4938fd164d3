/*
 * Shows one entry per test block with its status, which block is active, and a visibility flag.
 * InitializeTestProgressList fills it from the check-protocol rows and makes it visible, and
 * ResetTestProgressList clears and hides it. SetActiveTestBlock and FinishActiveTestBlock move the
 * active marker and set a finished block's status. TestProgressInfo raises no change
 * notifications, so both methods replace the collection with a copy so bindings see the change.
 */
using CALREFEN.UI.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tool.TestCenter.ViewModel.Component
{
    using global::Tool.TestCenter.Core.Logging;
    using EvraFen.QualityData;
    using CALREFEN.Common.Extensions;
    using Microsoft.IdentityModel.Tokens;
    using System.Linq;

    public class TestProgressViewModel : ViewModelBase
    {
        public class TestProgressInfo
        {
            public string TestProgressName { get; set; }

            public string TestBlockName { get; set; }

            public TestStatus Status { get; set; }

            /// <summary>
            /// Text such as "Block A : Incomplete", built from the block name and the status
            /// value's name.
            /// </summary>
            public string TestProgressToolTip => TestBlockName + " : " + Status;

            public bool IsActiveTestBlock { get; set; }
        }

        private bool _isVisible;

        public ObservableCollection<TestProgressInfo> _testProgressList;

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public ObservableCollection<TestProgressInfo> TestProgressList
        {
            get
            {
                return _testProgressList;
            }
            set
            {
                _testProgressList = value;
                OnPropertyChanged(nameof(TestProgressList));
            }
        }

        public void FinishActiveTestBlock(TestStatus status)
        {
            // Nothing to finish when the list is null or empty, for example after
            // ResetTestProgressList.
            if (TestProgressList.IsNullOrEmpty())
            {
                return;
            }
            // Only the first active entry is finished; SetActiveTestBlock leaves at most one entry
            // active.
            var activeTestBlockInfo = TestProgressList.FirstOrDefault(item => item.IsActiveTestBlock);

            if (activeTestBlockInfo == null)
            {
                LogWarn("No active test block found");
                return;
            }

            activeTestBlockInfo.Status = status;
            activeTestBlockInfo.IsActiveTestBlock = false;

            TestProgressList = new ObservableCollection<TestProgressInfo>(TestProgressList);
        }

        public void SetActiveTestBlock(global::Tool.TestCenter.Tests.ProtocolCheck.TestBlockInfo tbi)
        {
            if (TestProgressList == null || TestProgressList.Count == 0)
            {
                LogWarn("TestProgressList is null or empty");
                return;
            }

            // Every active flag is cleared first, so at most one entry is active afterwards.
            TestProgressList.Where(item => item.IsActiveTestBlock).ToList().ForEach(item => item.IsActiveTestBlock = false); // resetActive

            // Matches on the short block id. If no item matches, the result is null and a warning
            // is logged.
            var newActiveItem = TestProgressList.FirstOrDefault(item => item.TestProgressName==tbi.TestBlockIdShort);

            if (newActiveItem == null)
            {
                LogWarn("No matching test block found");
            }
            else
            {
                newActiveItem.IsActiveTestBlock = true;
            }

            // The list is rebuilt even when no match was found, because the old active flags were
            // already cleared.
            TestProgressList = new ObservableCollection<TestProgressInfo>(TestProgressList);
        }

        public void InitializeTestProgressList(IList<CheckProtocolProgress.CheckProtocolProgressListItemViewModel> testProgressInfoList)
        {
            // Each call starts a new collection, dropping previous entries and active flags, so
            // SetActiveTestBlock must be called again afterwards.
            TestProgressList = new ObservableCollection<TestProgressInfo>();

            foreach (var item in testProgressInfoList)
            {
                // TestProgressName holds the short block id that SetActiveTestBlock matches
                // against.
                this.TestProgressList.Add(new TestProgressInfo()
                {
                    TestProgressName = item.TestBlock,
                    TestBlockName = item.TestBlockName,
                    Status = item.TestBlockState
                });
            }

            IsVisible = true;

            OnPropertyChanged(nameof(TestProgressList));
        }

        public void ResetTestProgressList()
        {
            // With a null list, FinishActiveTestBlock returns silently and SetActiveTestBlock logs
            // a warning.
            TestProgressList = null;
            IsVisible = false;
        }

        protected void LogWarn(string message, string context = null)
        {
            if (context == null)
            {
                context = nameof(TestProgressViewModel);
            }

            TcLog4NetWrapper.LogWarn(message, context);
        }
    }
}
