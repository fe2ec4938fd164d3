/*
 * Runs a mirror adjustment on a CoronaProcessDevice as a workflow task and stores OK or Failed in
 * the quality-data protocol. A device found initialized with a profile is deinitialized first and
 * re-initialized in finally. The device type is checked before the wait message is shown. Any
 * result file goes to the device-dependent result folder. TryGetProtocolInitialTestData creates
 * the matching protocol entry with nominal OK.
 */
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer;

using EvraFen.QualityData.Data;
using EvraFen.QualityData;

using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Workflow.Tasks;

using CALREFEN.Common.Constants;

namespace Tool.TestCenter.Tests.ComposableActions;

[TaskName("MirrorAdjCp")]
public class MirrorAdjustCp : TcTaskRegistrar
{
   private const string OkResult = "OK";
   private const string FailedResult = "Failed";
   private string? _result;

   public override TcTaskResult ExecuteOperations()
   {
      // Without a device in the context, one lookup is tried; failure aborts the task.
      if (DataContext.SpectrometerDevice == null && !UpdateDataContextWithSpectrometerDevice(false))
      {
         return TcTaskResult.AbortAndSummaryPage;
      }

      var device = DataContext.SpectrometerDevice;
      // Read before deinitializing, so finally knows whether to restore the device.
      bool initializedAtStart = IsInitializedWithProfile(device);
      string resultDir = GetHwDeviceDependentResultDir();

      try
      {
         if (initializedAtStart)
         {
            UILink.ShowStatusMessage("ActionDeInitializingHwDevice", true);
            device!.DeInit();
         }

         // Other device types abort; finally still re-initializes, but no protocol value is saved.
         if (device is not CoronaProcessDevice coronaProcessDevice)
         {
            UILink.ShowUserMessage("NoValidDeviceFound", string.Empty);
            return TcTaskResult.AbortAndSummaryPage;
         }

         UILink.ShowStatusMessage("WaitForMirrorAlignmentMessage", true);

         var result = coronaProcessDevice.MirrorAdjustment(new CALREFEN.Driver.ServiceModeActionParameter());

         // When File is null, the save and its path expression are both skipped.
         result.File?.Save(resultDir + "\\" + result.File.Name);

         if (result.IsSuccessful)
         {
            _result = OkResult;
            UILink.ShowUserMessage(result.Caption, result.Message);
         }
         else
         {
            _result = FailedResult;
            // Unlike the success path, failure shows and logs the result's Message text.
            UILink.ShowUserMessage("MirrorAlignmentFailed", result.Message);
            LogError(result.Message);
         }
      }
      catch (Exception exception)
      {
         // An exception marks the step Failed, and the workflow continues to the protocol write.
         LogError(exception);
         UILink.ShowUserMessage(exception.Message, string.Empty);
         _result = FailedResult;
      }
      finally
      {
         if (initializedAtStart)
         {
            UILink.ShowStatusMessage("ActionInit", true);
            InitHardware(device);
         }
      }

      // Runs after finally, so the protocol is written even when the adjustment threw.
      if (TcQualityDataStore is { } protocolDb)
      {
         UILink.ShowStatusMessage("ActionSaving", true);

         var protocolTestData = protocolDb.GetTestDataByIdentifier(DatabaseIdentifier);

         // Only a StringTestResult receives the value; the store is saved regardless.
         if (protocolDb.GetTestResultByIdentifier(DatabaseIdentifier, protocolTestData) is StringTestResult protocolStringTestResult)
         {
            protocolStringTestResult.Value = _result;
         }

         SaveQualityDataStore(protocolDb);
      }

      return TcTaskResult.Continue;
   }

   /// <summary>
   /// Creates the protocol entry up front: one EqualTo string result with nominal OK and an empty
   /// Value, filled later by ExecuteOperations.
   /// </summary>
   public override ITestData? TryGetProtocolInitialTestData(ProtocolCheck.TestBlockInfo testBlock)
   {
      TestData protocolData = new TestData
      {
         Name = "Mirror adjustment",
         Identifier = DatabaseIdentifier
      };

      StringTestResult protocolStringTestResult = new StringTestResult
      {
         Identifier = DatabaseIdentifier,
         Name = "Is successful",
         ComparisonOperator = ComparisonOperator.EqualTo,
         DecimalPlaces = null,
         Nominal = OkResult,
         Parameter = null,
         Value = null,
         Unit = null
      };
      protocolData.TestResultsList.Add(protocolStringTestResult);
      return protocolData;
   }
}
