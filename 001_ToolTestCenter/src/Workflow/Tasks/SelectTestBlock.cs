/*
 * Turns the activated test blocks given to Initialize into TestBlockInfos filtered by the
 * context's test mode, then builds one TestSpecProfile per remaining block. Initialize must run
 * before ExecuteOperations, since it supplies the list being filtered. DEL mode skips all work.
 * Any failure, including an empty filter result, surfaces as a GetProfilesFromTestSpec error that
 * wraps the cause.
 */
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("TC-GEN.02")]
    public class SelectTestBlock : TcCenterTaskBase
    {
        public SelectTestBlock()
        {
        }

        /// <summary>
        /// Replaces the profiles before the base logging, so a reset task exposes an empty list
        /// rather than null; TestBlockInfos is left as it was.
        /// </summary>
        public override void OnResetData()
        {
            TestSpecProfiles = new List<TestSpecProfile>();
            base.OnResetData();
        }

        List<TestBlockInfo> _filteredAndActivatedTestBlocks;
        ISpectrometerDevice _spectrometerDevice;
        public void Initialize(ISpectrometerDevice spectrometerDevice, List<TestBlockInfo> filteredTestBlocks)
        {
            _spectrometerDevice = spectrometerDevice;
            // Only activated blocks are kept, as TestSpecDataHelper selects them from the filtered
            // list.
            _filteredAndActivatedTestBlocks = TestSpecDataHelper.GetActivatedTestBlockInfos(filteredTestBlocks);
        }
        public override TcTaskResult ExecuteOperations()
        {
            if (DataContext.TestMode == TestCenterTestMode.DEL)
            {
                LogInfo($"{DataContext.TestMode} will be ignored");
                return TcTaskResult.AbortAndNext;
            }

            try
            {
                // For Unknown mode the filter receives DEL and false instead of the context mode
                // and true.
                bool unknownMode = DataContext.TestMode == TestCenterTestMode.Unknown;
                TestBlockInfos = GeneralDataContext.GetTestBlocksFilteredByTestMode(
                    _filteredAndActivatedTestBlocks, unknownMode ? TestCenterTestMode.DEL : DataContext.TestMode, !unknownMode
                    );
                
                if (TestBlockInfos == null || TestBlockInfos.Count == 0)
                {
                    // This exception is raised inside the try, so the catch below rewraps it as
                    // GetProfilesFromTestSpec, with this exception as the inner one.
                    throw new TcTaskOperationException(TcTaskErrorNumber.NoProfilesFoundInTestSpec,
                      GetLocalizableErrorMsg(TcTaskErrorNumber.NoProfilesFoundInTestSpec));
                }

                bool isInProfiledMode = _spectrometerDevice is ProfiledDevice;
                TestSpecProfiles = new List<TestSpecProfile>();
                foreach (var testBlock in TestBlockInfos)
                {
                    // A profiled spectrometer uses the block's profile as the localization key;
                    // any other device uses the block name.
                    string profileLocalizationKey = isInProfiledMode ? testBlock.Profile : testBlock.TestBlockName;
                    var spec = new TestSpecProfile(testBlock.TestBlockIdFull, testBlock.Profile, profileLocalizationKey, isInProfiledMode);

                    TestSpecProfiles.Add(spec);
                }
            }
            catch (System.Exception e)
            {
                throw new TcTaskOperationException(TcTaskErrorNumber.GetProfilesFromTestSpec,
                      GetLocalizableErrorMsg(TcTaskErrorNumber.GetProfilesFromTestSpec), e);
            }
            return TcTaskResult.Continue;
        }

        /// <summary>
        /// Filtered test specs by test mode.
        /// </summary>
        public List<TestSpecProfile> TestSpecProfiles { get; private set; }
        public List<TestBlockInfo> TestBlockInfos { get; private set; }
    }
}
