using System;
using System.Diagnostics;
using System.Threading;
using CALREFEN.Driver;
using CALREFEN.Referencing;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Common.Logging;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Represents a reference measurement step for the measurement unit's internal light source, internal to the base class of all spectral measurement classes.
    /// </summary>
    public class SpectralInternalReferenceMeasurement : SpectralReferenceMeasurementBase, IInternalReferenceMeasurement
    {
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public SpectralInternalReferenceMeasurement(ISpectralMeasurementUnit spectralMeasurementUnit, IReferenceConditionProvider referenceConditionProvider, string processControllerName, bool createInterlinkedReferenceSpectra, bool createLocalizedResultNames) : base(spectralMeasurementUnit, referenceConditionProvider, processControllerName, createInterlinkedReferenceSpectra, createLocalizedResultNames)
        {
        }

        /// <summary>
        /// Performs the internal reference step when it is requested.
        /// </summary>
        protected override void OnPerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType)
        {
            // perform reference step on internal light source when appllicable, depending on the measurement device.
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
            {
                // Waiting comes first so the measurement only starts once the internal condition
                // holds; cancellation through the token ends the wait before any reference is
                // measured.
                ReferenceConditionProvider.WaitForInternalCondition(SpectralMeasurementUnit, cancellationToken, contextFlags);
                PerformInternalReferenceStep(cancellationToken, contextFlags);
            }
        }

        /// <summary>
        /// Measures internal references and adds them to the device components.
        /// </summary>
        public void PerformInternalReferenceStep(CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var stopWatch = Stopwatch.StartNew();

            try
            {
                CALREFEN.Common.Logging.Logger.Information(GetLoggingCatecory(), "Executing internal reference measurement for " + SpectralMeasurementUnit.Name + "...", this.ForceLogging);

                // The step is rejected unless the result map has an entry for internal references,
                // so a device class without one fails here before any source settings change.
                if (!ReferenceResultMap.ContainsKey(ReferenceMeasurementType.Internal))
                {
                    throw new InvalidOperationException("Internal reference is not defined for this device class!");
                }

                //initialize averaging count for internal reference
                foreach (var src in SpectralMeasurementUnit.SpectrumSources)
                {
                    // A null ReferenceMeasurementAverage falls back to one reading per spectrum,
                    // so each source still gets a valid averaging count before measuring.
                    src.Average = src.ReferenceMeasurementAverage ?? 1;
                }

                MeasureSpectralOperationBehaviorsInResultMap(ReferenceMeasurementType.Internal, null, cancellationToken, contextFlags);

                // The cast assumes the unit derives from SpectralMeasurementUnitBase; any other
                // implementation throws here, and the catch below records it like a measurement
                // error.
                NewReferences = ((SpectralMeasurementUnitBase)SpectralMeasurementUnit).GetReferences();

            }
            catch (Exception ex)
            {
                Logger.Error(GetLoggingCatecory(), "Exception on PerformInternalReferenceStep(): " + ex.GetWellFormatedExceptionTree());
                // Errors are not rethrown: the caller only sees the failure through LastException,
                // and NewReferences keeps its previous value.
                LastException = new ReferenceMeasurementException(MeasurementUnit, $"Error while executing reference measurement for device {MeasurementUnit}: {ex.Message}", ex);
            }
            finally
            {
                stopWatch.Stop();
                // Runs on success and failure alike, so the logged duration also covers failed
                // attempts.
                Logger.Trace(GetLoggingCatecory(), string.Format("Internal reference for {0} finished in {1}ms", MeasurementUnit.Name, stopWatch.ElapsedMilliseconds));
            }
        }
    }
}
