/*
 * Works out which test modes apply to a material number under an application mode. The constructor
 * starts with an empty test block list. Initialize stores its arguments, loads the material's test
 * blocks from the test spec data provider, and filters the application mode's test modes against
 * those blocks. It exposes both results as properties. ExecuteOperations only returns Continue, so
 * AvailableTestModes stays null until Initialize runs.
 */
using System;
using System.Collections.Generic;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.CheckList;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.DeliveryTest;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.Protocols;
using CALREFEN.Driver.Spectrometer.Protocols.Convert;
using CALREFEN.Toolkit.ThreadBuilder;
using CALREFEN.Toolkit.ThreadBuilder.Continuation;
using System.Windows;
using System.Windows.Forms;
using WORD = System.UInt16;
using BOOL = System.Int32;
using System.Diagnostics.CodeAnalysis;
using QualityData = EvraFen.QualityData;
using RalsaRo.Interface;
using System.Diagnostics;
using CALREFEN.UI.WPF;
using EvraFen;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("SelectTestMode")]
    public class TcTaskSelectTestMode : TcCenterTaskBase
    {
        #region Fields

        private MaterialNumberModel _materialNumber;
        private TestCenterApplicationMode _appMode;

        #endregion


        #region Construction and Destruction

        public TcTaskSelectTestMode() : base()
        {
            TestBlockInfos = new List<TestBlockInfo>();
        }

        #endregion

        #region Methods


        public void Initialize(TestCenterApplicationMode appMode, MaterialNumberModel materialNumber)
        {
            _appMode = appMode;
            _materialNumber = materialNumber;
            // The list is reset first, so any failure further down leaves an empty list rather
            // than modes from an earlier call.
            AvailableTestModes = new List<TestCenterTestMode>();

            try
            {
                var dataProvider = TestCenterTestManager.Instance.GetTestSpecDataProvider();
                try
                {
                    // A TestRunnerException here is only logged. TestBlockInfos then keeps its
                    // prior value, either the constructor's empty list or an earlier call's
                    // blocks, and the mode filter still runs.
                    TestBlockInfos = dataProvider.GetTestBlockInfosByMaterialNo(_materialNumber);
                }
                catch (TestRunnerException ex)
                {
                    LogWarn(ex.Message + ex.StackTrace);
                }

                var tc = TestCenterWorkflowControllerBase.FindTestModesByApplicationMode(_appMode);
                AvailableTestModes = TestCenterWorkflowControllerBase.FindAvailableTestModes(tc, TestBlockInfos);
            }
            catch (Exception ex)
            {
                // Any other failure, including one from the mode lookups, is wrapped with
                // GetTestModeFromTestSpec and its localized message.
                throw new TcTaskOperationException(TcTaskErrorNumber.GetTestModeFromTestSpec,
                    GetLocalizableErrorMsg(TcTaskErrorNumber.GetTestModeFromTestSpec), ex);
            }
        }

        public List<TestCenterTestMode> AvailableTestModes { get; private set; }
        public List<TestBlockInfo> TestBlockInfos { get; private set; }

        public override TcTaskResult ExecuteOperations()
        {
            return TcTaskResult.Continue;
        }

        #endregion
    }

}
