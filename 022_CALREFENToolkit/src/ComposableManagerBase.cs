/*
 * Holds the root composable of a system configuration and loads, saves and locks it from one of
 * two sources: an XML file or the application-specific store in the configuration repository. The
 * constructor prepares the repositories, swaps the given ApplicationInfo for its registered entry
 * when one exists, clears the source state and creates the type provider. Each load clears the
 * source state first and builds the composite through CreateCompositeFromStore. It records its
 * source only on success, and UpdateSystemConfiguration and the lock methods later read that
 * source. Registration compares the previous and new versions to pick a registration type for a
 * subclass hook, then drops the loaded state.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Data;
using CALREFEN.Toolkit.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Subclasses supply the core assembly and react to registration and unregistration through the
    /// abstract hooks at the end of the class.
    /// </summary>
    public abstract class ComposableManagerBase
    {
        /// <summary>
        /// Path of the loaded XML file, set only after LoadSystemConfigurationFromFile passes all
        /// its checks and cleared by ResetSystemConfigurationSource.
        /// </summary>
        protected string XmlFile;
        private IComposable _rootComposable;
        /// <summary>
        /// Where the current RootComposable came from; it is Unknown after every reset and until a
        /// load succeeds, which makes UpdateSystemConfiguration throw and
        /// GetLoadedSystemConfigurationPath return null.
        /// </summary>
        protected SystemConfigurationSource SystemConfigurationSourceType;
        protected IComposable RootComposable
        {
            get
            {
                return _rootComposable;
            }
            // Keeps the back-reference of an ApplicationControllerBase root in step: the outgoing
            // controller is detached from this manager and the incoming one attached. The equality
            // check stops a reassignment of the same root from detaching it, and setting null only
            // detaches.
            set
            {
                if(_rootComposable == value)
                    return;

                if(_rootComposable is ApplicationControllerBase)
                    (_rootComposable as ApplicationControllerBase).ComposableManager = null;

                _rootComposable = value;

                if(_rootComposable is ApplicationControllerBase)
                    (_rootComposable as ApplicationControllerBase).ComposableManager = this;
            }
        }
        public ApplicationInfo ApplicationInfo { get; private set; }
        /// <summary>
        /// Configurations in the last loaded store whose composable type could not be resolved;
        /// null after a reset.
        /// </summary>
        public IEnumerable<ComposableConfiguration> ListNotSupportedComposables { get; set; }
        public CalrefenConfigurationRepository CalrefenConfigRepo { get; protected set; }
        public IDirectoryRepository AppDataRepo { get; set; }
        public IComposableTypeProvider TypeProvider { get; private set; }

        /// <summary>
        /// Passes no data-repository path, so the data repository is built from applicationInfo
        /// when that is non-null.
        /// </summary>
        protected ComposableManagerBase(ApplicationInfo applicationInfo) :
            this(null, applicationInfo)
        {
        }
        /// <summary>
        /// A non-blank data path wins over applicationInfo; with neither, AppDataRepo stays null
        /// until RegisterApplication creates it. Without a configuration path the repository's
        /// parameterless constructor is used and useAppSysConfigRepos has no effect.
        /// </summary>
        protected ComposableManagerBase(string pathToApplicationDataRepository, ApplicationInfo applicationInfo,
                                        string pathToCalrefenConfigurationRepository = null, bool useAppSysConfigRepos = true)
        {
            if(!String.IsNullOrWhiteSpace(pathToApplicationDataRepository))
                AppDataRepo = new ApplicationDataRepository(pathToApplicationDataRepository);
            else if(applicationInfo != null)
                AppDataRepo = new ApplicationDataRepository(applicationInfo);

            if(!String.IsNullOrWhiteSpace(pathToCalrefenConfigurationRepository))
                CalrefenConfigRepo = new CalrefenConfigurationRepository(pathToCalrefenConfigurationRepository, useAppSysConfigRepos);
            else
                CalrefenConfigRepo = new CalrefenConfigurationRepository();

            // Prefers the entry already registered in the repository and falls back to the passed
            // object when none matches.
            if(applicationInfo != null)
                ApplicationInfo = GetRegisteredApplications().GetApplicationInfo(applicationInfo) ?? applicationInfo;

            ResetSystemConfigurationSource();
            RefreshTypeProvider();
        }

        public void RefreshTypeProvider()
        {
            TypeProvider = new ComposableTypeProvider();
        }

        /// <summary>
        /// The inner call sets the source to ApplicationSpecific on success, and the assignment
        /// also attaches a controller root to this manager. Returns null when no ApplicationInfo is
        /// set or no store exists.
        /// </summary>
        public IComposable LoadSystemConfiguration()
        {
            ResetSystemConfigurationSource();
            return RootComposable = LoadAppSpecificSystemConfiguration();
        }
        public IComposable LoadSystemConfigurationFromFile(string pathToXmlFile, bool createNewGuids, bool ignoreMissingPlugins=false)
        {
            // Resetting before validation means a failed call still leaves the manager with no
            // recorded source.
            ResetSystemConfigurationSource();

            if(String.IsNullOrWhiteSpace(pathToXmlFile))
                throw new ArgumentNullException("pathToXmlFile");

            var configurationStore = ComposableConfigurationStoreExtensions.LoadComposableConfigurationStore(pathToXmlFile, createNewGuids);
            if(configurationStore == null)
                throw new ComposableBuilderException("Wrong system configuration");

            // The root is assigned before the missing-plugin check, so when that check throws,
            // RootComposable holds the built composite while the source stays Unknown and
            // UpdateSystemConfiguration refuses to save it.
            RootComposable = CreateCompositeFromStore(configurationStore, ignoreMissingPlugins);

            if(RootComposable == null)
                return null;

            // check for configuration, which cannot be loaded without the correct plugin
            IEnumerable<ComposableConfiguration> lstConfigs = ListNotSupportedComposables = configurationStore.GetUnknownComposableConfigurations();
            // Reuses the sequence when it is already an array, otherwise materialises it once so
            // Any and the loop do not enumerate it twice.
            ComposableConfiguration[] aConfigs = lstConfigs as ComposableConfiguration[] ?? lstConfigs.ToArray();
            // With ignoreMissingPlugins the unknown configurations are only kept in
            // ListNotSupportedComposables; otherwise the exception message has one localized line
            // per configuration, each giving its name, kind and type, joined with newlines.
            if(aConfigs.Any() && !ignoreMissingPlugins)
            {
                string msg = String.Empty;
                foreach(var composableConfig in aConfigs)
                {
                    if(!String.IsNullOrEmpty(msg))
                        msg += System.Environment.NewLine;
                    msg += String.Format("MissingComposablePluginText3".Localize(), composableConfig.Name, composableConfig.LoadedComposableKind, composableConfig.ComposableType);
                }
                throw new MissingComposablePluginException(msg);
            }

            // The source is recorded only after every check has passed, so
            // UpdateSystemConfiguration writes back to this same file.
            SystemConfigurationSourceType = SystemConfigurationSource.XmlFile;
            XmlFile = pathToXmlFile;

            return RootComposable;
        }
        public IComposable LoadAppSpecificSystemConfiguration()
        {
            ResetSystemConfigurationSource();
            if(ApplicationInfo == null)
                return null;

            // The overload below resets again and fills ListNotSupportedComposables; the source
            // type is set here afterwards, so that list survives.
            RootComposable = LoadAppSpecificSystemConfiguration(ApplicationInfo);

            if(RootComposable == null)
                return null;

            SystemConfigurationSourceType = SystemConfigurationSource.ApplicationSpecific;
            return RootComposable;
        }
        /// <summary>
        /// Builds a composite without touching RootComposable or the source type; callers that want
        /// it as the current configuration assign it themselves. Returns null when the repository
        /// has no store for the application.
        /// </summary>
        public IComposable LoadAppSpecificSystemConfiguration(ApplicationInfo applicationInfo, bool ignoreMissingPlugins=false)
        {
            ResetSystemConfigurationSource();
            var configurationStore = CalrefenConfigRepo.LoadAppSpecificSystemConfiguration(applicationInfo);
            if(configurationStore == null)
                return null;

            // check for configuration, which cannot be loaded without the correct plugin
            ListNotSupportedComposables = configurationStore.GetUnknownComposableConfigurations();

            return CreateCompositeFromStore(configurationStore, ignoreMissingPlugins);
        }
        /// <summary>
        /// Unlike the other loaders it leaves the source state alone and never ignores missing
        /// plugins.
        /// </summary>
        public IComposable LoadTemplateSystemConfiguration(ApplicationInfo applicationInfo, SystemConfigurationTemplateInfo template)
        {
            var configurationStore = CalrefenConfigRepo.LoadTemplateSystemConfiguration(applicationInfo, template);
            if(configurationStore == null)
                return null;

            return CreateCompositeFromStore(configurationStore, false);
        }

        /// <summary>
        /// Virtual so subclasses can change how a store becomes a composite. A fresh type provider
        /// is used when TypeProvider is null.
        /// </summary>
        protected virtual IComposable CreateCompositeFromStore(ComposableConfigurationStore configurationStore, bool ignoreMissingPlugins)
        {
            var composableBuilder = new ComposableBuilder(configurationStore, TypeProvider ?? new ComposableTypeProvider(), ignoreMissingPlugins);
            return composableBuilder.Build();
        }

        /// <summary>
        /// Writes the root back to wherever it was loaded from. The ApplicationInfo returned by the
        /// app-specific save is not kept here.
        /// </summary>
        public virtual void UpdateSystemConfiguration()
        {
            if(RootComposable == null)
                throw new ComposableException("Cannot update the system configuration. Load a valid configuration first.");
            switch(SystemConfigurationSourceType)
            {
                case SystemConfigurationSource.XmlFile:
                    SaveSystemConfigurationToFile(XmlFile, RootComposable);
                    break;
                case SystemConfigurationSource.ApplicationSpecific:
                    SaveAppSpecificSystemConfiguration(ApplicationInfo, RootComposable);
                    break;
                case SystemConfigurationSource.Unknown:
                default:
                    throw new ComposableException("Cannot update the system configuration. Load a valid configuration first.");
            }
        }

        /// <summary>
        /// Creates the mutex utility through Framework on each call and hands the path through
        /// unchanged.
        /// </summary>
        public bool TryLockSystemConfiguration(string configFile)
        {
            return Framework.Create<IMutexUtility>().TryLockSystemConfiguration(configFile);
        }
        /// <summary>
        /// Unknown yields null, and the app-specific case asks the repository for the file name of
        /// the current ApplicationInfo.
        /// </summary>
        public string GetLoadedSystemConfigurationPath()
        {
            switch(SystemConfigurationSourceType)
            {
                case SystemConfigurationSource.XmlFile:
                    return XmlFile;
                case SystemConfigurationSource.ApplicationSpecific:
                    return CalrefenConfigRepo.GetAppSpecificSystemConfigurationFileName(ApplicationInfo);
                case SystemConfigurationSource.Unknown:
                default:
                    return null;
            }
        }
        /// <summary>
        /// Resolves the path the same way as GetLoadedSystemConfigurationPath. With nothing loaded
        /// it passes null on, and the result then depends on the mutex utility.
        /// </summary>
        public bool TryLockLoadedSystemConfiguration()
        {
            string configFile = null;
            switch(SystemConfigurationSourceType)
            {
                case SystemConfigurationSource.XmlFile:
                    configFile = XmlFile;
                    break;
                case SystemConfigurationSource.ApplicationSpecific:
                    configFile = CalrefenConfigRepo.GetAppSpecificSystemConfigurationFileName(ApplicationInfo);
                    break;
                case SystemConfigurationSource.Unknown:
                default:
                    break;
            }

            return TryLockSystemConfiguration(configFile);
        }
        public bool IsAppSpecificSystemConfigurationLockedExternally(ApplicationInfo applicationInfo)
        {
            var configFile = CalrefenConfigRepo.GetAppSpecificSystemConfigurationFileName(applicationInfo);
            return Framework.Create<IMutexUtility>().IsAppSpecificSystemConfigurationLockedExternally(configFile);
        }

        /// <summary>
        /// Throwing counterpart of TryLockLoadedSystemConfiguration.
        /// </summary>
        public void LockLoadedSystemConfiguration()
        {
            if(!TryLockLoadedSystemConfiguration())
                throw new SystemConfigurationLockException();
        }
        /// <summary>
        /// Takes no path, so the mutex utility decides which lock is released.
        /// </summary>
        public void UnlockLockedSystemConfiguration()
        {
            Framework.Create<IMutexUtility>().UnlockLockedSystemConfiguration();
        }

        /// <summary>
        /// Clears the source, the XML path and the unsupported list together, but leaves
        /// RootComposable as it is.
        /// </summary>
        protected void ResetSystemConfigurationSource()
        {
            SystemConfigurationSourceType = SystemConfigurationSource.Unknown;
            XmlFile = null;
            ListNotSupportedComposables = null;
        }

        /// <summary>
        /// Does nothing when the composable produces no store; virtual so subclasses can change how
        /// a file is written.
        /// </summary>
        public virtual void SaveSystemConfigurationToFile(string filename, IComposable composable)
        {
            var store = composable.CreateStore();
            if(store == null)
                return;

            store.Save(filename);
        }
        /// <summary>
        /// Replaces ApplicationInfo with the entry the repository returns, so later saves and
        /// lookups use it.
        /// </summary>
        public void SaveAppSpecificSystemConfiguration(IComposable composable)
        {
            if(ApplicationInfo == null)
                throw new ArgumentException("Current application not registered");
            ApplicationInfo = SaveAppSpecificSystemConfiguration(ApplicationInfo, composable);
        }
        public ApplicationInfo SaveAppSpecificSystemConfiguration(ApplicationInfo applicationInfo, IComposable composable)
        {
            var store = composable.CreateStore();
            if(store == null)
                return null;

            return SaveAppSpecificSystemConfiguration(applicationInfo, store);
        }
        /// <summary>
        /// Lowest save overload; both public overloads reach the repository through it.
        /// </summary>
        protected ApplicationInfo SaveAppSpecificSystemConfiguration(ApplicationInfo applicationInfo, ComposableConfigurationStore store)
        {
            if(store == null)
                throw new ArgumentNullException("store");

            return CalrefenConfigRepo.SaveAppSpecificSystemConfiguration(store, applicationInfo);
        }

        /// <summary>
        /// Returns the repository's registered entry, which RegisterApplication then adopts as
        /// ApplicationInfo.
        /// </summary>
        public ApplicationInfo RegisterSpecificApplication(ApplicationInfo applicationInfo)
        {
            if(applicationInfo == null)
                throw new ArgumentNullException("applicationInfo");

            return CalrefenConfigRepo.RegisterApplication(applicationInfo);
        }
        /// <summary>
        /// Replaces ApplicationInfo with whatever the repository returns, even when the argument is
        /// not the current application.
        /// </summary>
        public void UnregisterSpecificApplication(ApplicationInfo applicationInfo)
        {
            if(applicationInfo == null)
                throw new ArgumentNullException("applicationInfo");

            ApplicationInfo = CalrefenConfigRepo.UnregisterApplication(applicationInfo);
        }

        /// <summary>
        /// Selects the write-back target in UpdateSystemConfiguration and the path used for
        /// locking.
        /// </summary>
        protected enum SystemConfigurationSource
        {
            Unknown,
            XmlFile,
            ApplicationSpecific
        }
        /// <summary>
        /// Chosen by HandleApplicationRegistration from the old and new versions; ReInstallation
        /// means the versions match but the old entry is not marked installed.
        /// </summary>
        protected enum ApplicationRegistrationType
        {
            NoRegistration,
            Unchanged,
            FirstInstallation,
            MajorUpdate,
            MinorUpdate,
            PatchUpdate,
            ReInstallation,
        }

        /// <summary>
        /// Captures the latest stored version under the same name before registering, because
        /// HandleApplicationRegistration compares against it. With no ApplicationInfo nothing is
        /// registered and the hook receives NoRegistration.
        /// </summary>
        public void RegisterApplication(string configPath = null)
        {
            ApplicationInfo old = null;
            if(ApplicationInfo != null)
            {
                var infos = CalrefenConfigRepo.ApplicationInfoStore.GetApplicationInfos(ApplicationInfo.Name);
                old = ApplicationInfo.GetLatestVersion(ApplicationInfo, infos);
                // A clone, so later changes to the stored object do not alter the version
                // snapshot.
                if(old != null)
                    old = old.Clone();

                ApplicationInfo = RegisterSpecificApplication(ApplicationInfo);

                if(AppDataRepo == null)
                    AppDataRepo = new ApplicationDataRepository(ApplicationInfo);
            }

            HandleApplicationRegistration(old, ApplicationInfo, configPath);
        }
        /// <summary>
        /// The subclass hook runs while the application is still registered, before the repository
        /// entry is removed.
        /// </summary>
        public void UnregisterApplication()
        {
            if(ApplicationInfo == null)
                return;

            OnApplicationUnregistration(ApplicationInfo);

            UnregisterSpecificApplication(ApplicationInfo);
        }

        /// <summary>
        /// Checks from the closest version match to the weakest. For example, old 2.3.1 and new
        /// 2.3.4 give PatchUpdate, 2.3.1 and 2.5.0 give MinorUpdate, 1.x to 2.x gives MajorUpdate,
        /// and identical versions give Unchanged or ReInstallation. Only equality is compared, so a
        /// lower new version is classified the same way as a higher one.
        /// </summary>
        protected void HandleApplicationRegistration(ApplicationInfo oldApplicationInfo, ApplicationInfo newApplicationInfo, string configPath)
        {
            try
            {
                if(newApplicationInfo == null)
                {
                    OnApplicationRegistration(ApplicationRegistrationType.NoRegistration, null, null, configPath);
                    return;
                }

                if(oldApplicationInfo == null)
                {
                    // installation
                    OnApplicationRegistration(ApplicationRegistrationType.FirstInstallation, null, newApplicationInfo, configPath);
                    return;
                }
                if(oldApplicationInfo.MajorVersion.Equals(newApplicationInfo.MajorVersion) &&
                   oldApplicationInfo.MinorVersion.Equals(newApplicationInfo.MinorVersion) &&
                   oldApplicationInfo.PatchVersion.Equals(newApplicationInfo.PatchVersion))
                {
                    OnApplicationRegistration(oldApplicationInfo.IsInstalled ? ApplicationRegistrationType.Unchanged : ApplicationRegistrationType.ReInstallation,
                        oldApplicationInfo, newApplicationInfo, configPath);
                    return;
                }
                if(oldApplicationInfo.MajorVersion.Equals(newApplicationInfo.MajorVersion) &&
                   oldApplicationInfo.MinorVersion.Equals(newApplicationInfo.MinorVersion))
                {
                    // update required
                    OnApplicationRegistration(ApplicationRegistrationType.PatchUpdate, oldApplicationInfo, newApplicationInfo, configPath);
                    return;
                }
                if(oldApplicationInfo.MajorVersion.Equals(newApplicationInfo.MajorVersion))
                {
                    // update required
                    OnApplicationRegistration(ApplicationRegistrationType.MinorUpdate, oldApplicationInfo, newApplicationInfo, configPath);
                    return;
                }
                // update required
                OnApplicationRegistration(ApplicationRegistrationType.MajorUpdate, oldApplicationInfo, newApplicationInfo, configPath);
            }
            catch(Exception ex)
            {
                // Hook failures are logged and rethrown unchanged.
                Logger.Error(ex);
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so after registration nothing is loaded and
                // callers must load a configuration again before saving or locking it.
                ResetSystemConfigurationSource();
                RootComposable = null;
            }
        }
        protected abstract void OnApplicationRegistration(ApplicationRegistrationType appRegType,
            ApplicationInfo oldApplicationInfo, ApplicationInfo newApplicationInfo, string configPath);

        protected abstract void OnApplicationUnregistration(ApplicationInfo applicationInfo);

        /// <summary>
        /// Also used by the constructor to look up the registered entry for the passed
        /// ApplicationInfo.
        /// </summary>
        public ApplicationInfoStore GetRegisteredApplications()
        {
            return CalrefenConfigRepo.ApplicationInfoStore;
        }

        public SystemConfigurationTemplateInfo[] GetSystemConfigurationTemplates(ApplicationInfo applicationInfo, string category = null)
        {
            return CalrefenConfigRepo.GetSystemConfigurationTemplates(applicationInfo, category);
        }

        /// <summary>
        /// Best-effort: backup failures are logged as errors and not rethrown.
        /// </summary>
        public void CreateSystemConfigurationBackup()
        {
            try
            {
                CalrefenConfigRepo.BackupRepository();
            }
            catch(Exception ex)
            {
                Common.Logging.Logger.Error(ex);
            }
        }
        public void RemoveAppSpecificSystemConfiguration(ApplicationInfo applicationInfo)
        {
            CalrefenConfigRepo.RemoveAppSpecificSystemConfiguration(applicationInfo);
        }
        public void RemoveSystemConfigurationTemplate(ApplicationInfo applicationInfo, SystemConfigurationTemplateInfo template)
        {
            CalrefenConfigRepo.RemoveTemplateSystemConfiguration(applicationInfo, template);
        }
        /// <summary>
        /// Fetches the templates without a category filter and removes each one.
        /// </summary>
        protected void RemoveSystemConfigurationTemplates(ApplicationInfo applicationInfo)
        {
            var configTemplates = CalrefenConfigRepo.GetSystemConfigurationTemplates(applicationInfo);
            foreach(var template in configTemplates)
                RemoveSystemConfigurationTemplate(applicationInfo, template);
        }

        /// <summary>
        /// Joins the major-minor part and the patch part, both read from the core assembly, with a
        /// dot.
        /// </summary>
        public string GetMajorMinorPatchVersion()
        {
            return String.Format("{0}.{1}",
                                 ApplicationInfo.GetMajorMinorVersionFromAssembly(GetApplicationCoreAssembly()),
                                 ApplicationInfo.GetPatchVersionFromAssembly(GetApplicationCoreAssembly()));
        }

        /// <summary>
        /// Builds a new info from the subclass's core assembly without consulting the registered
        /// entries.
        /// </summary>
        public ApplicationInfo GetApplicationInfo(string name, string displayName)
        {
            return new ApplicationInfo(name, displayName, GetApplicationCoreAssembly());
        }

        protected abstract Assembly GetApplicationCoreAssembly();

        /// <summary>
        /// Top-level template files get an empty category, and each immediate subdirectory's name
        /// becomes the category of its files; deeper folders are not visited. A missing or blank
        /// template path ends the import before the additional file is considered.
        /// </summary>
        protected void ImportSystemConfigurationTemplates(ApplicationInfo applicationInfo, string templatePath, string additionalConfigFile = null)
        {
            if(String.IsNullOrWhiteSpace(templatePath) || !Directory.Exists(templatePath))
                return;
            var repository = new FileSystemDirectoryRepository(Path.GetFullPath(templatePath));
            ImportSystemConfigurationTemplates(repository, applicationInfo, String.Empty);
            foreach(var category in repository.GetDirectories())
                ImportSystemConfigurationTemplates(repository.CreateRepository(category), applicationInfo, category);

            // The additional file is optional. It is stored without a category under its own file
            // name, with RelativeFile set to the path as given.
            if(String.IsNullOrWhiteSpace(additionalConfigFile) || !CalrefenFile.Exists(additionalConfigFile))
                return;

            ComposableConfigurationStore configurationStore = null;
            // An unreadable file is logged as a warning and skipped rather than aborting the
            // import.
            try
            {
                configurationStore = ComposableConfigurationStoreExtensions.Load(additionalConfigFile);
            }
            catch(Exception ex)
            {
                Common.Logging.Logger.Warning(ex);
            }
            if(configurationStore == null)
                return;

            var templateInfo = new SystemConfigurationTemplateInfo
            {
                DisplayName = Path.GetFileNameWithoutExtension(additionalConfigFile),
                RelativeFile = additionalConfigFile
            };
            CalrefenConfigRepo.SaveTemplateSystemConfiguration(configurationStore, applicationInfo, templateInfo);
        }
        private void ImportSystemConfigurationTemplates(IDirectoryRepository sourceRepository, ApplicationInfo applicationInfo, string category)
        {
            // Only files matching this pattern are imported, and each is saved under its file name
            // without extension, so a file named Lab with this extension gets DisplayName Lab.
            var templateFiles = sourceRepository.GetFiles("*.oscx");
            foreach(var templateFile in templateFiles)
            {
                string sourceTemplateFile = sourceRepository.GetPath(templateFile);
                string templateName = Path.GetFileNameWithoutExtension(templateFile);

                var configurationStore = LoadSystemConfigurationTemplate(sourceTemplateFile, templateName);
                // Files that are missing or fail to load are skipped.
                if(configurationStore == null)
                    continue;

                SystemConfigurationTemplateInfo templateInfo = new SystemConfigurationTemplateInfo
                {
                    DisplayName = templateName,
                    Category = category,
                    RelativeFile = templateFile
                };
                CalrefenConfigRepo.SaveTemplateSystemConfiguration(configurationStore, applicationInfo, templateInfo);
            }
        }
        /// <summary>
        /// Returns null for a missing or unreadable file and logs load errors as warnings.
        /// </summary>
        protected static ComposableConfigurationStore LoadSystemConfigurationTemplate(string templateFile, string templateName)
        {
            if(!CalrefenFile.Exists(templateFile))
                return null;

            ComposableConfigurationStore configurationStore = null;
            try
            {
                configurationStore = ComposableConfigurationStoreExtensions.Load(templateFile);
            }
            catch(Exception ex)
            {
                Common.Logging.Logger.Warning(ex);
            }
            if(configurationStore == null)
                return null;

            var rootConfig = configurationStore.GetRootConfiguration();
            // When the root is an application controller, the template name becomes its
            // configuration name. It also replaces the Name and DisplayName properties, but only
            // where those properties exist and already hold strings.
            if(rootConfig.ComposableKind == ComposableKind.ApplicationController)
            {
                rootConfig.Name = templateName; // template name means name of the new application
                // also change the name and displayname property of controller
                var nameProp = rootConfig.GetPropertyByName("Name");
                if(nameProp?.Value is string)
                    nameProp.Value = templateName;
                var displayNameProp = rootConfig.GetPropertyByName("DisplayName");
                if(displayNameProp?.Value is string)
                    displayNameProp.Value = templateName;
            }

            return configurationStore;
        }
    }
}
