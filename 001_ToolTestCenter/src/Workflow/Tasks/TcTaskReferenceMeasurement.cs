/*
 * Runs an external reference measurement on every measurement unit of the spectrometer and records
 * the outcome. ExecuteOperations initializes and configures each unit as a spectral unit,
 * optionally registers a reference history database service, then obtains and initializes a
 * referencing service and runs the external reference. It saves each spectrum source's reference
 * data to a .dat file, then deinitializes the service and the units. The result is kept in
 * ReferenceMeasurementResult and written as OK or Failed into the protocol entry that
 * TryGetProtocolInitialTestData defines. A finally block removes and disposes any registered
 * reference history service whatever the outcome. Initialize must run first to supply the device,
 * the history path and the progress callback.
 */
using System;
using System.IO;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Referencing;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Tests;
using Tool.TestCenter.Tests.ProtocolCheck;
using IReferencingService = CALREFEN.Referencing.IReferencingService;

namespace Tool.TestCenter.Workflow.Tasks;

[TaskName("TC-GEN.03")]
public class TcTaskReferenceMeasurement : TcCenterTaskBase
{
    #region Constants

    private const string TestDescription = "External Reference";

    #endregion

    #region Private fields

    private ISpectrometerDevice?               _spectrometerDevice;
    private Action<TcTaskCurrentAction, bool>? _currentAction;
    private string                             _path2ReferenceMeasurementHistory;
    private string                             _saveMeasurementsPath;

    #endregion

    #region Properties

    public SpectralReferenceMeasurementResult ReferenceMeasurementResult { get; private set; }

    #endregion

    #region Construction

    public TcTaskReferenceMeasurement()
    {
    }

    public void Initialize(ISpectrometerDevice spectrometerDevice, string path2ReferenceMeasurementHistory, Action<TcTaskCurrentAction, bool> currentAction)
    {
        _spectrometerDevice = spectrometerDevice;
        _path2ReferenceMeasurementHistory = path2ReferenceMeasurementHistory;
        // The result directory is resolved once, when the task is initialized, by passing null to
        // the registrar.
        _saveMeasurementsPath = TcTaskRegistrar.GetHwDeviceDependentResultDir(null);
        _currentAction = currentAction;
    }

    #endregion

    public override TcTaskResult ExecuteOperations()
    {
        _currentAction?.Invoke(TcTaskCurrentAction.InitializingReferenceService, false);

        var measurementUnits = _spectrometerDevice.MeasurementUnits;

        // A unit that fails Init, or that is not spectral, throws TestRunnerException before any
        // history service or referencing service is set up.
        foreach (var measurementUnit in measurementUnits)
        {
            if (measurementUnit.Init() == false)
            {
                throw new TestRunnerException($"Cannot Initialize measurement unit name={measurementUnit.Name}");
            }

            if (measurementUnit is not SpectralMeasurementUnitBase smUnit)
            {
                throw new TestRunnerException($"measurement unit name={measurementUnit.Name} is not a spectral measurement unit.");
            }
            
            smUnit.AutomaticExternalReferenceMeasurement            = false;
            smUnit.DetermineIntegrationTimeOnExternalReference      = true;
            // Each spectrum source averages 10 measurements for its reference.
            smUnit.SpectrumSources.ForEach(ss => ss.ReferenceMeasurementAverage = 10);
            smUnit.IgnoresMinimumReferenceForNormalization  = false;
            smUnit.DarkOnExternalReferenceBehavior          = DarkOnExternalReferenceBehavior.AlwaysAndUpdateStoredExternalReferences;
            smUnit.MaxRefreshTimeInSecondsForExternalReference = 0; // refresh Dark and Reference
            smUnit.DefermentPeriodForExternalReference  = 120;
        }

        var refServName = GetReferencingServiceName();

        // The history database service is registered only when a path was given. It receives one
        // (service name, unit) pair for each measurement unit.
        if (!string.IsNullOrEmpty(_path2ReferenceMeasurementHistory))
        {
            var historyServiceData = measurementUnits.Select(x => (refServName, x));

            ServiceLocator.Add(new DatabaseReferenceHistoryService(_path2ReferenceMeasurementHistory, historyServiceData), true);
        }

        try
        {
            var referencingService = TcHardwareDeviceManager.GetReferencingService(refServName, _spectrometerDevice.MeasurementUnits, out var spectrometerEventManager);
            
            if (referencingService.Init() == false)
            {
                throw new TestRunnerException("Cannot Initialize reference service.");
            }
            
            _currentAction?.Invoke(TcTaskCurrentAction.InitializingReferenceService, true);

            var names    = measurementUnits.Select(unit => unit.Name).ToArray();
            var flags = ReferencingServiceExecutionContextFlags.LightSourceControllerAndSpectrometerStorageEnabled | ReferencingServiceExecutionContextFlags.ExternalReferenceExecution;
            // Single() requires exactly one SpectralReferenceMeasurementResult among the returned
            // results. Zero or several throw InvalidOperationException.
            var result = referencingService.ExternalReference(names, flags).OfType<SpectralReferenceMeasurementResult>().Single();

            // An unused reference is reported with its tolerance level and detailed error, and
            // then aborts the task. The finally block still removes the history service.
            if (result.Used == false)
            {
                LocalizableText message = new LocalizableText("ErrorReferenceWasIgnored_ToleranceLevel {0}{1}", result.ToleranceLevel, result.DetailedError);
                LogWarn(message.Localize());
                throw new TcTaskOperationException(TcTaskErrorNumber.ReferenceMeasurementNotUsed, message);
            }

            LogInfo($"New internal reference (Tolerance level {result.ToleranceLevel}): {new LazyLocalizationString(result.DetailedError)}");

            _currentAction?.Invoke(TcTaskCurrentAction.ExecutingReferenceService, false);

            GetWorkflowController();

            // One timestamp-based prefix is shared by every file saved in this run.
            var subFoldername = GetResultFilenameNamePrefix(CalrefenDateTime.Now);
                
            foreach (var unit in measurementUnits)
            {
                if (unit is not SpectralMeasurementUnitBase smu)
                {
                    continue;
                }

                foreach (var spectrumSource in smu.SpectrumSources)
                {
                    var spectralTypeName = spectrumSource.SpectralType.ToString();
                    var storeReference   = spectrumSource.ReferenceData;
                    // The name has the form prefix_Reference_<SpectralType>_<ModuleSerial>.dat, so
                    // each spectral type and module gets its own file.
                    var filename         = $"{subFoldername}_Reference_{spectralTypeName}_{spectrumSource.Module.ModuleSerial}.dat";
                    var fileFullname     = Path.Combine(_saveMeasurementsPath, filename);
                    
                    storeReference.Save(fileFullname);
                }
            }
            
            referencingService.DeInit();

            foreach (var measurementUnit in measurementUnits)
            {
                measurementUnit.DeInit();
            }

            // The result is stored before the protocol update, so it is available even if the
            // store is missing.
            ReferenceMeasurementResult = result;

            if (TcQualityDataStore == null)
            {
                LogWarn("TcQualityDataStore is not initialized.");
            }
            else
            {
                LogInfo("UpdateProtocolForPdfAndIni");
                TryUpdateProtocolForPdfAndIni(result);
            }
            
            _currentAction?.Invoke(TcTaskCurrentAction.ExecutingReferenceService, true);
            
            // Unused results have already thrown above, so in practice the status flags decide.
            // Any flag other than None yields Failed, even though the reference files were saved.
            return result.Used && result.StatusFlags == ReferenceStatusFlags.None ? TcTaskResult.Continue : TcTaskResult.Failed;
        }
        finally
        {
            // This runs on success and on every exception. It unregisters the history service
            // added above so it does not stay in the service locator after the task.
            var service = ServiceLocator.TryGet<IReferenceHistoryServiceV2>();
            if (service != null)
            {
                ServiceLocator.Remove(service);
                service.Dispose();
            }
        }
    }

    #region Protocol check methods

    public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
    {
        var testData = new TestData();
        testData.Name = TestDescription;
        testData.Identifier = DatabaseIdentifier;

        var resultExternalRef = new StringTestResult();
        // The "_status" suffix must match the lookup in TryUpdateProtocolForPdfAndIni, or the
        // update finds no result.
        resultExternalRef.Identifier = DatabaseIdentifier + "_status";
        resultExternalRef.Name = "Validity check";
        resultExternalRef.Nominal = "OK";
        resultExternalRef.ComparisonOperator = ComparisonOperator.IsEqualTo;
        testData.TestResultsList.Add(resultExternalRef);

        return testData;
    }

    private void TryUpdateProtocolForPdfAndIni(SpectralReferenceMeasurementResult rResult)
    {
        var tcQualityDataStore = TcQualityDataStore;
        if (tcQualityDataStore == null)
        {
            return;
        }

        var testData = tcQualityDataStore.GetTestDataByIdentifier(DatabaseIdentifier);
        if (tcQualityDataStore.GetTestResultByIdentifier(DatabaseIdentifier + "_status", testData) is StringTestResult result)
        {
            // An unused result leaves the stored value unchanged, but the store is still saved.
            if (rResult.Used)
            {
                result.Value = rResult.StatusFlags == ReferenceStatusFlags.None ? "OK" : "Failed";
            }

            if (SaveQualityDataStore(tcQualityDataStore))
            {
                LogInfo("TcQualityDataStore saved.");
            }
        }
    }

    #endregion
}
