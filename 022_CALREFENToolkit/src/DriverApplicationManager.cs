/*
 * Loads a single equipment composable tree from an XML file, from the configuration repository's
 * application-specific or template configurations, and saves edits back to where it came from.
 * Each loader calls ResetSystemConfigurationSource, then LoadEquipmentInternal, which builds the
 * equipment through LoadEquipmentFromStore and, on success, remembers the store in
 * currentLoadedStore. Only after a non-null equipment does a loader record
 * SystemConfigurationSourceType, XmlFile or currentApplicationInfo. UpdateSystemConfiguration
 * relies on that state and throws unless a load succeeded first. On every save,
 * GetComposableConfigurationStoreToSave reuses the loaded store when the edited tree has the same
 * structure. The static GetSpectrometerDevices helpers read device lists from a file without
 * touching any manager's state.
 */
namespace CALREFEN.Toolkit
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using CALREFEN.Common.Extensions;
    using CALREFEN.Common.Logging;
    using CALREFEN.Composables;
    using CALREFEN.Composables.Data;
    using CALREFEN.Driver;
    using CALREFEN.Extensions;
    using CALREFEN.Toolkit.Storage;

    /// <summary>The driver application manager.</summary>
    public class DriverApplicationManager
        : ComposableManagerBase
    {
        #region Fields

        /// <summary>The current loaded store.</summary>
        private ComposableConfigurationStore currentLoadedStore;

        /// <summary>The current application info.</summary>
        private ApplicationInfo currentApplicationInfo;

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="DriverApplicationManager"/> class.</summary>
        public DriverApplicationManager()
            : this(null)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="DriverApplicationManager"/> class.</summary>
        /// <param name="pathToApplicationDataRepository">The path to application data repository.</param>
        public DriverApplicationManager(string pathToApplicationDataRepository)
            : this(pathToApplicationDataRepository, null)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="DriverApplicationManager"/> class.</summary>
        /// <param name="pathToApplicationDataRepository">The path to application data repository.</param>
        /// <param name="pathToCalrefenConfigurationRepository">The path to CALREFEN configuration repository.</param>
        public DriverApplicationManager(string pathToApplicationDataRepository, string pathToCalrefenConfigurationRepository)
            : base(pathToApplicationDataRepository, null, pathToCalrefenConfigurationRepository, true)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>Gets a value indicating whether [is equipment top level].</summary>
        /// <value><c>true</c> if [is equipment top level]; otherwise, <c>false</c>.</value>
        public bool IsEquipmentTopLevel => this.GetRootComposableKind() == ComposableKind.Equipment;

        #endregion

        /// <summary>Loads the devices.</summary>
        /// <param name="filename">The filename.</param>
        /// <returns>IEnumerable&lt;IDevice&gt;.</returns>
        public IEnumerable<IDevice> LoadDevices(string filename)
        {
            // Delegates to the static two-argument overload with includeDisabledDevices set to
            // true, so disabled devices are returned as well; Equipment, currentLoadedStore and
            // the configuration source of this instance are left unchanged.
            return GetSpectrometerDevices(filename, true);
        }

        /// <summary>Loads the equipment.</summary>
        /// <returns>IEquipment.</returns>
        public IEquipment LoadEquipment()
        {
            // The source is reset first and set again only once an equipment has been built, so a
            // null return or an exception leaves no source from an earlier load in place.
            this.ResetSystemConfigurationSource();

            // The parameterless repository overload is used here; the application info recorded at
            // success comes from CurrentRegisteredApplication rather than from a caller argument.
            var configurationStore = this.CalrefenConfigRepo.LoadAppSpecificSystemConfiguration();
            if (configurationStore != null)
            {
                this.Equipment = LoadEquipmentInternal(configurationStore, false);
                if (this.Equipment != null)
                {
                    this.SystemConfigurationSourceType = SystemConfigurationSource.ApplicationSpecific;
                    this.currentApplicationInfo = this.CalrefenConfigRepo.CurrentRegisteredApplication;
                }
                // Unlike the other loaders, this overload fills ListNotSupportedComposables and
                // returns even when Equipment is null, for example for a store whose only
                // non-equipment entries include an OldSpectrometer.
                this.ListNotSupportedComposables = configurationStore.GetUnknownComposableConfigurations();
                return this.Equipment;
            }

            // Reached only when the repository returns no application-specific configuration;
            // Equipment and ListNotSupportedComposables keep their previous values in that case.
            return null;
        }

        /// <summary>Loads the equipment.</summary>
        /// <param name="pathToXmlFile">The path to XML file.</param>
        /// <param name="ignoreMissingPlugins">Ignore missing plugins if we want to retrigger an fix missing references in
        /// the composable structure</param>
        /// <returns>IEquipment.</returns>
        public IEquipment LoadEquipment(string pathToXmlFile, bool ignoreMissingPlugins = false)
        {
            this.ResetSystemConfigurationSource();

            // The null check comes after the reset, so even a null path clears the configuration
            // source before ArgumentNullException is thrown.
            if (pathToXmlFile == null)
            {
                throw new ArgumentNullException("pathToXmlFile");
            }

            // Passes false to LoadComposableConfigurationStore, whereas the static
            // GetSpectrometerDevices passes true for the same extension.
            var configurationStore = pathToXmlFile.LoadComposableConfigurationStore(false);
            this.Equipment = LoadEquipmentInternal(configurationStore, ignoreMissingPlugins);
            // A null equipment leaves XmlFile and ListNotSupportedComposables as they were from
            // the previous load.
            if (this.Equipment == null)
            {
                return null;
            }

            this.SystemConfigurationSourceType = SystemConfigurationSource.XmlFile;
            // XmlFile is the path UpdateSystemConfiguration writes back to when the source type is
            // XmlFile.
            this.XmlFile = pathToXmlFile;

            this.ListNotSupportedComposables = configurationStore.GetUnknownComposableConfigurations();
            return this.Equipment;
        }

        /// <summary>Gets the equipment.</summary>
        public IEquipment Equipment { get; protected set; }

        /// <summary>Loads the application specific equipment.</summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="ignoreMissingPlugins">The ignore missing plugins.</param>
        /// <returns>The <see cref="IEquipment"/>.</returns>
        public IEquipment LoadAppSpecificEquipment(ApplicationInfo applicationInfo, bool ignoreMissingPlugins = false)
        {
            this.ResetSystemConfigurationSource();

            // The caller chooses the application here, unlike the parameterless LoadEquipment,
            // which reads the repository's current registration.
            var configurationStore = this.CalrefenConfigRepo.LoadAppSpecificSystemConfiguration(applicationInfo);
            if (configurationStore == null)
            {
                return null;
            }

            this.Equipment = LoadEquipmentInternal(configurationStore, ignoreMissingPlugins);
            if (this.Equipment == null)
            {
                return null;
            }

            this.SystemConfigurationSourceType = SystemConfigurationSource.ApplicationSpecific;
            // Stored so that UpdateSystemConfiguration saves back to this same application through
            // the repository.
            this.currentApplicationInfo = applicationInfo;

            this.ListNotSupportedComposables = configurationStore.GetUnknownComposableConfigurations();
            return this.Equipment;
        }

        /// <summary>Loads the template equipment.</summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <param name="template">The template.</param>
        /// <returns>The <see cref="IEquipment"/>.</returns>
        public IEquipment LoadTemplateEquipment(ApplicationInfo applicationInfo, SystemConfigurationTemplateInfo template)
        {
            // This loader sets neither SystemConfigurationSourceType nor currentApplicationInfo
            // after a successful load, so where UpdateSystemConfiguration saves afterwards depends
            // only on the state ResetSystemConfigurationSource leaves behind.
            this.ResetSystemConfigurationSource();

            var configurationStore = this.CalrefenConfigRepo.LoadTemplateSystemConfiguration(applicationInfo, template);
            if (configurationStore == null)
            {
                return null;
            }

            this.Equipment = LoadEquipmentInternal(configurationStore, false);
            if (this.Equipment == null)
            {
                return null;
            }

            this.ListNotSupportedComposables = configurationStore.GetUnknownComposableConfigurations();
            return this.Equipment;
        }

        /// <summary>Loads the equipment internal.</summary>
        /// <param name="store">The store.</param>
        /// <param name="ignoreMissingPlugins">The ignore missing plugins.</param>
        /// <returns>The <see cref="IEquipment"/>.</returns>
        /// <exception cref="ComposableBuilderException">
        ///     Wrong system configuration
        ///     or
        ///     Wrong system configuration. No Equipment configured. Please provide a
        ///     system configuration with one Equipment.
        ///     or
        ///     Wrong system configuration. Two or more Equipments configured. Please
        ///     provide a system configuration with one Equipment.
        /// </exception>
        private IEquipment LoadEquipmentInternal(ComposableConfigurationStore store, bool ignoreMissingPlugins)
        {
            // Cleared before building, so that if the build throws or yields null,
            // UpdateSystemConfiguration refuses to run, GetRootComposableKind reports Undefined,
            // and no earlier store is merged into later saves.
            this.currentLoadedStore = null;
            if (store == null)
            {
                // Every public loader reaches this check, which is why the XML-file overload needs
                // no null check of its own on the loaded store.
                throw new ComposableBuilderException("Wrong system configuration");
            }

            this.Equipment = this.LoadEquipmentFromStore(store, ignoreMissingPlugins);
            if (this.Equipment != null)
            {
                // The remembered store is the argument as passed in, not the value ConvertStore
                // returned inside LoadEquipmentFromStore.
                this.currentLoadedStore = store;
            }

            return this.Equipment;
        }

        /// <summary>Loads the equipment from store.</summary>
        /// <param name="store">The store.</param>
        /// <param name="ignoreMissingPlugins">The ignore missing plugins.</param>
        /// <returns>The <see cref="IEquipment"/>.</returns>
        /// <exception cref="ComposableBuilderException">Wrong system configuration. No Equipment configured. Please provide a
        ///     system configuration with one Equipment.
        ///     or
        ///     Wrong system configuration. No Equipment configured. Please provide a
        ///     system configuration with one Equipment.
        ///     or
        ///     Wrong system configuration. Two or more Equipments configured. Please
        ///     provide a system configuration with one Equipment.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="store"/> is <see langword="null" />.</exception>
        private IEquipment LoadEquipmentFromStore(ComposableConfigurationStore store, bool ignoreMissingPlugins)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            // Convert older configurations to current version
            var convertedStore = ComposableConfigurationStoreConverter.ConvertStore(1, store);

            // Collects the configurations of kind Equipment; exactly one is required for a build,
            // and the checks below handle zero and more than one.
            var equipmentComposables =
                convertedStore.ComposableConfigurations.Where(x => x.ComposableKind == ComposableKind.Equipment)
                    .ToList();
            if (equipmentComposables == null)
            {
                throw new ComposableBuilderException("Wrong system configuration");
            }

            // With no Equipment entry, the result depends on OldSpectrometer entries: a store
            // holding a Device and an OldSpectrometer returns null, while a store holding only
            // Devices, or an empty store (All is true on an empty sequence), throws.
            if (equipmentComposables.Count < 1)
            {
                if (convertedStore.ComposableConfigurations.All(x => x.ComposableKind != ComposableKind.OldSpectrometer))
                {
                    throw new ComposableBuilderException(
                        "Wrong system configuration. No Equipment configured. Please provide a system configuration with one Equipment.");
                }

                return null;
            }

            // Two or more Equipment entries always throw, even when each of them would build on
            // its own.
            if (equipmentComposables.Count > 1)
            {
                throw new ComposableBuilderException(
                    "Wrong system configuration. Two or more Equipments configured. Please provide a system configuration with one Equipment.");
            }

            // Builds from the converted store, starting at the single equipment's UniqueID. The
            // manager's TypeProvider is used when set, otherwise a new ComposableTypeProvider; the
            // as-cast yields null if the built root is not an IEquipment.
            return
                new ComposableBuilder(convertedStore, this.TypeProvider ?? new ComposableTypeProvider(), ignoreMissingPlugins).Build
                    (equipmentComposables[0].UniqueID) as IEquipment;
        }

        /// <summary>
        /// Saves the given composable to a file and then reloads it as the manager's equipment.
        /// Note that the merge step still compares against the currentLoadedStore of the previous
        /// load, because currentLoadedStore is not cleared here.
        /// </summary>
        public override void SaveSystemConfigurationToFile(string filename, IComposable composable)
        {
            // Equipment is cleared and the source reset before any step that can throw, so a
            // failure leaves the manager with no equipment and no source.
            this.Equipment = null;
            this.ResetSystemConfigurationSource();

            var newStore = composable.CreateStore();
            if (newStore == null)
            {
                throw new ComposableException(
                    "Cannot save system configuration. Error during creation of composable configuration store.");
            }

            var storeToSave = this.GetComposableConfigurationStoreToSave(newStore);
            if (storeToSave == null)
            {
                throw new ComposableException(
                    "Cannot save system configuration. Error during creation of composable configuration store to save.");
            }

            // The file is written before the reload below, so an exception during the reload (for
            // instance a store without any Equipment entry) still leaves the file on disk.
            storeToSave.Save(filename);

            // Reloading with ignoreMissingPlugins set to true means plugins that cannot be found
            // do not stop the rebuild; a successful reload also makes storeToSave the new
            // currentLoadedStore.
            this.Equipment = this.LoadEquipmentInternal(storeToSave, true);
            this.SystemConfigurationSourceType = SystemConfigurationSource.XmlFile;
            this.XmlFile = filename;
        }

        #region Overrides of ComposableManagerBase

        /// <inheritdoc/>
        protected override void OnApplicationRegistration(ApplicationRegistrationType appRegType,
            ApplicationInfo oldApplicationInfo, ApplicationInfo newApplicationInfo, string configPath)
        {
        }

        /// <inheritdoc/>
        protected override void OnApplicationUnregistration(ApplicationInfo applicationInfo)
        {
        }

        #endregion Overrides of ComposableManagerBase

        /// <summary>Saves the app specific system configuration to file.</summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="equipment">The equipment.</param>
        public void SaveAppSpecificEquipment(ApplicationInfo applicationInfo, IEquipment equipment)
        {
            // Like the file save, the edited tree is first turned into a fresh store, and that
            // store is merged with the loaded one when their structures match.
            var newStore = equipment.CreateStore();
            if (newStore == null)
            {
                throw new ComposableException(
                    "Cannot save system configuration. Error during creation of composable configuration store.");
            }

            var storeToSave = this.GetComposableConfigurationStoreToSave(newStore);
            if (storeToSave != null)
            {
                this.SaveAppSpecificSystemConfiguration(applicationInfo, storeToSave);
            }

            // The passed equipment object is adopted as it is, without being rebuilt from the
            // saved store; currentLoadedStore is not replaced here.
            this.Equipment = equipment;

            this.SystemConfigurationSourceType = SystemConfigurationSource.ApplicationSpecific;
            // Recorded together with the source type, so a later UpdateSystemConfiguration writes
            // back to the same application.
            this.currentApplicationInfo = applicationInfo;
        }

        /// <summary>Updates the system configuration.</summary>
        public override void UpdateSystemConfiguration()
        {
            // Both a remembered store and an equipment are required; currentLoadedStore is set
            // only by a successful load, CreateNewComposable or CreateCompositeFromStore.
            if (this.currentLoadedStore == null || (this.Equipment == null))
            {
                throw new ComposableException(
                    "Cannot update the system configuration. Load a valid equipment first.");
            }

            var newStore = this.Equipment.CreateStore();
            if (newStore == null)
            {
                throw new ComposableException("Cannot save equipment. Error during creation of composable configuration store.");
            }

            // Either the fresh store or, when the structure is unchanged, the loaded store with
            // the new store's properties copied into it.
            var storeToSave = this.GetComposableConfigurationStoreToSave(newStore);
            switch (this.SystemConfigurationSourceType)
            {
                case SystemConfigurationSource.XmlFile:
                    {
                        // Overwrites the file recorded by the last XML load or the last
                        // SaveSystemConfigurationToFile.
                        storeToSave.Save(this.XmlFile);
                    }

                    break;
                case SystemConfigurationSource.ApplicationSpecific:
                    {
                        // Saves for the application recorded by the last app-specific load or by
                        // SaveAppSpecificEquipment.
                        this.CalrefenConfigRepo.SaveAppSpecificSystemConfiguration(storeToSave, this.currentApplicationInfo);
                    }

                    break;
                // Any other source type throws after the store was already merged, so nothing is
                // written, but currentLoadedStore may already hold the copied properties.
                default:
                    {
                        throw new ComposableException(
                            "Cannot update the system configuration. Load a valid equipment first.");
                    }
            }
        }

        /// <summary>Gets the composable configuration store to save.</summary>
        /// <param name="newStore">The new store.</param>
        /// <returns>The <see cref="ComposableConfigurationStore"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="newStore"/> is <see langword="null" />.</exception>
        private ComposableConfigurationStore GetComposableConfigurationStoreToSave(ComposableConfigurationStore newStore)
        {
            // Returns the fresh store unless it describes exactly the same tree as the loaded
            // store. In that case it copies the new store into the loaded store and returns that
            // instead. For example, a loaded equipment E with devices D1 and D2 gives a collection
            // of three; an edited store with the same three IDs, kinds and types returns the
            // loaded store, but adding D3 makes four entries and returns the new store.
            if (newStore == null)
            {
                throw new ArgumentNullException("newStore");
            }

            if (this.currentLoadedStore == null)
            {
                // With nothing loaded, for example right after a failed load, there is nothing to
                // merge into.
                return newStore;
            }

            var newRootComposable = newStore.GetRootConfiguration();
            if (newRootComposable == null)
            {
                return newStore;
            }

            // The root is matched by UniqueID; a root that is new to the loaded store means a
            // different tree, so the fresh store is used.
            var loadedRootComposable = this.currentLoadedStore.GetConfiguration(newRootComposable.UniqueID);

            if (loadedRootComposable == null)
            {
                return newStore;
            }

            // The comparison set is the loaded root's linked child configurations plus the root
            // itself.
            var loadedComposableCollection = this.currentLoadedStore.GetLinkedChildConfigurations(loadedRootComposable.UniqueID);
            loadedComposableCollection.Add(loadedRootComposable);

            // Unknown composables are removed from the new store before counting. This happens
            // only on the paths past this point; the three earlier returns hand back the new store
            // with those entries still in it.
            newStore.RemoveUnknownComposablesFromStore();

            // false if the number of composables is different
            if (newStore.ComposableConfigurations.Count != loadedComposableCollection.Count)
            {
                return newStore;
            }

            foreach (var newComposable in newStore.ComposableConfigurations)
            {
                bool found = false;
                // The inner loop does not stop at the first match, so if the loaded collection
                // held the same UniqueID twice, the last entry with that ID decides whether it
                // counts as found.
                foreach (var loadedComposable in loadedComposableCollection)
                {
                    if (loadedComposable.UniqueID.Equals(newComposable.UniqueID))
                    {
                        found = true;
                        if (loadedComposable.ComposableKind != newComposable.ComposableKind)
                        {
                            found = false;
                        }

                        // Matching IDs are not enough: both kind and type must agree, so replacing
                        // a device with another type under the same ID counts as a structural
                        // change.
                        if (loadedComposable.ComposableType.CompareTo(newComposable.ComposableType) != 0)
                        {
                            found = false;
                        }
                    }
                }

                // The first new entry without an exact match ends the comparison and returns the
                // fresh store.
                if (!found)
                {
                    return newStore;
                }
            }

            Logger.Trace(
                "DriverApplicationManager",
                $"Before: Store: XML version: {newStore.XmlVersion}, Store version: {newStore.StoreVersion}, Requested XML version: {newStore.RequestedXmlVersion}, Requested store version: {newStore.RequestedStoreVersion}{Environment.NewLine}_currentLoadedStore: XML version: {currentLoadedStore.XmlVersion}, Store version: {currentLoadedStore.StoreVersion}, Requested XML version: {currentLoadedStore.RequestedXmlVersion}, Requested store version: {currentLoadedStore.RequestedStoreVersion}");
            
            // Called on the loaded store with the new store as argument, and the loaded store
            // object is what gets returned; the traces before and after log the XML and store
            // versions of both stores, so changes made by this call show up in the log.
            this.currentLoadedStore.CopyPropertiesFromStore(newStore);

            Logger.Trace(
                nameof(DriverApplicationManager),
                $"After: Store: XML version: {newStore.XmlVersion}, Store version: {newStore.StoreVersion}, Requested XML version: {newStore.RequestedXmlVersion}, Requested store version: {newStore.RequestedStoreVersion}{Environment.NewLine}_currentLoadedStore: XML version: {currentLoadedStore.XmlVersion}, Store version: {currentLoadedStore.StoreVersion}, Requested XML version: {currentLoadedStore.RequestedXmlVersion}, Requested store version: {currentLoadedStore.RequestedStoreVersion}");
            
            return currentLoadedStore;
        }

        #region Overrides of ComposableManagerBase

        /// <inheritdoc/>
        protected override Assembly GetApplicationCoreAssembly()
        {
            // Returns the assembly containing this class, even when a subclass overrides nothing
            // else.
            return Assembly.GetExecutingAssembly();
        }

        /// <summary>Gets the driver composable.</summary>
        /// <param name="composableKind">The composable kind.</param>
        /// <param name="composableType">The type.</param>
        /// <returns>The <see cref="IComposable"/>.</returns>
        public IComposable CreateNewComposable(ComposableKind composableKind, string composableType)
        {
            // Falls back to a new ComposableTypeProvider when no TypeProvider is set, as
            // LoadEquipmentFromStore does.
            var driverConfig = this.TypeProvider ?? new ComposableTypeProvider();
            var composableTypeEntry = driverConfig.GetType(composableKind, composableType);

            // An unknown kind and type pair only logs a warning and returns null;
            // currentLoadedStore and the configuration source stay unchanged in that case.
            if (composableTypeEntry == null)
            {
                Logger.Warning($"Composable {composableKind}, {composableType} not found.");
                return null;
            }

            var composable = composableTypeEntry.Create();
            // The fresh composable's store replaces currentLoadedStore, so GetRootComposableKind
            // and IsEquipmentTopLevel report this composable's kind, and later saves merge against
            // it; Equipment itself is not changed.
            this.currentLoadedStore = composable.CreateStore();
            this.ResetSystemConfigurationSource();
            return composable;
        }

        /// <summary>Gets the composable kind.</summary>
        /// <returns>The <see cref="ComposableKind"/>.</returns>
        public ComposableKind GetRootComposableKind()
        {
            // Undefined when no store is remembered or the store has no root configuration.
            return this.currentLoadedStore?.GetRootConfiguration()?.ComposableKind ?? ComposableKind.Undefined;
        }

        #endregion Overrides of ComposableManagerBase

        /// <inheritdoc/>
        protected override IComposable CreateCompositeFromStore(ComposableConfigurationStore configurationStore, bool ignoreMissingPlugins)
        {
            var result = base.CreateCompositeFromStore(configurationStore, ignoreMissingPlugins);
            // The store is recorded only after the base call returns; if the base call throws,
            // currentLoadedStore keeps its previous value.
            this.currentLoadedStore = configurationStore;
            return result;
        }

        /// <summary>Gets the spectrometer devices.</summary>
        /// <param name="oscxFile">The oscx file.</param>
        /// <param name="includeDisabledDevices">The include disabled devices.</param>
        /// <param name="rootComposable">The root composable.</param>
        /// <returns>IList&lt;ISpectrometerDevice&gt;.</returns>
        public static IList<ISpectrometerDevice> GetSpectrometerDevices(
            string oscxFile,
            bool includeDisabledDevices,
            out IComposable rootComposable)
        {
            // Set to null first, so it stays null on the non-tree branch below.
            rootComposable = null;

            // A throwaway manager built with null repository paths is used only to reach the
            // protected CreateCompositeFromStore; its state is discarded afterwards.
            var manager = new DriverApplicationManager();
            var configurationStore = oscxFile.LoadComposableConfigurationStore(true);

            List<IComposable> list;

            // The root configuration is dereferenced without a check. In both branches, the result
            // keeps only ISpectrometerDevice objects that are enabled (or all of them when
            // includeDisabledDevices is true) and whose HasDeviceAsParent is false, which drops
            // devices nested inside other devices.
            var rootKind = configurationStore.GetRootConfiguration().ComposableKind;
            // An Equipment or Device root is built as one tree and its Device descendants are
            // collected from it; any other root kind leads to building each Device configuration
            // on its own.
            if (rootKind == ComposableKind.Equipment || rootKind == ComposableKind.Device)
            {
                rootComposable = manager.CreateCompositeFromStore(configurationStore, true);

                list = rootComposable.GetAllChildComponents().Where(x => x.ComposableKind == ComposableKind.Device)
                    .ToList();
            }
            else
            {
                // This builder overload receives no type provider, and each Device configuration
                // is built separately from its own UniqueID.
                var componentSelectionBuilder = new ComposableBuilder(configurationStore, false);
                list =
                    configurationStore.ComposableConfigurations
                        .Where(x => x.ComposableKind == ComposableKind.Device)
                        .Select(x => componentSelectionBuilder.Build(x.UniqueID))
                        .ToList();
            }

            // filter to include enabled devices
            return list.OfType<ISpectrometerDevice>()
                .Where(x => (x.IsEnabled || includeDisabledDevices) && !x.HasDeviceAsParent()).ToList();
        }

        /// <summary>Gets the spectrometer devices.</summary>
        /// <param name="oscxFile">The oscx file.</param>
        /// <param name="includeDisabledDevices">if set to <c>true</c> [include disabled devices].</param>
        /// <returns>The <see cref="IList{ISpectrometerDevice}"/>.</returns>
        public static IList<ISpectrometerDevice> GetSpectrometerDevices(
            string oscxFile,
            bool includeDisabledDevices)
        {
            IComposable root;
            // Uses the GetDevicesFromOscx extension rather than the three-argument overload,
            // discards the root it returns, and filters on IsEnabled alone, without the
            // HasDeviceAsParent filter applied there.
            var devices = oscxFile.GetDevicesFromOscx(out root, true);
            return
                devices.OfType<ISpectrometerDevice>()
                    .Where(x => x.IsEnabled || includeDisabledDevices)
                    .ToList();
        }
    }
}
