/*
 * Keeps a registry of applications in an XML mapping file, and stores, backs up and recovers each
 * application's system configuration file and its .oscx templates. Most operations validate the
 * ApplicationInfo with Check and resolve its folder through GetApplicationRepository. That folder
 * is either a per-application folder under AppSysConfig or the storage root itself. Registering
 * and unregistering reload the mapping file first and write it back when they change it. A
 * successful load copies the configuration to a last-working file; a failed load reads that copy
 * instead and restores it over the current file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Composables.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Storage
{
    public class CalrefenConfigurationRepository
    {
        /// <summary>
        /// The mapping file is kept in the AppSysConfig repository in both directory modes.
        /// </summary>
        private const string ApplicationMappingFileName = "AppSysConfigMapping.xml";
        private ApplicationInfoStore _applicationInfoStore;
        /// <summary>
        /// When false, the configuration and Templates folder of every application go straight into
        /// the storage root instead of a per-application folder.
        /// </summary>
        private bool _useAppSysConfigRepos;

        public CalrefenConfigurationRepository()
        {
            _useAppSysConfigRepos = true;
            Storage = new CalrefenConfigurationFileStorage();
            // Constructing loads the mapping file, and writes an empty one when it is missing or
            // blank.
            RefreshApplicationInfoStore();
        }

        public CalrefenConfigurationRepository(string rootDirectory, bool useAppSysConfigRepos = true)
        {
            Storage = new CalrefenConfigurationFileStorage(rootDirectory);
            _useAppSysConfigRepos = useAppSysConfigRepos;
            RefreshApplicationInfoStore();
        }

        public CalrefenConfigurationFileStorage Storage { get; private set; }

        /// <summary>
        /// Each read lazily creates the store and its list, then re-checks on disk for each entry
        /// whether that application has a configuration file. IsConfigurationAssigned is therefore
        /// current, but every access costs one file check per registered application.
        /// </summary>
        public ApplicationInfoStore ApplicationInfoStore
        {
            get
            {
                if (_applicationInfoStore == null)
                {
                    _applicationInfoStore = new ApplicationInfoStore();
                }

                if (_applicationInfoStore.ApplicationInfos == null)
                {
                    _applicationInfoStore.ApplicationInfos = new List<ApplicationInfo>();
                }

                foreach (var applicationInfo in _applicationInfoStore.ApplicationInfos)
                {
                    applicationInfo.IsConfigurationAssigned = IsAppSpecificSystemConfigurationAvailable(applicationInfo);
                }

                return _applicationInfoStore;
            }

            private set { _applicationInfoStore = value; }
        }

        public ApplicationInfo CurrentRegisteredApplication { get; private set; }


        public void BackupRepository()
        {
            Storage.Backup();
        }

        public ApplicationInfo RegisterApplication(ApplicationInfo newApplicationInfo)
        {
            // Cleared before validation, so a null argument or a failing Check leaves no current
            // application.
            CurrentRegisteredApplication = null;
            if (newApplicationInfo == null)
            {
                throw new ArgumentNullException("newApplicationInfo");
            }

            // Check runs before the store is reloaded, so an invalid application leaves both the
            // mapping file and the store untouched.
            newApplicationInfo.Check();
            RefreshApplicationInfoStore();

            //remove currents
            foreach (var currentApplicationInfo in ApplicationInfoStore.ApplicationInfos.ToArray())
            {
                // An existing entry is replaced when the name matches and either the major-minor
                // version matches or the new entry keeps versions out of its names. For example,
                // registering version 2.1 with versions in names keeps a 1.0 entry of the same
                // name; without them, that entry is removed. The loop walks a copy of the list, so
                // removing is allowed.
                if (currentApplicationInfo.Name.Equals(newApplicationInfo.Name)
                    && (currentApplicationInfo.MajorMinorVersion.Equals(newApplicationInfo.MajorMinorVersion) || !newApplicationInfo.IncludeVersionInDirectoryOrFilename))
                {
                    ApplicationInfoStore.ApplicationInfos.Remove(currentApplicationInfo);
                }
            }

            // The entry that is stored and returned is the clone, with its installed and visible
            // flags set, not the argument.
            newApplicationInfo = newApplicationInfo.Clone();
            newApplicationInfo.IsInstalled = true;
            newApplicationInfo.IsVisible = true;

            ApplicationInfoStore.ApplicationInfos.Add(newApplicationInfo);
            // Set before saving, so it is current even if the save then throws.
            CurrentRegisteredApplication = newApplicationInfo;
            SaveApplicationInfoStore();
            return newApplicationInfo;
        }

        public ApplicationInfo UnregisterApplication(ApplicationInfo applicationInfo)
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            RefreshApplicationInfoStore();
            // Unregistering keeps the entry in the mapping and only marks it as not installed; an
            // unknown application is returned as given and nothing is written.
            var applicationInfoInStore = ApplicationInfoStore.GetApplicationInfo(applicationInfo);
            if (applicationInfoInStore == null)
            {
                return applicationInfo;
            }
            applicationInfoInStore.IsInstalled = false;
            SaveApplicationInfoStore();
            return applicationInfoInStore;
        }

        private void SaveApplicationInfoStore()
        {
            // Goes through the ApplicationInfoStore property, so the assigned flags are refreshed
            // just before serializing.
            Storage.AppSysConfigRepository.WriteText(ApplicationMappingFileName, ApplicationInfoStore.GetXmlString());
        }

        private void RefreshApplicationInfoStore()
        {
            String xmlString = null;

            if (Storage.AppSysConfigRepository.ExistsFile(ApplicationMappingFileName))
            {
                xmlString = Storage.AppSysConfigRepository.ReadText(ApplicationMappingFileName);
            }

            if (!String.IsNullOrEmpty(xmlString))
            {
                // Trailing NUL characters are cut so that a zero-padded file counts as blank
                // below.
                xmlString = xmlString.TrimEnd('\0');
            }

            // The second test matches text starting with a backslash and the digit zero, not a NUL
            // character. Either case replaces the mapping file on disk with an empty store.
            if (String.IsNullOrWhiteSpace(xmlString) || xmlString.StartsWith("\\0"))
            {
                ApplicationInfoStore = new ApplicationInfoStore();
                SaveApplicationInfoStore();
            }
            else
            {
                try
                {
                    // A parse error or a null result gives an empty store in memory only, so the
                    // unreadable file stays on disk until the next save overwrites it.
                    ApplicationInfoStore = ApplicationInfoStore.GetStoreFromXmlString(xmlString)
                                           ?? new ApplicationInfoStore();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    ApplicationInfoStore = new ApplicationInfoStore();                    
                }
            }
        }

        /// <summary>
        /// Lists .oscx files in the application's Templates folder. With a category, only that
        /// subfolder is read. Without one, top-level files get an empty category, files in each
        /// direct subfolder get that subfolder's name, and deeper folders are not visited. For
        /// example, Templates/a.oscx and Templates/Lab/b.oscx give ("a", "") and ("b", "Lab").
        /// </summary>
        public SystemConfigurationTemplateInfo[] GetSystemConfigurationTemplates(ApplicationInfo applicationInfo, string category = "")
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            applicationInfo.Check();
            var repository = GetTemplateRepository(applicationInfo);

            if (!string.IsNullOrEmpty(category))
            {
                repository = repository.CreateRepository(category);
            }

            var list = new List<SystemConfigurationTemplateInfo>();
            foreach (var filename in repository.GetFiles("*.oscx"))
            {
                list.Add(new SystemConfigurationTemplateInfo
                         {
                             DisplayName = Path.GetFileNameWithoutExtension(filename),
                             Category = category,
                             RelativeFile = filename
                         });
            }

            if (!string.IsNullOrEmpty(category))
            {
                return list.ToArray();
            }

            foreach (var directory in repository.GetDirectories())
            {
                var repo = repository.CreateRepository(directory);
                foreach (var filename in repo.GetFiles("*.oscx"))
                {
                    list.Add(new SystemConfigurationTemplateInfo
                    {
                        DisplayName = Path.GetFileNameWithoutExtension(filename),
                        Category = directory,
                        RelativeFile = filename
                    });
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Any failure other than a null argument, including a failing Check, is logged and
        /// reported as false.
        /// </summary>
        public bool IsAppSpecificSystemConfigurationAvailable(ApplicationInfo applicationInfo)
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            try
            {
                applicationInfo.Check();
                var appDirectory = GetApplicationRepository(applicationInfo);
                return appDirectory.ExistsFile(applicationInfo.GetSystemConfigurationFilename());
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Null when nothing has been registered through RegisterApplication on this instance.
        /// </summary>
        public ComposableConfigurationStore LoadAppSpecificSystemConfiguration()
        {
            if (CurrentRegisteredApplication == null)
                return null;

            return LoadAppSpecificSystemConfiguration(CurrentRegisteredApplication);
        }

        /// <summary>
        /// Unlike its neighbours, this does no null check and no Check call.
        /// </summary>
        public string GetAppSpecificSystemConfigurationFileName(ApplicationInfo applicationInfo)
        {
            return Path.Combine(GetApplicationRepository(applicationInfo).GetPath(),
                applicationInfo.GetSystemConfigurationFilename());
        }

        /// <summary>
        /// A missing file is not an error: it returns null and nothing is recovered. Any exception,
        /// whether from Check, reading or parsing, is logged and answered with the last-working
        /// copy.
        /// </summary>
        public ComposableConfigurationStore LoadAppSpecificSystemConfiguration(ApplicationInfo applicationInfo)
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            try
            {
                applicationInfo.Check();

                ComposableConfigurationStore store = null;
                var fileName = applicationInfo.GetSystemConfigurationFilename();
                var appsysDir = GetApplicationRepository(applicationInfo);
                if (appsysDir.ExistsFile(fileName))
                {
                    using (var stream = GetApplicationRepository(applicationInfo).Read(applicationInfo.GetSystemConfigurationFilename()))
                    {
                        store = ComposableConfigurationStoreExtensions.Load(stream);
                    }
                }

                // Runs only after a successful parse, so a configuration that fails to load never
                // overwrites the last-working copy.
                BackupCurrentAppSpecificConfiguration(applicationInfo);

                return store;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to load application specific configuration, will try to recover last working configuration!" +
                             " {0}".Format(ex));
            }

            return RecoverAppSpecificSystemConfiguration(applicationInfo);
        }

        /// <summary>
        /// Copies the application's configuration file, if there is one, to a backup beside it whose
        /// name carries the time, e.g. "MyApp 1.0.backup_20240102_030405_006.oscx".
        /// </summary>
        public void BackupAppSpecificSystemConfigurationFile(ApplicationInfo applicationInfo)
        {
            // The name comes from GetAppSpecificSystemConfigurationFileName, so it follows the
            // directory mode, and Check is not called.
            var fileName = GetAppSpecificSystemConfigurationFileName(applicationInfo);
            if (File.Exists(fileName))
            {
                // The copy overwrites, so two backups stamped in the same millisecond leave one
                // file.
                File.Copy(fileName, Path.ChangeExtension(fileName, $".backup_{CalrefenDateTime.Now:yyyyMMdd_HHmmss_fff}{Path.GetExtension(fileName)}"), true);
            }
        }

        /// <summary>
        /// The full paths of the backups that BackupAppSpecificSystemConfigurationFile made.
        /// </summary>
        public string[] GetAppSpecificConfigurationFileBackups(ApplicationInfo applicationInfo)
        {
            var fileName = GetAppSpecificSystemConfigurationFileName(applicationInfo);
            var directory = Path.GetDirectoryName(fileName);
            // For "cfg.oscx" the pattern is "cfg.backup_*.oscx"; a missing folder gives an empty
            // array instead of an exception.
            return Directory.Exists(directory)
                ? Directory.GetFiles(directory, Path.GetFileNameWithoutExtension(fileName) + ".backup_*" + Path.GetExtension(fileName))
                : new string[0];
        }

        private void BackupCurrentAppSpecificConfiguration(ApplicationInfo applicationInfo)
        {
            // The settings are backed up so that the old settings can be restored if the application crashes.
            try
            {
                var applicationPath = GetApplicationRepository(applicationInfo).GetPath();
                var currentSystemConfigurationFilename = Path.Combine(applicationPath, applicationInfo.GetSystemConfigurationFilename());
                var backupSystemConfigurationFilename = Path.Combine(applicationPath, applicationInfo.GetLastWorkingSystemConfigurationFilename());

                // Check if the backup is needed.
                if (string.Compare(currentSystemConfigurationFilename, backupSystemConfigurationFilename, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // The name check above keeps File.Copy from copying a file onto itself, which
                    // throws. With no current file, nothing is copied and the old last-working
                    // file stays.
                    if (File.Exists(currentSystemConfigurationFilename))
                    {
                        File.Copy(currentSystemConfigurationFilename, backupSystemConfigurationFilename, true);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so the load still returns its store.
                Logger.Error($"Error creating backup configuration: {e.Message}");
            }
        }

        private void RecoverBackupAppSpecificConfiguration(ApplicationInfo applicationInfo)
        {
            // When recovering from the backup settings, the current settings are replaced by the backup, so the next startup uses the backup instead of the failing configuration.
            try
            {
                var currentSystemConfigurationFilename = Path.Combine(GetApplicationRepository(applicationInfo).GetPath(), applicationInfo.GetSystemConfigurationFilename());
                var backupSystemConfigurationFilename = Path.Combine(GetApplicationRepository(applicationInfo).GetPath(), applicationInfo.GetLastWorkingSystemConfigurationFilename());

                // Check if the backup is needed.
                if (string.Compare(currentSystemConfigurationFilename, backupSystemConfigurationFilename, true) != 0)
                {
                    // Overwrites the current file. A missing last-working file makes File.Copy
                    // throw, which is caught and logged below.
                    File.Copy(backupSystemConfigurationFilename, currentSystemConfigurationFilename, true);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Error creating backup configuration: {e.Message}");
            }
        }

        private ComposableConfigurationStore RecoverAppSpecificSystemConfiguration(ApplicationInfo applicationInfo)
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            try
            {
                applicationInfo.Check();

                ComposableConfigurationStore store;
                // Read may give null, which yields a null store without an error.
                using (var stream = GetApplicationRepository(applicationInfo).Read(applicationInfo.GetLastWorkingSystemConfigurationFilename()))
                {
                    store = (stream == null) ? null : ComposableConfigurationStoreExtensions.Load(stream);
                }

                // Runs only if loading the last-working copy did not throw, so a copy that fails
                // to parse is never restored over the current file.
                RecoverBackupAppSpecificConfiguration(applicationInfo);

                return store;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to recover last working application specific configuration: {0}".Format(ex));
            }

            // To callers, null here looks the same as having no configuration.
            return null;
        }

        public ComposableConfigurationStore LoadTemplateSystemConfiguration(ApplicationInfo applicationInfo,
                                                                            SystemConfigurationTemplateInfo template)
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            applicationInfo.Check();

            var repository = GetTemplateRepository(applicationInfo);

            // Category picks the subfolder the same way as GetSystemConfigurationTemplates, so a
            // template listed there loads from where it was found.
            if (!string.IsNullOrEmpty(template.Category))
            {
                repository = repository.CreateRepository(template.Category);
            }

            using (var stream = repository.Read(template.RelativeFile))
            {
                // A null stream from Read gives null instead of a store.
                return stream == null ? null : ComposableConfigurationStoreExtensions.Load(stream);
            }
        }

        public void SaveAppSpecificSystemConfiguration(ComposableConfigurationStore store)
        {
            if (CurrentRegisteredApplication == null)
                return;

            SaveAppSpecificSystemConfiguration(store, CurrentRegisteredApplication);
        }

        /// <summary>
        /// Writes the store's XML as the application's configuration file and returns a clone
        /// flagged as configured; a null stream writes nothing and returns the argument unchanged.
        /// The registry entry is not touched here, because its flag is recomputed on each read of
        /// ApplicationInfoStore.
        /// </summary>
        public ApplicationInfo SaveAppSpecificSystemConfiguration(ComposableConfigurationStore store, ApplicationInfo applicationInfo)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            applicationInfo.Check();

            var appDirectory = GetApplicationRepository(applicationInfo);

            using (var stream = store.GetXmlStream())
            {
                if (stream == null)
                {
                    return applicationInfo;
                }

                appDirectory.WriteBytes(applicationInfo.GetSystemConfigurationFilename(), stream.ToArray());
            }

            var result = applicationInfo.Clone();
            result.IsConfigurationAssigned = true;
            return result;
        }

        public void SaveTemplateSystemConfiguration(ComposableConfigurationStore store, ApplicationInfo applicationInfo, SystemConfigurationTemplateInfo template)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            applicationInfo.Check();

            var repository = GetTemplateRepository(applicationInfo);

            if (!string.IsNullOrEmpty(template.Category))
            {
                repository = repository.CreateRepository(template.Category);
            }

            using (var stream = store.GetXmlStream())
            {
                if (stream == null)
                {
                    return;
                }

                repository.WriteBytes(template.RelativeFile, stream.ToArray());
            }
        }

        public void RemoveTemplateSystemConfiguration(ApplicationInfo applicationInfo, SystemConfigurationTemplateInfo template)
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            applicationInfo.Check();
            var repository = GetTemplateRepository(applicationInfo);
            // An empty category leaves the plain file name, matching top-level templates; a null
            // category makes Path.Combine throw ArgumentNullException.
            var file = Path.Combine(template.Category, template.RelativeFile);
            if (repository.ExistsFile(file))
                repository.DeleteFile(file);
        }

        public void RemoveAppSpecificSystemConfiguration(ApplicationInfo applicationInfo)
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            applicationInfo.Check();

            var repository = GetApplicationRepository(applicationInfo);

            if (repository.ExistsFile(applicationInfo.GetSystemConfigurationFilename()))
                repository.DeleteFile(applicationInfo.GetSystemConfigurationFilename());
        }

        private IDirectoryRepository GetApplicationRepository(ApplicationInfo applicationInfo)
        {
            // Uses the switch set in the constructor; in root mode, the ApplicationInfo only
            // chooses the file name.
            return _useAppSysConfigRepos
                ? Storage.AppSysConfigRepository.CreateRepository(applicationInfo.GetDirectoryName())
                : Storage;
        }

        private IDirectoryRepository GetTemplateRepository(ApplicationInfo applicationInfo)
        {
            // Templates live beside the configuration file, so in root mode every application
            // shares one Templates folder.
            return GetApplicationRepository(applicationInfo).CreateRepository("Templates");
        }
    }
}
