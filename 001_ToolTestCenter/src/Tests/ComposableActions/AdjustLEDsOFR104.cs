/*
 * Runs an LED adjustment on an Ofr104155Base spectrometer as a workflow task and records OK or
 * Failed in the quality-data protocol. ExecuteOperations gets the device from the data context and
 * releases it if it was initialized with a profile. It then runs the adjustment, saves any result
 * file to the device-dependent result folder and re-initializes the device it released.
 * TryGetProtocolInitialTestData supplies the protocol entry with nominal OK whose Value the run
 * later fills.
 */
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer;

using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Workflow.Tasks;

using EvraFen.QualityData;
using EvraFen.QualityData.Data;

using CALREFEN.Common.Constants;

namespace Tool.TestCenter.Tests.ComposableActions;

[TaskName("AdjustLEDsOFR104")]
public class AdjustLEDsOFR104 : TcTaskRegistrar
{
   private const string OkResult = "OK";
   private const string FailedResult = "Failed";
   private string? _result;

   public override TcTaskResult ExecuteOperations()
   {
      // A missing device is looked up once more; if that also fails, the task aborts before any
      // hardware is touched.
      if (DataContext.SpectrometerDevice == null && !UpdateDataContextWithSpectrometerDevice(false))
      {
         return TcTaskResult.AbortAndSummaryPage;
      }

      var device = DataContext.SpectrometerDevice;
      // Taken before the try so that finally restores only a device this task itself
      // deinitialized.
      bool initializedAtStart = IsInitializedWithProfile(device);
      string resultDir = GetHwDeviceDependentResultDir();

      try
      {
         if (initializedAtStart)
         {
            UILink.ShowStatusMessage("ActionDeInitializingHwDevice", true);
            device!.DeInit();
         }

         UILink.ShowStatusMessage("WaitForLEDAdjustmentMessage", true);

         // Returning here still runs finally and re-initializes the device, but the protocol write
         // after finally is skipped.
         if (device is not Ofr104155Base ofrDevice)
         {
            UILink.ShowUserMessage("NoValidDeviceFound", string.Empty);
            return TcTaskResult.AbortAndSummaryPage;
         }

         var result = ofrDevice.LedAdjustment(new CALREFEN.Driver.ServiceModeActionParameter());

         if (result.File != null)
         {
            // The file keeps its own name inside the result folder: resultDir, a backslash, then
            // File.Name.
            result.File.Save(resultDir + "\\" + result.File.Name);
         }

         if (result.IsSuccessful)
         {
            _result = OkResult;
            UILink.ShowUserMessage(result.Caption, result.Message);
         }
         else
         {
            _result = FailedResult;
            UILink.ShowUserMessage("LEDAdjustmentFailed", result.Caption);
            // On failure the result caption is shown as the message text and written to the log.
            LogError(result.Caption);
         }
      }
      catch (Exception exception)
      {
         // Any exception is recorded as Failed rather than stopping the workflow, and its message
         // is shown as the user message.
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

         // Only a StringTestResult gets the new Value; the store is saved in either case.
         if (protocolDb.GetTestResultByIdentifier(DatabaseIdentifier, protocolTestData) is StringTestResult protocolStringTestResult)
         {
            protocolStringTestResult.Value = _result;
         }

         SaveQualityDataStore(protocolDb);
      }

      return TcTaskResult.Continue;
   }

   /// <summary>
   /// Builds this step's protocol entry before it runs: one string result compared EqualTo against
   /// OK, with Value null until ExecuteOperations writes OK or Failed under the same
   /// DatabaseIdentifier.
   /// </summary>
   public override ITestData? TryGetProtocolInitialTestData(ProtocolCheck.TestBlockInfo testBlock)
   {
      TestData protocolData = new TestData
      {
         Name = "LED adjustment",
         Identifier= DatabaseIdentifier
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
