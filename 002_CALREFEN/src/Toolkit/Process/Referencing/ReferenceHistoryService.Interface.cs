/*
 * Provides the public side of the history service: storing a reference measurement, and looking up
 * quick infos, a stored measurement, snapshots or the last valid references per measurement unit.
 * Each access to the Repositories dictionary, keyed by unit name, is made under a lock on it. A
 * unit without a repository gives null or nothing rather than an error. GetLastValidReferences
 * also adds energy trends to each result it returns, through AppendEnergyTrends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using static System.String;

namespace CALREFEN.Toolkit.Process.Referencing
{
    partial class ReferenceHistoryService
    {
        public void AddToHistory(ReferenceMeasurementResultBase referenceMeasurementResult)
        {
            // When storing is switched off, nothing is saved or logged.
            if (!StoreReferences) return;
            var stopwatch= System.Diagnostics.Stopwatch.StartNew();
            SaveReferenceMeasurement(referenceMeasurementResult);
            stopwatch.Stop();
            // The timing is logged even when the unit has no repository and nothing was saved.
            Common.Logging.Logger.Information(Name, Format("Saving {0} for measurement unit {1} needed {2}ms", referenceMeasurementResult.ReferenceMeasurementType, referenceMeasurementResult.MeasurementUnitName, stopwatch.ElapsedMilliseconds), false);
        }

        public ReferenceMeasurementQuickInfo[] GetHistory(string measurementUnitName)
        {
            lock (Repositories)
            {
                if (Repositories.TryGetValue(measurementUnitName, out var rmr))
                {
                    return rmr.GetQuickInfos();
                }
            }

            // Null, not an empty array, tells the caller that the unit has no loaded repository.
            return null;
        }

        public ReferenceMeasurementResultBase GetReferenceMeasurementFromHistory(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, DateTime timestamp)
        {
            lock (Repositories)
            {
                if (Repositories.TryGetValue(measurementUnitName, out var rmr))
                {
                    return rmr.GetReferenceMeasurement(referenceMeasurementType, timestamp);
                }
            }

            return null;
        }

        public IEnumerable<NamedByteData> GetSnapshot()
        {

            // As an iterator, this method runs only when enumerated. The lock is taken at the
            // first MoveNext and held until enumeration ends or the enumerator is disposed. Output
            // follows the order of MeasurementUnits and skips units without a repository.
            lock (Repositories)
            {
                foreach (var mu in MeasurementUnits)
                {
                    if (Repositories.TryGetValue(mu.Name, out var rmr))
                    {
                        foreach (var namedByteData in rmr.GetSnapshot())
                        {
                            yield return namedByteData;
                        }
                    }
                }
            }

        }

        public IEnumerable<ReferenceMeasurementResultBase> GetLastValidReferences(string measurementUnitName)
        {
            lock (Repositories)
            {
                // A missing repository or unknown unit yields null, whereas a known unit with no
                // valid reference yields an empty list.
                if (!Repositories.ContainsKey(measurementUnitName))
                {
                    return null;
                }
            }

            var mu = MeasurementUnits.FirstOrDefault(m => m.Name == measurementUnitName);

            if (mu == null)
            {
                return null;
            }
            var references = new List<ReferenceMeasurementResultBase>();

            ReferenceMeasurementResultBase reference;

            // Units that are not spectral pass a null profile name to the repository lookup.
            string profileName = (mu as CALREFEN.Driver.ISpectralMeasurementUnit)?.ProfileName;
            lock (Repositories)
            {
                reference = Repositories[measurementUnitName].GetLastValidReference(ReferenceMeasurementType.External, profileName);
            }

            SpectralReferenceMeasurementResult specRefRes;

            // The external reference comes before the internal one, and each is added only when it
            // is spectral, after receiving the repository's energy trends.
            if ((specRefRes = (reference as SpectralReferenceMeasurementResult)) != null)
            {
                AppendEnergyTrends(specRefRes);
                references.Add(reference);
            }

            lock (Repositories)
            {
                reference = Repositories[measurementUnitName].GetLastValidReference(ReferenceMeasurementType.Internal, profileName);
            }

            specRefRes = reference as SpectralReferenceMeasurementResult;

            if (specRefRes != null)
            {
                AppendEnergyTrends(specRefRes);
                references.Add(reference);
            }

            return references;
        }

        private void SaveReferenceMeasurement(ReferenceMeasurementResultBase referenceMeasurementResult)
        {
            lock (Repositories)
            {
                // A result for a unit without a repository is dropped silently.
                if (Repositories.TryGetValue(referenceMeasurementResult.MeasurementUnitName, out var rmr))
                {
                    rmr.Add(referenceMeasurementResult);
                }
            }
        }
    }
}
