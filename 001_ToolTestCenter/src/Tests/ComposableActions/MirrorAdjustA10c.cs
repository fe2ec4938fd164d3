/*
 * Runs a mirror adjustment on an A10c spectrometer as a workflow task and records OK or Failed in
 * the quality-data protocol. The device comes from the data context; it is either an
 * A10cDeviceBase itself or a profiled device that contains one. A device initialized with a
 * profile is released for the adjustment and re-initialized in finally, and any result file is
 * saved to the device-dependent result folder. TryGetProtocolInitialTestData supplies the protocol
 * entry whose nominal is OK.
 */
using System.Linq;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer;


using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Workflow.Tasks;

using EvraFen.QualityData.Data;
using EvraFen.QualityData;

using CALREFEN.Common.Constants;

namespace Tool.TestCenter.Tests.ComposableActions;

[TaskName("MirrorAdjA10c")]
public class MirrorAdjustA10c : TcTaskRegistrar
{
   private const string OkResult = "OK";
   private const string FailedResult = "Failed";
   private string? _result;

   public override TcTaskResult ExecuteOperations()
   {
      // If no device is known and the lookup also fails, the task aborts before touching hardware.
      if (DataContext.SpectrometerDevice == null && !UpdateDataContextWithSpectrometerDevice(false))
      {
         return TcTaskResult.AbortAndSummaryPage;
      }

      var device = DataContext.SpectrometerDevice!;
      // Captured before the try so the finally block re-initializes only a device this task
      // deinitialized.
      bool initializedAtStart = IsInitializedWithProfile(device);
      string resultDir = GetHwDeviceDependentResultDir();

      try
      {
         if (initializedAtStart)
         {
            UILink.ShowStatusMessage("ActionDeInitializingHwDevice", true);
            device.DeInit();
         }

         UILink.ShowStatusMessage("WaitForMirrorAlignmentMessage", true);

         A10cDeviceBase? a10cDevice = device as A10cDeviceBase;

         // A profiled device is searched for its first A10cDeviceBase sub-device; a device that is
         // neither leaves null and aborts below.
         if (a10cDevice == null && device is ProfiledDevice profiledDevice)
         {
            a10cDevice = profiledDevice.Devices.OfType<A10cDeviceBase>().FirstOrDefault();
         }

         if (a10cDevice == null)
         {
            UILink.ShowUserMessage("NoValidDeviceFound", string.Empty);
            // This return still passes through finally, so the device is re-initialized, but no
            // protocol value is written.
            return TcTaskResult.AbortAndSummaryPage;
         }

         // The result object gives the success flag, caption, message and an optional file.
         var result = a10cDevice.MirrorAdjustmentR(new CALREFEN.Driver.ServiceModeActionParameter());

         if (result.File != null)
         {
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
            // The caption, not the message, is shown and logged on failure.
            UILink.ShowUserMessage("MirrorAlignmentFailed", result.Caption);
            LogError(result.Caption);
         }
      }
      catch (Exception exception)
      {
         // Exceptions count as Failed; the workflow still continues and the protocol is written
         // after finally.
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

         // Value is set only when the stored result is a StringTestResult; the store is saved
         // either way.
         if (protocolDb.GetTestResultByIdentifier(DatabaseIdentifier, protocolTestData) is StringTestResult protocolStringTestResult)
         {
            protocolStringTestResult.Value = _result;
         }

         SaveQualityDataStore(protocolDb);
      }

      return TcTaskResult.Continue;
   }

   /// <summary>
   /// Supplies the entry created before the step runs: a single EqualTo string result with nominal
   /// OK and a null Value, keyed by DatabaseIdentifier.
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
