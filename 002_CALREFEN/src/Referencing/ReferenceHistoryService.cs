using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Keeps one ReferenceMeasurementRepository per measurement unit name; every access to that
    /// dictionary is made under a lock on Repositories.
    /// </summary>
    internal class ReferenceHistoryService : IReferenceHistoryService
    {
        #region Protected Fields
        
        /// <summary>
        /// Gets or sets the path where the database is located.
        /// </summary>
        /// <value>
        /// The database path.
        /// </value>
        public string Path { get; protected set;  }

        #endregion

        #region IReferenceHistoryService Members

        /// <summary>
        /// Tries to access and return the last valid <see cref="ReferenceMeasurement"/> result for the specified <see cref="IMeasurementUnit"/>.
        /// </summary>
        /// <param name="measurementUnitName">The name of the <see cref="IMeasurementUnit"/> to return the reference measurements for.</param>
        /// <returns>
        /// A <see cref="ReferenceMeasurementResultBase"/> that contains the reference measurements,
        /// <b>null</b> if for the provided <see cref="IMeasurementUnit"/> no reference measurements are available.
        /// </returns>
        public IEnumerable<ReferenceMeasurementResultBase> GetLastValidReferences(string measurementUnitName)
        {
            ReferenceMeasurementRepository repository;

            // The whole read, including the repository calls and appending energy trends, happens
            // under the lock, so loads and unloads cannot swap the repository out midway.
            lock(Repositories)
            {
                if(!Repositories.TryGetValue(measurementUnitName, out repository))
                {
                    // An unknown or unloaded unit name yields null, not an empty list; callers
                    // must tell these two cases apart.
                    return null;
                }

                var referenceMeasurements = new List<ReferenceMeasurementResultBase>();

                // For a unit that is not spectral, profileName is null and is passed on as null.
                var profileName = (repository.MeasurementUnit as ISpectralMeasurementUnit)?.ProfileName;

                var externalReference = repository.GetLastValidReference(ReferenceMeasurementType.External, profileName);

                // Only spectral results are returned; a non-spectral or null last reference is
                // left out of the list.
                if(externalReference is SpectralReferenceMeasurementResult spectralExternalReference)
                {
                    // AppendEnergyTrends takes the lock on Repositories again; this works because
                    // C# locks can be re-entered on the same thread.
                    AppendEnergyTrends(spectralExternalReference);

                    referenceMeasurements.Add(externalReference);
                }

                var internalReference = repository.GetLastValidReference(ReferenceMeasurementType.Internal, profileName);

                if(internalReference is SpectralReferenceMeasurementResult spectralInternalReference)
                {
                    AppendEnergyTrends(spectralInternalReference);

                    referenceMeasurements.Add(internalReference);
                }

                // External comes first, then Internal; the list may be empty when neither exists.
                return referenceMeasurements;
            }
        }

        #endregion

        #region Protected Properties

        protected Task InitializationTask { get; set; }

        /// <summary>
        /// The dictionary is keyed by unit name, so two units sharing a name share one repository.
        /// </summary>
        protected Dictionary<string,ReferenceMeasurementRepository> Repositories = new Dictionary<string, ReferenceMeasurementRepository>();

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a Boolean value indicating whether the current instance has been initialized.
        /// </summary>
        /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Gets or sets a Boolean value indicating whether or not stores references to the database.
        /// </summary>
        /// <value>
        /// <c>true</c> if references shall be stored; otherwise, <c>false</c>.
        /// </value>
        public bool StoreReferences { get; set; }
        /// <summary>
        /// Gets or sets the available <see cref="IMeasurementUnit"/>.
        /// </summary>
        /// <value>
        /// An <see cref="IList{T}"/> of <see cref="IMeasurementUnit"/> the history service is working with.
        /// </value>
        protected IList<IMeasurementUnit> MeasurementUnits { get; set; }

        protected string Name { get; set; }

        public uint MaximumReferenceSpectraPerChannelToKeep { get; set; }

        public TimeSpan MaximumEnergyTrendLength { get; set; }

        #endregion

        #region Public Methods

        public void AppendEnergyTrends(ReferenceMeasurementResultBase rmr)
        {
            if(rmr is SpectralReferenceMeasurementResult energyTrendReference)
            {
                lock (Repositories)
                {
                    if(Repositories.TryGetValue(rmr.MeasurementUnitName, out var repository))
                    {
                        // AddRange appends, so calling this twice on the same result adds the
                        // trends twice.
                        energyTrendReference.EnergyTrends.AddRange(repository.GetEnergyTrends());
                    }
                }
            }
        }

        /// <summary>
        /// Adds a <see cref="ReferenceMeasurement" /> to the database.
        /// </summary>
        /// <param name="referenceMeasurementResult">The <see cref="ReferenceMeasurement" /> result.</param>
        public void AddToHistory(ReferenceMeasurementResultBase referenceMeasurementResult)
        {
            // When storing is switched off, the result is dropped without being logged.
            if (!this.StoreReferences)
            {
                return;
            }

            var stopWatch = System.Diagnostics.Stopwatch.StartNew();

            this.SaveReferenceMeasurement(referenceMeasurementResult);

            stopWatch.Stop();

            // The time logged covers waiting for the lock as well as the save itself.
            Logger.Information(this.Name,$"Saving {referenceMeasurementResult.ReferenceMeasurementType} for measurement unit {referenceMeasurementResult.MeasurementUnitName} needed {stopWatch.ElapsedMilliseconds}ms");
        }

        public ReferenceMeasurementQuickInfo[] GetHistory(string measurementUnitName)
        {
            lock (this.Repositories)
            {
                if (!this.Repositories.TryGetValue(measurementUnitName, out var repository))
                {
                    return null;
                }

                // A missing unit gives null rather than an empty array.
                return repository.GetQuickInfos();
            }
        }

        public ReferenceMeasurementResultBase GetReferenceMeasurementFromHistory(string measurementUnitName,
            ReferenceMeasurementType referenceMeasurementType, DateTime timestamp)
        {
            lock (this.Repositories)
            {
                if (!this.Repositories.TryGetValue(measurementUnitName, out var repository))
                {
                    return null;
                }

                return repository.GetReferenceMeasurement(referenceMeasurementType, timestamp);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceHistoryService" /> class.
        /// </summary>
        /// <param name="path">The directory for the database.</param>
        /// <param name="name">The name of the <see cref="ReferenceHistoryService"/> instance.</param>
        /// <param name="measurementUnits">The available <see cref="IMeasurementUnit" />s.</param>
        public ReferenceHistoryService(string path, string name, IEnumerable<IMeasurementUnit> measurementUnits)
        {
            this.Name = name;

            this.MeasurementUnits = measurementUnits.ToList();

            this.Path = path;
            
            // Initialize runs before StoreReferences is set, so for the whole of construction
            // StoreReferences is still false.
            Initialize();

            this.StoreReferences = true;
        }
        
        public void DeInit()
        {
            // Returning here makes calling DeInit a second time harmless.
            if(!this.IsInitialized)
            {
                return;
            }

            // Only units of type SpectralMeasurementUnitBase were subscribed to, so only those are
            // unsubscribed here.
            foreach (var measurementUnit in this.MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
            {
                measurementUnit.InitializationStateChangedEvent -= OnMeasurementUnitInitializationStateChanged;
            }

            lock (this.Repositories)
            {
                // Clearing the dictionary drops every repository while MeasurementUnits stays as
                // it is; a later Update uses that list to work out which units were added and
                // removed.
                this.Repositories.Clear();
            }

            this.IsInitialized = false;
        }

        public void Update(IList<IMeasurementUnit> measurementUnits)
        {
            // Before initialization only the list is replaced; no subscriptions or loads happen
            // here.
            if(!this.IsInitialized)
            {
                this.MeasurementUnits = measurementUnits;

                return;
            }

            foreach (var removedMeasurementUnit in this.MeasurementUnits.Where(x => !measurementUnits.Contains(x)))
            {
                if (removedMeasurementUnit is SpectralMeasurementUnitBase spectralMeasurementUnit)
                {
                    spectralMeasurementUnit.InitializationStateChangedEvent -= OnMeasurementUnitInitializationStateChanged;
                }

                // Removal goes by name, so a removed unit that shares its name with a unit still
                // present also unloads that unit's repository.
                // Removals run before the new units load, so a new unit carrying a removed unit's
                // name loads its own repository.
                UnloadReferenceMeasurementsForUnit(removedMeasurementUnit);
            }

            // Contains uses the unit's equality, so a unit that is replaced by an equal one is
            // treated as unchanged.
            foreach(var newMeasurementUnit in measurementUnits.Where(x => !MeasurementUnits.Contains(x)))
            {
                if (newMeasurementUnit is SpectralMeasurementUnitBase spectralMeasurementUnit)
                {
                    spectralMeasurementUnit.InitializationStateChangedEvent += OnMeasurementUnitInitializationStateChanged;
                }

                // Units that are not yet initialized are loaded later, through the state-change
                // event.
                if (newMeasurementUnit.IsInitialized)
                {
                    LoadReferenceMeasurementsForUnit(newMeasurementUnit);
                }
            }

            this.MeasurementUnits = measurementUnits;
        }

        private void OnMeasurementUnitInitializationStateChanged(IComposable sender)
        {
            // Only units of type SpectralMeasurementUnitBase raise this event to this handler; any
            // other sender is ignored.
            if(!(sender is SpectralMeasurementUnitBase measurementUnit))
            {
                return;
            }

            if(measurementUnit.IsInitialized)
            {
                LoadReferenceMeasurementsForUnit(measurementUnit);
            }
            else
            {
                UnloadReferenceMeasurementsForUnit(measurementUnit);
            }
        }

        #endregion

        #region Protected Methods

        protected void Initialize()
        {
            // Subscribing before the initial load means a unit that becomes initialized during the
            // load is still picked up; LoadReferenceMeasurementsForUnit ignores duplicates.
            foreach (var measurementUnit in this.MeasurementUnits.OfType<SpectralMeasurementUnitBase>())
            {
                measurementUnit.InitializationStateChangedEvent +=OnMeasurementUnitInitializationStateChanged;
            }

            var stopWatch = System.Diagnostics.Stopwatch.StartNew();

            LoadReferenceMeasurements();

            this.IsInitialized = true;

            // The logged time also includes the time taken to subscribe to the events.
            Logger.Trace(Name,$"Loading reference measurements needed {stopWatch.ElapsedMilliseconds} ms");
        }

        #endregion

        #region Private Methods

        private void LoadReferenceMeasurements()
        {
            // Only spectral units that are already initialized are loaded here; the rest wait for
            // their event.
            foreach(var spectralMeasurementUnit in this.MeasurementUnits.OfType<ISpectralMeasurementUnit>().Where(mu => mu.IsInitialized))
            {
                LoadReferenceMeasurementsForUnit(spectralMeasurementUnit);
            }
        }

        private void UnloadReferenceMeasurementsForUnit(IMeasurementUnit measurementUnit)
        {
            lock(this.Repositories)
            {
                if(this.Repositories.ContainsKey(measurementUnit.Name))
                {
                    this.Repositories.Remove(measurementUnit.Name);
                }
            }
        }

        private void LoadReferenceMeasurementsForUnit(IMeasurementUnit measurementUnit)
        {
            lock (this.Repositories)
            {
                // This guard makes loading idempotent, so both the event and Update may load the
                // same unit.
                if (!this.Repositories.ContainsKey(measurementUnit.Name))
                {
                    // The repository is built while the lock is held, so every other repository
                    // access waits until it has been built.
                    this.Repositories.Add(measurementUnit.Name, new ReferenceMeasurementRepository(this.Path, measurementUnit));
                }
            }
        }

        /// <summary>
        /// The lock is taken on the first MoveNext and stays held until the enumeration ends or is
        /// disposed, so a consumer that stops partway without disposing keeps the lock.
        /// </summary>
        public IEnumerable<NamedByteData> GetSnapshot()
        {
            lock (Repositories)
            {
                foreach(var repository in this.Repositories.Values)
                {
                    foreach(var namedByteData in repository.GetSnapshot())
                    {
                        yield return namedByteData;
                    }
                }
            }
        }

        private void SaveReferenceMeasurement(ReferenceMeasurementResultBase referenceMeasurementResult)
        {
            lock (Repositories)
            {
                // A result for a unit with no loaded repository is dropped without a word, though
                // the caller still logs it as saved.
                if(Repositories.TryGetValue(referenceMeasurementResult.MeasurementUnitName, out var repository))
                {
                    repository.Add(referenceMeasurementResult);
                }
            }
        }

        #endregion
    }
}
