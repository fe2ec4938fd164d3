/*
 * Supplies a referencing service whose only acceptance test beyond the base check is a water-band
 * check on non-day external references. External and internal reference measurements are reported
 * as required for every unit name. External measurements are built as
 * RalsaRoSpectralExternReferenceMeasurement, with this service's name and the two result-naming
 * flags. CanUseReferenceMeasurement rebuilds a compensation cascade on each call, takes the
 * reference input's signal spectrum, and compares its H2O second-derivative value against
 * DetectionTreshold.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.Compensation;
using CALREFEN.Driver.Spectrometer.Compensation.Dark;
using CALREFEN.Driver.Spectrometer.Compensation.Nonlinear3S;
using CALREFEN.Driver.Spectrometer.Compensation.ReferenceCache;
using CALREFEN.Driver.Spectrometer.Compensation.RevisionPixel;
using CALREFEN.Driver.Spectrometer.Compensation.Wrapper;
using CALREFEN.Math.Compensation;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Process.Referencing;
using CALREFEN.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RalsaRo.Spectrometer
{
    public class RalsaRoReferencingService : ToolkitReferencingService
    {
        public RalsaRoReferencingService(
            string name,
            IEnumerable<IMeasurementUnit> measurementUnits,
            IReferenceEvents eventManager,
            IInputRequestManager inputManager)
            : base(name, measurementUnits, eventManager, inputManager)
        {
        }

        /// <summary>
        /// Strict lower bound for the H2O second-derivative value. It stays 0.0 unless set, so only
        /// positive values pass.
        /// </summary>
        public double DetectionTreshold { get; set; }

        protected override bool OnExternalReferenceMeasurementRequired(string measurementUnitName) => true;

        protected override bool OnInternalReferenceMeasurementRequired(string measurementUnitName) => true;

        protected override int GetDefaultLampCheckIntervalMs() => -1;

        protected override int GetDefaultReferenceCheckIntervalMs() => -1;

        protected override int GetDefaultTemperatureUpdateIntervalMs() => -1;

        /// <summary>
        /// Left empty, so nothing runs here before a reference measurement is rejected.
        /// </summary>
        protected override void OnWillRejectReferenceMeasurement(
            IMeasurementUnit measurementUnit,
            ReferenceMeasurementResultBase referenceMeasurement,
            ToleranceLevel toleranceLevelBefore,
            bool referenceResultWarningDialogsAlreadyShown)
        {
        }

        protected override IExternalReferenceMeasurement BuildExternalReferenceMeasurementForMeasurementUnit(
            IMeasurementUnit measurementUnit)
        {
            // The cast yields null for a unit that does not implement ISpectralMeasurementUnit.
            return new RalsaRoSpectralExternReferenceMeasurement(
                measurementUnit as ISpectralMeasurementUnit,
                this.ReferenceConditionProvider,
                this.Name,
                this.CreateInterlinkedReferenceSpectra,
                this.CreateLocalizedResultNames);
        }

        protected override void ActionBeforeIntegrationTimeDetermination(
            ISpectralMeasurementUnit measurementUnit,
            SpectralMeasurementChannelType spectralMeasurementChannelType,
            ReferencingServiceExecutionContextFlags context,
            CancellationToken token)
        {
        }

        protected override bool CanUseReferenceMeasurement(
            IMeasurementUnit measurementUnit,
            ReferenceMeasurementResultBase result,
            ToleranceLevel oldToleranceLevel,
            ref bool showDialog,
            string errorMessage)
        {
            // A base rejection always wins, and ExternalDay results need nothing beyond the base
            // check.
            if (!base.CanUseReferenceMeasurement(measurementUnit, result, oldToleranceLevel, ref showDialog, errorMessage)) return false;
            if (result.ReferenceMeasurementType == ReferenceMeasurementType.ExternalDay)
            {
                return true;
            }

            var spectralUnit = measurementUnit as ISpectralMeasurementUnit;
            // The cascade is built fresh from the unit's current inputs and compensation
            // parameters, so each check sees the latest data.
            var cascade = new CompensationCascade(new SpectralMeasurementUnitWrapperFactory(spectralUnit).CreateInputs(), new SpectralMeasurementUnitCompensationParameterSource(spectralUnit));
            cascade.Add<ReferenceCacheCompensationStep>();
            cascade.Add<RevisionPixelCompensationStep>();
            cascade.Add<Nonlinear3SCompensationStep>();
            cascade.Add<DarkCompensationStep>();

            // The first Reference-type input's ID identifies which results came from the reference
            // spectrum.
            var bypassGuid = cascade.Inputs.FirstOrDefault(x => x.Type == SpectralType.Reference).ID;

            // Only the Last entry of what Pop returns is searched, so the spectrum comes from that
            // result set.
            var lastStepResult = cascade.Pop().Last;
            // ExternalNight results are checked on the Dark spectrum, and every other type on the
            // Light spectrum.
            var targetMeasurementType = result.ReferenceMeasurementType == ReferenceMeasurementType.ExternalNight ? MeasurementType.Dark : MeasurementType.Light;
            // Single throws when zero or more than one result matches the type, source and Signal
            // filter.
            var spectrum = lastStepResult.Results.Single(x => x.MeasurementType == targetMeasurementType && x.SourceID == bypassGuid && x.SignalType == SignalType.Signal);
            var h2o = DriftCheck.GetH2oPosition(spectrum.Wavelengths, spectrum.Values);
            // A value equal to the threshold fails.
            var inThreshold = h2o.Deriv2 > this.DetectionTreshold;

            // Logged at warning level on every call, whether the check passes or not.
            CALREFEN.Common.Logging.Logger.Warning(nameof(RalsaRoReferencingService), $"External reference detection quality for {targetMeasurementType}: {h2o.Deriv2}");

            return inThreshold;
        }
    }
}
