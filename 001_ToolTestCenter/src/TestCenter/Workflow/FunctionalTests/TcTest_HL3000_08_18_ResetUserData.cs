/*
 * Resets user data on a spectrometer device by sending a batch script over a system control
 * network client, running it and deleting it, then stores the outcome as a string test result.
 * ExecuteOperations obtains and de-initializes the device, ResetUserData performs the three remote
 * actions, and SaveResult always runs afterwards. The _result field is shared state: it starts as
 * Incomplete, any failed remote action sets it to Failed, and SaveResult turns a still-Incomplete
 * value into OK.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using CALREFEN;
using CALREFEN.Common;
using CALREFEN.Driver;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Text;
using System.Threading;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using Update.SystemControlApi;

namespace TestCenter.Workflow.FunctionalTests
{
    /// <summary>
    /// Reset user data from a HL3000 to factory defaults
    /// </summary>
	[TaskName("HL-08.18")]
    internal class TcTest_HL3000_08_18_ResetUserData : TcTaskRegistrar
	{
		#region Constants

		private const string OkResult = "OK";
		private const string Failed = "Failed";
		private const string IncompleteResult = "Incomplete";

		/// <summary>
		/// Milliseconds passed to the remote Execute call; 80000 ms is 80 s.
		/// </summary>
		private const int _executionTimeout = 80000; // 80seconds

        private const string _resetScriptPath = @"C:\Reset.bat";
        /// <summary>
        /// Stops a service, deletes a program data folder and the temp folder, recreates temp,
        /// clears every Windows event log and restarts the service. The %% doubling is needed
        /// because the text runs as a batch file; it is sent as ASCII bytes.
        /// </summary>
        private const string _resetScriptContent = @"
:: Stop RalsaRo Service
net stop ""ZENLELIO RalsaRo Service""

:: Delete program data directory
rd /S /Q ""C:\ProgramData\ZENLELIO\RalsaRo""

:: Delete temp directory
rd /S /Q ""C:\Temp""
:: Recreate temp directory
mkdir ""C:\Temp""

:: Delete Windows event logs
FOR /F ""tokens=*"" %%1 in ('wevtutil.exe el') DO wevtutil.exe cl ""%%1""

::Start RalsaRo Service
net start ""ZENLELIO RalsaRo Service""
";
		#endregion

		#region Private fields

		private string _result = IncompleteResult;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="TcTest_HL3000_08_18_ResetUserData"/> class.
		/// </summary>
		public TcTest_HL3000_08_18_ResetUserData()
		{
        }

		#endregion

		#region TcTaskRegistrar Implementation
		/// <summary>
		/// Gets executed after automatic initialization
		/// </summary>
		public override TcTaskResult ExecuteOperations()
		{
			// The device is fetched only when missing. If that fails, the task aborts to the
			// summary page and no result is saved.
			if (DataContext.SpectrometerDevice == null)
			{
				if (!UpdateDataContextWithSpectrometerDevice(false))
				{
					return TcTaskResult.AbortAndSummaryPage;
				}
			}
			
			var dev = DataContext.SpectrometerDevice;
			if (dev.IsInitialized)
			{
				dev.DeInit();
			}

			UILink.ShowStatusMessage("ResetUserDataHL3000", true);

			// The finally block saves the result even when an assertion throws; that exception
			// then leaves ExecuteOperations, so Continue is returned only on success.
			try
			{
				ResetUserData(dev);
			}
			finally
			{
				SaveResult();
			}

			return TcTaskResult.Continue;
		}

		private void ResetUserData(ISpectrometerDevice dev)
		{
            try
            {
				// Every step is wrapped in Assert.IsTrue, so a failed transfer or run throws out
				// of this method after _result has already been set to Failed, and the caller
				// still saves that result.
				Assert.IsTrue(ExecuteSystemControlAction(dev, control => control.PutFile(_resetScriptPath, Encoding.ASCII.GetBytes(_resetScriptContent))), "Could not transfer the reset script to the device!");
				Assert.IsTrue(ExecuteSystemControlAction(dev, control => control.Execute(_resetScriptPath, string.Empty, _executionTimeout)), "Executing the reset script resulted in an error!");
				// A fixed 60-second wait follows the script's return, on top of the up to 80 s
				// allowed for execution.
				Thread.Sleep(TimeSpan.FromSeconds(60.0));
			}
            finally
            {
				// Deletion runs even after a failed transfer or run. If it also fails, its
				// assertion exception replaces the earlier one.
				Assert.IsTrue(ExecuteSystemControlAction(dev, control => control.DeleteFile(_resetScriptPath)), "Could not delete reset script on device!");
			}
        }

		/// <summary>
		/// A result still at Incomplete means no remote action failed, so it is stored as OK.
		/// Nothing is written when no quality data store is available.
		/// </summary>
		private void SaveResult()
		{
			if (_result == IncompleteResult)
			{
				_result = OkResult;
			}

			TcQualityDataStore db = TcQualityDataStore;
			if (db != null)
			{
				UILink.ShowStatusMessage("ActionSaving", true);

				string identifier = DatabaseIdentifier;
				ITestData testData = db.GetTestDataByIdentifier(identifier);

				// Save test result.
				StringTestResult testResult = db.GetTestResultByIdentifier(identifier, testData) as StringTestResult;
				// If the stored result is not a StringTestResult, its value is left unchanged but
				// the store is still saved.
				if (testResult != null)
				{
					testResult.Value = _result;
				}

				SaveQualityDataStore(db);

				// Check the test result and display it to the user.
				if (testData.Status == EvraFen.QualityData.TestStatus.Invalid)
				{
					UILink.ShowTestSpecTestData(testData, "Ergebnisse", UserMessageType.Ok);
				}
			}
		}

		/// <summary>
		/// Opens a new client for each action and disposes it afterwards. Any exception is caught,
		/// logged, sets _result to Failed and is shown to the user before false is returned. A
		/// fixed fallback address is used when no device is given.
		/// </summary>
		private bool ExecuteSystemControlAction(ISpectrometerDevice dev, Action<ISystemControl> action)
		{
            string address = dev?.DeviceAddress ?? "192.168.0.100";
            try
            {
				using (var client = new SystemControlNetworkClient(address))
				{
					action(client);
				}
                return true;
			}
            catch (Exception e)
            {
                LogError(e);
                _result = Failed;

                // Show error message.
                UILink.ShowUserMessage(e.Message, string.Empty, UserMessageType.Ok);
				return false;
            }
		}
        #endregion
        /// <summary>
        /// Initializes parameters from the spec name and builds one test data entry holding one
        /// string result. Both use DatabaseIdentifier, which is what SaveResult looks them up by.
        /// The nominal value is OK and the value stays null until a result is saved.
        /// </summary>
        public override ITestData TryGetProtocolInitialTestData(Tool.TestCenter.Tests.ProtocolCheck.TestBlockInfo testBlock)
        {
            // fill task parameters
            InitializeParameters(testBlock.SpecName);

            // define test data and test results as well as data types and I/O parameters
            TestData newTestData = new TestData();
            newTestData.Name = "User Data Reset";
            newTestData.Identifier = DatabaseIdentifier;

            // TestResult definition start
            StringTestResult newTestResult = new StringTestResult();
            newTestResult.Identifier = DatabaseIdentifier;
            newTestResult.Name = "Restore default settings";
            newTestResult.ComparisonOperator = ComparisonOperator.OfflineResult;
            newTestResult.DecimalPlaces = null;
            newTestResult.Nominal = OkResult;
            newTestResult.Parameter = null;
            newTestResult.Value = null;
            newTestResult.Unit = null;
            StringTestResult defaultTestResult = newTestResult;
            // TestResult definition end

            newTestData.TestResultsList.Add(defaultTestResult);

            return newTestData;
        }
    }
}
