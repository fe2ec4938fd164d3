/*
 * Measures once with every active profile of a profiled spectrometer and records OK or Failed in
 * the quality-data protocol. Each profile is initialized in turn, its first spectral measurement
 * unit is set to sample measurement with all compensations and read, and the integration time is
 * logged. Simulated units get their wavelength-pixel and calibration references ensured before
 * reading. Afterwards the device is returned to the state it had on entry: released if this step
 * initialized it, or re-initialized with the starting profile. The result is saved to the
 * protocol, and a failed entry is shown to the user.
 */
using System.Globalization;
using System.Linq;

using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver;
using CALREFEN.Composables;
using CALREFEN.Common.Constants;
using CALREFEN.Referencing;
using CALREFEN.UI.Component.Generic;
using CALREFEN.UI.ResultView;
using CALREFEN.UI.ViewModel.Generic;
using CALREFEN.UI.ViewModel.ResultView;

using Tool.TestCenter.Core;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

using EvraFen.QualityData.Data;
using EvraFen.QualityData;
using CALREFEN;

namespace Tool.TestCenter.Tests.ComposableActions;

[TaskName("CE-02.04")]
public class TcTest_Measurement : TcTaskRegistrar
{
   private const string OkResult = "OK";
   private const string FailedResult = "Failed";
   private string? _result;

   public override TcTaskResult ExecuteOperations()
   {
      // Reset on every run so a Failed from an earlier run of this instance cannot carry over;
      // finally turns anything other than Failed into OK.
      _result = "";

      if (DataContext.SpectrometerDevice == null && !UpdateDataContextWithSpectrometerDevice(false))
      {
         return TcTaskResult.AbortAndSummaryPage;
      }

      var device = DataContext.SpectrometerDevice!;
      bool initializedAtStart = IsInitializedWithProfile(device);
      // Kept so finally can re-initialize the device with the profile it had on entry.
      var profileAtStart = DataContext.ActiveDeviceProfile;

      try
      {
         // Measurements should be done for every profile available on this device
         var profiledDevice = device as ProfiledDevice;
         // A device that is not a ProfiledDevice makes this access throw; the catch below records
         // the step as Failed.
         var profilesToCheck = profiledDevice!.ActiveProfileList;
         var resultDir = TcCenterTaskBase.GetWorkflowController().GetHwDeviceDependentResultDir();
         var originalProfile = DataContext.ActiveDeviceProfile;

         foreach(var profile in profilesToCheck)
         {
            if(!profilesToCheck.Contains(profile))
            {
               _result = FailedResult;
               throw new Exception($"Profile '{profile}' is not available for device '{profiledDevice.Name}'! Available: {string.Join(" | ", profiledDevice.ActiveProfileList)}");
            }
         }

         // Each profile is initialized, measured and deinitialized in turn, so the next
         // InitHardware starts from a released device.
         foreach (var profile in profilesToCheck)
         {
            UILink.ShowStatusMessage("MeasuringProfile", true, profile);

            InitHardware(profiledDevice, profile);

            var measUnit = profiledDevice.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            // A device without a spectral measurement unit throws here and is recorded as Failed.
            measUnit!.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
            measUnit.RequestedCompensations = ModuleCompensationFlags.AllAvailable;

            // Simulated units first ensure a wavelength-pixel-range and then a calibration-range
            // reference, both with the profile active when the step started.
            if (measUnit.IsSimulated)
            {
               var currentTestBlock = DataContext.GetCurrentTestBlock();
               TcHardwareDeviceManager.EnsureReference(measUnit, UILink, ReferenceMeasurementType.WavelengthPixelRange, false, resultDir, originalProfile, out var refMeasurementResult, currentTestBlock, null, true, out _);
               TcHardwareDeviceManager.EnsureReference(measUnit, UILink, ReferenceMeasurementType.CalibrationRange, false, resultDir, originalProfile, out refMeasurementResult, currentTestBlock, null, true, out _);
            }

            // Read spectrum
            var spec = measUnit.Read();
            // Integration time comes from the first non-dark module info of the normalized
            // spectrum; with no extended info or no such module it is 0.
            var integTimeMs = GetNormalizedSpectrum(spec).ExtendedInfo?.ListMetaInfoModule.FirstOrDefault(x => x.SpectralType != SpectralMeasurementChannelType.Dark)?.IntegTimeMs ?? default;

            // Format F2 with the invariant culture logs 12.5 as 12.50, whatever the user's
            // culture.
            LogInfo($"Measurement done for profile '{profile}' with integration time {integTimeMs.ToString("F2", CultureInfo.InvariantCulture)} ms");

            ((InitializableComposableBase)profiledDevice).DeInit();
         }
      }
      catch (Exception exception)
      {
         // The first failing profile ends the loop; later profiles are not measured.
         LogError(exception);
         UILink.ShowUserMessage(exception.Message, string.Empty);
         _result = FailedResult;
      }
      finally
      {
         // Releases the device only when this step left it initialized; a device that was
         // initialized on entry is restored to its profile.
         if (!initializedAtStart && device.IsInitialized)
         {
            device.DeInit();
         }
         else if (initializedAtStart && !device.IsInitialized && device is ProfiledDevice profiledAtStart)
         {
            InitHardware(profiledAtStart, profileAtStart);
         }

         // Success means nothing set Failed; with an empty profile list the loops do nothing and
         // the result is OK.
         if (_result != FailedResult)
         {
            _result = OkResult;
         }
      }

      // The try never returns early, so the protocol is written on every run that reaches the try,
      // whenever a store is present.
      if (TcQualityDataStore is { } protocolDb)
      {
         UILink.ShowStatusMessage("ActionSaving", true);

         var protocolTestData = protocolDb.GetTestDataByIdentifier(DatabaseIdentifier);

         if (protocolDb.GetTestResultByIdentifier(DatabaseIdentifier, protocolTestData) is StringTestResult protocolStringTestResult)
         {
            protocolStringTestResult.Value = _result;
         }

         SaveQualityDataStore(protocolDb);

         // A failed entry after saving is shown to the user under the title Ergebnisse.
         if (protocolTestData.Status == TestStatus.Failed)
         {
            UILink.ShowTestSpecTestData(protocolTestData, "Ergebnisse");
         }
      }

      return TcTaskResult.Continue;
   }

   /// <summary>
   /// Prepares the protocol entry before the run: one EqualTo string result named Device profile
   /// check with nominal OK and a null Value, keyed by DatabaseIdentifier.
   /// </summary>
   public override ITestData? TryGetProtocolInitialTestData(ProtocolCheck.TestBlockInfo testBlock)
   {
      TestData protocolData = new TestData
      {
         Name = "Measurement test",
         Identifier = DatabaseIdentifier
      };

      StringTestResult protocolStringTestResult = new StringTestResult
      {
         Identifier = DatabaseIdentifier,
         Name = "Device profile check",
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
