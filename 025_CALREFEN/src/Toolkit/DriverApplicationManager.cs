using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Services;
using CALREFEN.Composables;
using CALREFEN.Composables.Configuration;
using CALREFEN.Composables.Data;
using CALREFEN.Measurement;
using CALREFEN.Driver;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Storage;
using CALREFEN.Toolkit.Process;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Toolkit
{
    public class DriverApplicationManager : ComposableManagerBase
    {
        #region Fields
        private ComposableConfigurationStore _currentLoadedStore;
        private ApplicationInfo _currentApplicationInfo;
        #endregion

        #region Properties

        public bool IsEquipmentTopLevel => GetRootComposableKind() == ComposableKind.Equipment;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DriverApplicationManager" /> class.
        /// The driver serialization data and the default system configuration data are stored in the CALREFEN default data repository.
        /// </summary>
        public DriverApplicationManager()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverApplicationManager" /> class.
        /// The driver serialization data and the default system configuration data are stored in the <paramref name="pathToApplicationDataRepository"/> repository.
        /// </summary>
        /// <param name="pathToApplicationDataRepository">The path to application data repository.</param>
        public DriverApplicationManager(string pathToApplicationDataRepository)
            : this(pathToApplicationDataRepository, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverApplicationManager" /> class.
        /// </summary>
        /// <param name="pathToApplicationDataRepository">The path to application data repository.
        /// The driver serialization data and the default system configuration data are stored in this repository.
        /// If <c>null</c> the driver serialization data are stored in the CALREFEN default repository.</param>
        /// <param name="pathToCalrefenConfigurationRepository">The path to CalrefenConfiguration repository.
        /// <c>CalrefenConfiguration.xml</c> and the dsc files for the controllers and drivers are stored in this repository.
        /// If <c>null</c> all drives and controllers that are supported by this application are loaded -
        /// depending on the application, the loaded drive and controller components could be reduced.</param>
        public DriverApplicationManager(string pathToApplicationDataRepository, string pathToCalrefenConfigurationRepository)
            : base(pathToApplicationDataRepository, null, pathToCalrefenConfigurationRepository, true)
        {
            ReflectionCache.LoadFolder(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Loads the devices from the specified file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        public IEnumerable<IDevice> LoadDevices(string filename)
        {
            return GetSpectrometerDevices(filename, true);
        }
        #endregion Constructor

        #region Configuration
        /// <summary>
        /// Loads the equipment from the application specific system configuration.
        /// </summary>
        /// <returns></returns>
        public IEquipment LoadEquipment()
        {
            // The source is reset first so that a failed load leaves no stale source type behind.
            ResetSystemConfigurationSource();

            var store = CalrefenConfigRepo.LoadAppSpecificSystemConfiguration();

            // A missing application specific store returns null and leaves Equipment and the
            // unsupported list unchanged.
            if (store != null)
            {
                Equipment = LoadEquipmentInternal(store);

                if (Equipment != null)
                    SystemConfigurationSourceType = SystemConfigurationSource.ApplicationSpecific;

                // The unsupported list is set even when no equipment could be built, unlike the
                // other load methods, which return early.
                this.ListNotSupportedComposables = store.GetUnknownComposableConfigurations();

                return Equipment;
            }

            return null;
        }

        /// <summary>
        /// Loads the configuration by the given file.
        /// </summary>
        /// <param name="pathToXmlFile">The path to XML file.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">pathToXmlFile</exception>
        public IEquipment LoadEquipment(string pathToXmlFile)
        {
            // The reset happens before the null check, so even an ArgumentNullException clears the
            // previous source type.
            ResetSystemConfigurationSource();

            if (pathToXmlFile == null) throw new ArgumentNullException("pathToXmlFile");

            var store = ComposableConfigurationStoreExtensions.LoadComposableConfigurationStore(pathToXmlFile, false);

            Equipment = LoadEquipmentInternal(store);

            if (Equipment == null)
                return null;

            SystemConfigurationSourceType = SystemConfigurationSource.XmlFile;
            this.XmlFile = pathToXmlFile;

            ListNotSupportedComposables = store.GetUnknownComposableConfigurations();
            return Equipment;
        }

        /// <summary>
        /// Gets the equipment.
        /// </summary>
        /// <value>
        /// The equipment.
        /// </value>
        public IEquipment Equipment { get; protected set; }

        /// <summary>
        /// Loads the application specific configuration.
        /// </summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <returns></returns>
        public IEquipment LoadAppSpecificEquipment(ApplicationInfo applicationInfo)
        {
            ResetSystemConfigurationSource();

            var store = CalrefenConfigRepo.LoadAppSpecificSystemConfiguration(applicationInfo);

            if (store == null)
                return null;

            Equipment = LoadEquipmentInternal(store);

            if (Equipment == null)
                return null;

            SystemConfigurationSourceType = SystemConfigurationSource.ApplicationSpecific;
            _currentApplicationInfo = applicationInfo;


            ListNotSupportedComposables = store.GetUnknownComposableConfigurations();
            return Equipment;
        }

        public IEquipment LoadTemplateEquipment(ApplicationInfo applicationInfo, SystemConfigurationTemplateInfo template)
        {
            ResetSystemConfigurationSource();

            var store = CalrefenConfigRepo.LoadTemplateSystemConfiguration(applicationInfo, template);

            if (store == null)
                return null;

            Equipment = LoadEquipmentInternal(store);

            if (Equipment == null)
                return null;

            // A template load sets no source type, so UpdateSystemConfiguration refuses to save
            // until the equipment is saved elsewhere.
            ListNotSupportedComposables = store.GetUnknownComposableConfigurations();
            return Equipment;
        }

        private IEquipment LoadEquipmentInternal(ComposableConfigurationStore store)
        {
            // The store is cleared first so that a failed build cannot leave an older store paired
            // with new equipment.
            _currentLoadedStore = null;

            if (store == null)
                throw new ComposableBuilderException("Wrong system configuration");

            Equipment = LoadEquipmentFromStore(store);

            if (Equipment != null)
                _currentLoadedStore = store;

            return Equipment;
        }

        private IEquipment LoadEquipmentFromStore(ComposableConfigurationStore store)
        {
            if (store == null)
                throw new ArgumentNullException("store");

            // Stores are converted to the newest format before building, so older files load
            // through the same path.
            var newestStore = ComposableConfigurationStoreConverter.ConvertStore(1, store);

            var equipmentComposableConfigs = newestStore.ComposableConfigurations
                .Where(x => x.ComposableKind == ComposableKind.Equipment).ToList();

            if (equipmentComposableConfigs == null)
                throw new ComposableBuilderException("Wrong system configuration");

            // Exactly one equipment configuration is required; zero or several are rejected with
            // separate messages.
            if (equipmentComposableConfigs.Count < 1)
                throw new ComposableBuilderException("Wrong system configuration. No Equipment configured. Please provide a system configuration with one Equipment.");

            if (equipmentComposableConfigs.Count > 1)
                throw new ComposableBuilderException("Wrong system configuration. Two or more Equipments configured. Please provide a system configuration with one Equipment.");

            // The as cast yields null when the built root is not an IEquipment, and callers treat
            // null as a failed load.
            return new ComposableBuilder(newestStore).Build(equipmentComposableConfigs[0].UniqueID) as IEquipment;
        }

        /// <summary>
        /// Saves the system configuration of the given composable to the given file (<c>oscx</c> format).
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="composable">The composable whose configuration is saved.</param>
        public override void SaveSystemConfigurationToFile(string filename, IComposable composable)
        {
            // Equipment is cleared and the source reset before saving, so if creating or saving
            // the store throws, nothing points at the old configuration.
            Equipment = null;
            ResetSystemConfigurationSource();

            var store = composable.CreateStore();

            if (store == null)
                throw new ComposableException("Cannot save system configuration. Error during creation of composable configuration store.");

            var storeToSave = GetComposableConfigurationStoreToSave(store);
            if (storeToSave == null)
                throw new ComposableException("Cannot save system configuration. Error during creation of composable configuration store to save.");

            storeToSave.Save(filename);
            // The saved store is rebuilt, so Equipment afterwards is a new instance and not the
            // composable passed in.
            Equipment = LoadEquipmentInternal(storeToSave);

            SystemConfigurationSourceType = SystemConfigurationSource.XmlFile;
            this.XmlFile = filename;
        }
        #endregion

        #region ApplicationRegistrationEvents

        protected override void OnApplicationRegistration(ApplicationRegistrationType appRegType, ApplicationInfo oldApplicationInfo, ApplicationInfo newApplicationInfo, string configPath)
        {
            // do nothing
        }

        protected override void OnApplicationUnregistration(ApplicationInfo applicationInfo)
        {
            // do nothing
        }

        #endregion

        #region SpecificConfiguration
        /// <summary>
        /// Saves the application specific configuration.
        /// ApplicationInfo must be set.
        /// </summary>
        public void SaveAppSpecificEquipment(ApplicationInfo applicationInfo, IEquipment equipment)
        {
            var store = equipment.CreateStore();

            if (store == null)
                throw new ComposableException("Cannot save system configuration. Error during creation of composable configuration store.");

            var storeToSave = GetComposableConfigurationStoreToSave(store);
            // When no store to save is produced, nothing is written but the equipment and source
            // are still set as though saved.
            if (storeToSave != null)
            {
                SaveAppSpecificSystemConfiguration(applicationInfo, storeToSave);
            }

            this.Equipment = equipment;
            SystemConfigurationSourceType = SystemConfigurationSource.ApplicationSpecific;
            _currentApplicationInfo = applicationInfo;
        }
        #endregion

        /// <summary>
        /// Updates the system configuration (see SystemConfigurationSourceType).
        /// </summary>
        /// <exception cref="ComposableException">
        /// Cannot save equipment. Error during creation of composable configuration store.
        /// or
        /// Cannot update the system configuration. Load a valid equipment first.
        /// </exception>
        public override void UpdateSystemConfiguration()
        {
            // Both a loaded store and equipment are needed, since the store to save is matched
            // against the loaded one.
            if (_currentLoadedStore == null || this.Equipment == null)
                throw new ComposableException("Cannot update the system configuration. Load a valid equipment first.");

            var store = Equipment.CreateStore();

            if (store == null)
                throw new ComposableException("Cannot save equipment. Error during creation of composable configuration store.");

            var storeToSave = GetComposableConfigurationStoreToSave(store);

            // Only file and application specific sources can be written back; any other source
            // throws.
            switch (this.SystemConfigurationSourceType)
            {
                case SystemConfigurationSource.XmlFile:
                    storeToSave.Save(XmlFile);
                    break;
                case SystemConfigurationSource.ApplicationSpecific:
                    CalrefenConfigRepo.SaveAppSpecificSystemConfiguration(storeToSave, _currentApplicationInfo);
                    break;
                case SystemConfigurationSource.ActiveRegisteredApplication:
                default:
                    throw new ComposableException("Cannot update the system configuration. Load a valid equipment first.");

            }
        }

        /// <summary>
        /// Gets the composable configuration store to save. Ensures the GUIDS for the composable configuration items if the store only replaces parameters.
        /// </summary>
        /// <param name="store">The composable configuration store that will be saved.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">store</exception>
        private ComposableConfigurationStore GetComposableConfigurationStoreToSave(ComposableConfigurationStore store)
        {
            if (store == null)
                throw new ArgumentNullException("store");

            // Without a loaded store there is nothing to match against, so the new store is saved
            // as it is.
            if (_currentLoadedStore == null)
                return store;

            var rootStoreConf = store.GetRootConfiguration();
            if (rootStoreConf == null)
                return store;

            var rootConf = _currentLoadedStore.GetConfiguration(rootStoreConf.UniqueID);
            if (rootConf == null)
                return store;

            var loadedNestedConfigurations = _currentLoadedStore.GetLinkedChildConfigurations(rootConf.UniqueID);
            loadedNestedConfigurations.Add(rootConf);

            // The loaded store is reused only when both hold the same set of unique IDs; any added
            // or removed configuration saves the new store instead.
            if (store.ComposableConfigurations.Count != loadedNestedConfigurations.Count)
                return store;

            foreach (var c in store.ComposableConfigurations)
            {
                bool found = false;
                foreach (var mc in loadedNestedConfigurations)
                {
                    if (mc.UniqueID.Equals(c.UniqueID))
                        found = true;
                }

                if (!found)
                    return store;
            }

            // Copying only properties keeps the loaded store's IDs and structure, so a change of
            // parameters alone leaves the saved identities unchanged.
            _currentLoadedStore.CopyPropertiesFromStore(store);

            return _currentLoadedStore;
        }

        protected override Assembly GetApplicationCoreAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        public IComposable CreateNewComposable(ComposableKind composableKind, string composableType)
        {
            var componentType = new ComposableTypeProvider().GetType(composableKind, composableType);
            if (componentType == null)
                return null;

            var composable = componentType.Create();

            // The new composable's store becomes the loaded store so GetRootComposableKind and
            // later saves refer to it.
            _currentLoadedStore = composable.CreateStore();
            ResetSystemConfigurationSource();

            return composable;
        }


        public ComposableKind GetRootComposableKind()
        {
            if (_currentLoadedStore != null)
            {
                var rootConfig = _currentLoadedStore.GetRootConfiguration();
                if (rootConfig != null)
                    return rootConfig.ComposableKind;
            }

            // Generic is returned when nothing is loaded or the store has no root.
            return ComposableKind.Generic;
        }

        protected override IComposable CreateCompositeFromStore(ComposableConfigurationStore configurationStore)
        {
            var c = base.CreateCompositeFromStore(configurationStore);
            _currentLoadedStore = configurationStore;
            return c;
        }

        /// <summary>
        /// Gets the spectrometer devices from a file containing a composite, device or list of devices.
        /// </summary>
        /// <param name="oscxFile">A file containing a composite, device or list of devices.</param>
        /// <param name="includeDisabledDevices">if set to <c>true</c> [include disabled devices].</param>
        /// <param name="rootComposable">If the file contains a composite, this outparameter will return a reference to the 
        /// instantiated composite. Otherwise <c>rootComposable</c> will be set to <c>null</c>.</param>
        /// <returns>List of devices found in file.</returns>
        public static IList<ISpectrometerDevice> GetSpectrometerDevices(string oscxFile, bool includeDisabledDevices,
            out IComposable rootComposable)
        {
            rootComposable = null;

            var driverApplicationManager = new DriverApplicationManager();
            var store = oscxFile.LoadComposableConfigurationStore(true);

            List<IComposable> result;

            // Equipment or device roots are built as a composite and searched for child devices;
            // any other root builds each device configuration on its own.
            var rootKind = store.GetRootConfiguration().ComposableKind;
            if (rootKind == ComposableKind.Equipment || rootKind == ComposableKind.Device)
            {
                rootComposable = driverApplicationManager.CreateCompositeFromStore(store);
                result = rootComposable.GetAllChildComponents().Where(x => x.ComposableKind == ComposableKind.Device).ToList();
            }
            else
            {
                var builder = new ComposableBuilder(store);
                result =
                  store.ComposableConfigurations.Where(x => x.ComposableKind == ComposableKind.Device)
                      .Select(x => builder.Build(x.UniqueID))
                      .ToList();
            }

            // Devices nested under another device are left out so only top level devices are
            // returned.
            return result.OfType<ISpectrometerDevice>().Where(x => (x.IsEnabled || includeDisabledDevices) && 
                                                                   !x.HasDeviceAsParent()).ToList();
        }

        /// <summary>
        /// Gets the spectrometer devices from a file containing a composite, device or list of devices.
        /// </summary>
        /// <param name="oscxFile">A file containing a composite, device or list of devices.</param>
        /// <param name="includeDisabledDevices">if set to <c>true</c> [include disabled devices].</param>
        /// <returns>List of devices found in file.</returns>
        public static IList<ISpectrometerDevice> GetSpectrometerDevices(string oscxFile, bool includeDisabledDevices)
        {
            // This overload reads devices without building a composite and, unlike the other
            // overload, does not filter out devices with a device parent.
            return SpectralMeasurementUnitBase.GetDevicesFromOscx(oscxFile).OfType<ISpectrometerDevice>()
                .Where(x => x.IsEnabled || includeDisabledDevices).ToList();
        }
    }
}
