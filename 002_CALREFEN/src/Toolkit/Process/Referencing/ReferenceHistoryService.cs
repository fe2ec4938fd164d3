/*
 * Owns one ReferenceMeasurementRepository per measurement unit name, each built from the storage
 * path, and keeps that set in step with which units are initialized. The constructor first loads
 * repositories for spectral units that are already initialized. It then subscribes to each unit's
 * initialization-state event, so that later initialization adds a repository and de-initialization
 * removes it. Every access to Repositories in this class is made under a lock on the dictionary
 * itself.
 */
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CALREFEN.Toolkit.Process.Referencing
{
    internal partial class ReferenceHistoryService : IReferenceHistoryService
    {
        public string Path { get; protected set; }
        protected Task InitializationTask { get; set; }
        public bool IsInitialized { get; protected set; }
        public bool StoreReferences { get; set; }
        protected IEnumerable<IMeasurementUnit> MeasurementUnits { get; set; }
        protected string Name { get; set; }

        public uint MaximumReferenceSpectraPerChannelToKeep { get; set; }
        public TimeSpan MaximumEnergyTrendLength { get; set; }

        /// <summary>
        /// Keyed by measurement unit name, so two units sharing a name share one repository;
        /// callers lock on this dictionary instance.
        /// </summary>
        protected Dictionary<string, ReferenceMeasurementRepository> Repositories = new Dictionary<string, ReferenceMeasurementRepository>();

        #region .ctor

        public ReferenceHistoryService(string path, string name, IEnumerable<IMeasurementUnit> measurementUnits)
        {
            Name = name;
            MeasurementUnits = measurementUnits;
            Path = path;
            // Path and MeasurementUnits are assigned first because loading enumerates the units
            // and builds repositories from the path.
            Initialize();
            StoreReferences = true;

            // Only units derived from SpectralMeasurementUnitBase are watched here, while the
            // initial load takes any initialized ISpectralMeasurementUnit.
            foreach (var spectralMeasurementUnitBase in MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
            {
                spectralMeasurementUnitBase.InitializationStateChangedEvent += OnMeasurementUnitInitializationStateChanged;
            }
        }

        private void OnMeasurementUnitInitializationStateChanged(CALREFEN.Composables.IComposable sender)
        {
            var spectralMeasurementUnitBase = sender as SpectralMeasurementUnitBase;
            if (spectralMeasurementUnitBase == null)
            {
                return;
            }
            // A unit that becomes initialized gets a repository; any other state removes the
            // unit's repository from the dictionary.
            switch (spectralMeasurementUnitBase.IsInitialized)
            {
                case true:
                    LoadReferenceMeasurementsForUnit(spectralMeasurementUnitBase);
                    break;
                default:
                    UnloadReferenceMeasurementsForUnit(spectralMeasurementUnitBase);
                    break;
            }
        }

        protected void Initialize()
        {
            var stopwatch = Stopwatch.StartNew();
            LoadReferenceMeasurements();
            IsInitialized = true;
            Logger.Trace(Name, $"Loading reference measurements needed {stopwatch.ElapsedMilliseconds} ms");
        }

        private void LoadReferenceMeasurements()
        {
            var spectralMeasurementUnits = MeasurementUnits
                                          .OfType<ISpectralMeasurementUnit>()
                                          .Where(mu => mu.IsInitialized);

            foreach (var spectralMeasurementUnit in spectralMeasurementUnits)
            {
                LoadReferenceMeasurementsForUnit(spectralMeasurementUnit);
            }
        }

        #endregion .ctor

        #region --> MU add/remove
        private void UnloadReferenceMeasurementsForUnit(IMeasurementUnit measurementUnit)
        {
            lock (Repositories)
            {
                // Removing a unit that has no repository does nothing.
                if (Repositories.ContainsKey(measurementUnit.Name))
                {
                    Repositories.Remove(measurementUnit.Name);
                }
            }
        }


        private void LoadReferenceMeasurementsForUnit(IMeasurementUnit measurementUnit)
        {
            lock (Repositories)
            {
                // An existing repository is kept, so a repeated initialization event neither
                // reloads it nor discards its contents.
                if (!Repositories.ContainsKey(measurementUnit.Name))
                {
                    Repositories.Add(measurementUnit.Name, new ReferenceMeasurementRepository(Path, measurementUnit));
                }
            }
        }
        #endregion

        #region --> Energy Trends

        public void AppendEnergyTrends(ReferenceMeasurementResultBase rmr)
        {
            lock (Repositories)
            {
                // Results for units without a repository, or results that are not spectral, are
                // left unchanged.
                if (!Repositories.ContainsKey(rmr.MeasurementUnitName))
                {
                    return;
                }

                var sr = rmr as SpectralReferenceMeasurementResult;

                if (sr == null)
                {
                    return;
                }

                // AddRange appends, so calling this twice on the same result adds the trends
                // twice.
                sr.EnergyTrends.AddRange(Repositories[rmr.MeasurementUnitName].GetEnergyTrends());
            }



        }
        #endregion
    }
}
