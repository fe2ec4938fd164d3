using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Toolkit.Process.Referencing {
  /// <summary>
  /// A device reference measurement for spectral <see cref="IMeasurementUnit"/> instances,
  /// which measures an internal reference with a <see cref="ISpectralMeasurementUnit"/>.
  /// </summary>
  /// <remarks>
  /// To start the measurement for <see cref="MeasurementUnit"/>,
  /// use the provided functions from <see cref="IReferenceMeasurement"/>,
  /// by setting the corresponding flags in <see cref="IReferenceMeasurement.PerformReferenceMeasurement"/>.
  /// For more information see <see cref="IReferenceMeasurement.PerformReferenceMeasurement"/>
  /// and <see cref="IReferenceMeasurement.BeginAutomaticReferenceCheck"/>.
  /// </remarks>
  public class SpectralInternalReferenceMeasurement : SpectralReferenceMeasurementBase, IInternalReferenceMeasurement {
    /// <summary>
    /// Indicates, if the underlying reference condition provider can supply the dark condition
    /// for the spectral measurement unit.
    /// </summary>
    public bool AutomaticDarkCondition => ReferenceConditionProvider.CanProvideDarkCondition(SpectralMeasurementUnit);


    /// <summary>
    /// Creates and initializes a new <see cref="SpectralInternalReferenceMeasurement"/> instance.
    /// </summary>
    /// <param name="spectralMeasurementUnit">
    /// The spectral measurement unit to do the reference measurements with.
    /// </param>
    /// <param name="referenceConditionProvider">
    /// The provider for the reference conditions those measurements require.
    /// </param>
    /// <param name="processControllerName">
    /// The name of the process controller that measures the reference.
    /// </param>
    /// <param name="createInterlinkedReferenceSpectra">
    /// Indicates, if spectra with all reference spectra should be created.
    /// </param>
    /// <param name="createLocalizedResultNames">
    /// Indicates, if the produced results should be localized.
    /// </param>
    public SpectralInternalReferenceMeasurement(ISpectralMeasurementUnit spectralMeasurementUnit,
                                                IReferenceConditionProvider referenceConditionProvider,
                                                string processControllerName,
                                                bool createInterlinkedReferenceSpectra,
                                                bool createLocalizedResultNames) :
      base(spectralMeasurementUnit, referenceConditionProvider, processControllerName,
           createInterlinkedReferenceSpectra, createLocalizedResultNames, null) { }


    /// <summary>
    /// Called when <see cref="PerformReferenceMeasurement"/> is called
    /// and performs the internal reference measurement, if it is requested
    /// by the provided <paramref name="referenceMeasurementType"/>.
    /// </summary>
    /// <param name="contextFlags">
    /// A flags enumeration indicating, if the the reference measurement is the first and/or the last measurement
    /// in a series of measurements.
    /// </param>
    /// <param name="cancellationToken">A token to signal if the operation should be canceled.</param>
    /// <param name="referenceMeasurementType">
    /// A flags enumeration, which defines, which reference measurements
    /// should be performed.
    /// </param>
    /// <exception cref="OperationCanceledException">
    /// When <paramref name="cancellationToken"/> triggers, the running operation is cancelled.
    /// </exception>
    /// <exception cref="ReferenceMeasurementException">
    /// When a measurement operation fails for any reason (see inner exception),
    /// a <see cref="ReferenceMeasurementException"/> exception is thrown,
    /// that wraps the original <see cref="Exception"/> as inner exception.
    /// </exception>
    protected override void OnPerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags,
                                                                  CancellationToken cancellationToken,
                                                                  ReferenceMeasurementType referenceMeasurementType) {
      // Only the Internal flag triggers work here; any other requested reference types are ignored
      // by this override.
      if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal)) {
        // The wait comes before the step so the device is in the internal reference condition when
        // measuring starts. It runs outside the step's try block, so a cancellation or failure
        // while waiting is not logged or recorded in LastException here.
        ReferenceConditionProvider.WaitForInternalCondition(SpectralMeasurementUnit, cancellationToken, contextFlags);
        PerformInternalReferenceStep(cancellationToken, contextFlags);
      }
    }


    /// <summary>
    /// Measures the internal reference of the spectral measurement unit.
    /// </summary>
    /// <param name="cancellationToken">A token to signal if the operation should be canceled.</param>
    /// <param name="contextFlags">
    /// A flags enumeration indicating, if the the reference measurement is the first and/or the last measurement
    /// in a series of measurements.
    /// </param>
    public void PerformInternalReferenceStep(CancellationToken cancellationToken,
                                             ReferencingServiceExecutionContextFlags contextFlags) {
      var stopwatch = Stopwatch.StartNew();

      try {
        Logger.Information(GetLoggingCatecory(),
                           $"Executing internal reference measurement for {SpectralMeasurementUnit.Name}...",
                           ForceLogging);

        // The check runs inside the try block, so a missing Internal entry is logged and recorded
        // like any other failure before anything is measured.
        if (!ReferenceResultMap.ContainsKey(ReferenceMeasurementType.Internal)) {
          throw new InvalidOperationException("Internal reference is not defined for this device class!");
        }

        // One average per entry of ReferenceMeasurementAverages is copied to the source with the
        // same index. If there are more averages than spectrum sources, the indexer throws and the
        // step fails through the catch block. An empty array leaves every source's averaging as it
        // was.
        for (int i = 0; i < SpectralMeasurementUnit.ReferenceMeasurementAverages.Length; i++) {
          SpectralMeasurementUnit.SpectrumSources[i].Average = SpectralMeasurementUnit.ReferenceMeasurementAverages[i];
        }

        // No earlier reference results are passed in, so the internal reference is measured on its
        // own.
        MeasureSpectralOperationBehaviorsInResultMap(ReferenceMeasurementType.Internal,
                                                     cancellationToken: cancellationToken,
                                                     contextFlags: contextFlags,
                                                     referenceResults: null);

        // NewReferences is only replaced after the measurement has completed. On any failure it
        // keeps its previous value. The cast throws if the unit does not derive from
        // SpectralMeasurementUnitBase, and that is handled like any other failure.
        NewReferences = ((SpectralMeasurementUnitBase)SpectralMeasurementUnit).GetReferences();
      }
      catch (Exception e) {
        // Cancellation during the step also lands here, so it is logged as an error as well.
        Logger.Error(GetLoggingCatecory(), $"Exception on PerformInternalReferenceStep(): {e.GetWellFormatedExceptionTree()}");
        // The wrapped exception is kept in LastException for later inspection, while the caller
        // receives the original exception.
        LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {e.Message}", e);
        // A bare throw rethrows the original exception with its stack trace intact.
        throw;
      }
      finally {
        // The elapsed time is logged on success and failure alike, because this runs in the
        // finally block.
        stopwatch.Stop();
        Logger.Trace(GetLoggingCatecory(),
                     $"Internal reference for {MeasurementUnit.Name} finished in {stopwatch.ElapsedMilliseconds}ms");
      }
    }
  }
}
