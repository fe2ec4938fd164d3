using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Composables.Data;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit
{
	/// <summary>
	/// The <see cref="ComposableManagerBase"/> class implements methods to manage (load,
	/// save, create backups etc.) object synchronization systems.
	/// </summary>
	/// <remarks><see cref="ComposableManagerBase"/> provides the methods for generically 
	/// unsupported functionality.<para/>
	/// To use this class, create a subclass ('inheritance'), create
	/// a constructor and pass a<see cref="ApplicationInfo" /> class.<para/>
	/// Override the methods to implement the unsupported functionality.
	/// </remarks>
	public abstract class ComposableManagerBase
	{
		/// <summary>
		/// Creates an instance a <see cref="ComposableManagerBase"/>.
		/// </summary>
		/// <param name="applicationInfo">The client application information.</param>
		protected ComposableManagerBase(ApplicationInfo applicationInfo)
			: this(null, applicationInfo, null)
		{
		}

		/// <summary>
		/// Creates an instance a <see cref="ComposableManagerBase"/>.
		/// </summary>
		/// <param name="applicationInfo">The client application information.</param>
		/// <param name="pathToApplicationDataRepository">The directory containing the application data.</param>
		/// <param name="pathToCalrefenConfigurationRepository">The directory containing the CALREFEN configuration and system configuration template data.</param>
		/// <param name="useAppSysConfigRepos">If a context application is registered, its system configurations are loaded from <paramref name="pathToCalrefenConfigurationRepository"/></param>
		protected ComposableManagerBase(string pathToApplicationDataRepository, ApplicationInfo applicationInfo, string pathToCalrefenConfigurationRepository = null, bool useAppSysConfigRepos = true)
		{
			// An explicit path takes precedence; without one the repository is derived from
			// applicationInfo, and when both are missing AppDataRepo stays null until
			// RegisterApplication creates it.
			if (! string.IsNullOrWhiteSpace(pathToApplicationDataRepository))
			{
				AppDataRepo = new ApplicationDataRepository(pathToApplicationDataRepository);
			}
			else if(applicationInfo != null)
			{
				AppDataRepo = new ApplicationDataRepository(applicationInfo);
			}

			if (! string.IsNullOrWhiteSpace(pathToCalrefenConfigurationRepository))
			{
				CalrefenConfigRepo = new CalrefenConfigurationRepository(pathToCalrefenConfigurationRepository, useAppSysConfigRepos);
			}
			else
			{
				CalrefenConfigRepo = new CalrefenConfigurationRepository();
			}

			if (applicationInfo != null)
			{
				// Prefers the stored registration, which may carry state such as installed or
				// configuration-assigned flags, over the caller's copy; the caller's copy is used
				// when no registration is found.
				var repoApplicationInfo = GetRegisteredApplications().GetApplicationInfo(applicationInfo);
				ApplicationInfo = repoApplicationInfo ?? applicationInfo;
			}

			// The source starts as Unknown, so UpdateSystemConfiguration throws until one of the
			// Load methods succeeds.
			ResetSystemConfigurationSource();

			TypeProvider = new ComposableTypeProvider();
		}

		/// <summary>
		/// Load the composable object system configuration saved as application specific configuration.
		/// </summary>
		/// <remarks>The currently registered application is used to load the configuration</remarks>
		public IComposable LoadSystemConfiguration()
		{
			// LoadAppSpecificSystemConfiguration resets the source again and sets it to
			// ApplicationSpecific only on success, so a failed load leaves it Unknown.
			ResetSystemConfigurationSource();
			RootComposable = LoadAppSpecificSystemConfiguration();

			return RootComposable;
		}

		/// <summary>
		/// Loads the system configuration from a file.
		/// </summary>
		/// <param name="pathToXmlFile">The path to the saved composable configuration.</param>
		/// <param name="createNewGuids">If true, new GUIDs are generated for all configuration elements.</param>
		/// <returns>The created composable composite from the configuration or <c>null</c> when the configuration does not contain composables.</returns>
		/// <exception cref="ArgumentNullException">
		/// pathToXmlFile
		/// </exception>
		/// <exception cref="ComposableBuilderException">Wrong system configuration</exception>
		public IComposable LoadSystemConfigurationFromFile(string pathToXmlFile, bool createNewGuids)
		{
			// Reset happens before validation, so even a failed or rejected load clears the
			// previous source and XmlFile.
			ResetSystemConfigurationSource();
			if (string.IsNullOrWhiteSpace(pathToXmlFile))
				throw new ArgumentNullException(nameof(pathToXmlFile));

			var store = pathToXmlFile.LoadComposableConfigurationStore(createNewGuids);
			if (store == null)
				throw new ComposableBuilderException("Wrong system configuration");

			RootComposable = CreateCompositeFromStore(store);
			// An empty build returns early, before the source is set, so the source stays Unknown
			// and later updates are refused.
			if (RootComposable == null)
				return null;

			// The unsupported list is read from the store after building; the builder is assumed
			// to skip those entries rather than fail on them.
			ListNotSupportedComposables = store.GetUnknownComposableConfigurations();

			SystemConfigurationSourceType = SystemConfigurationSource.XmlFile;
			XmlFile = pathToXmlFile;
			return RootComposable;
		}

		/// <summary>
		/// Load the composable object system configuration saved as application specific configuration.
		/// </summary>
		/// <remarks>The currently registered application is used to load the configuration</remarks>
		public IComposable LoadAppSpecificSystemConfiguration()
		{
			ResetSystemConfigurationSource();

			if (ApplicationInfo == null)
				return null;

			RootComposable = LoadAppSpecificSystemConfiguration(ApplicationInfo);
			if (RootComposable == null)
				return null;

			SystemConfigurationSourceType = SystemConfigurationSource.ApplicationSpecific;

			return RootComposable;
		}

		/// <summary>
		/// Load the composable object system configuration saved as application specific configuration.
		/// </summary>
		/// <param name="applicationInfo">The application information.</param>
		/// <returns>The created composable composite from the configuration or <c>null</c> when the 
		/// configuration does not contain composables.</returns>
		public IComposable LoadAppSpecificSystemConfiguration(ApplicationInfo applicationInfo)
		{
			// This overload resets the source but never sets it; only the parameterless overload
			// marks the result as ApplicationSpecific.
			ResetSystemConfigurationSource();
			var store = CalrefenConfigRepo.LoadAppSpecificSystemConfiguration(applicationInfo);

			if (store == null)
				return null;

			ListNotSupportedComposables = store.GetUnknownComposableConfigurations();

			return CreateCompositeFromStore(store);
		}


		/// <summary>
		/// Unlike the other loaders, this does not touch the source type or RootComposable, so
		/// loading a template never redirects where UpdateSystemConfiguration saves.
		/// </summary>
		public IComposable LoadTemplateSystemConfiguration(ApplicationInfo applicationInfo, SystemConfigurationTemplateInfo template)
		{
			var store = CalrefenConfigRepo.LoadTemplateSystemConfiguration(applicationInfo, template);

			if (store == null)
				return null;

			return CreateCompositeFromStore(store);
		}

		protected virtual IComposable CreateCompositeFromStore(ComposableConfigurationStore configurationStore)
		{
			var builder = new ComposableBuilder(configurationStore);
			return builder.Build();
		}

		/// <summary>
		/// Updates the system configuration.
		/// </summary>
		/// <exception cref="ComposableException">Cannot update the system configuration. Load a valid configuration first.</exception>
		/// <remarks>
		/// In most scenarios this method updates the underlying persisted system configuration.<para/>
		/// It can be called to apply dynamic changes to the current object system in order to be
		/// persisted and applied on the next application restart.
		/// </remarks>
		public virtual void UpdateSystemConfiguration()
		{
			// Both checks are needed: RootComposable can be set while the source is Unknown, for
			// example after the overload that takes applicationInfo is called directly.
			if (RootComposable == null)
				throw new ComposableException("Cannot update the system configuration. Load a valid configuration first.");

			switch (SystemConfigurationSourceType)
			{
				case SystemConfigurationSource.XmlFile:
					SaveSystemConfigurationToFile(XmlFile, RootComposable);
					break;
				case SystemConfigurationSource.ApplicationSpecific:
					SaveAppSpecificSystemConfiguration(ApplicationInfo, RootComposable);
					break;
				default:
					throw new ComposableException("Cannot update the system configuration. Load a valid configuration first.");
			}
		}

		/// <summary>
		/// Gets the locked system configuration file name.
		/// </summary>
		public string LockedSystemConfigurationFileName { get; private set; }

		/// <summary>
		/// Tries to lock the system configuration for the calling application instance.
		/// </summary>
		/// <param name="configFile">The configuration file name.</param>
		/// <returns><c>true</c> when operation was successful.</returns>
		public bool TryLockSystemConfiguration(string configFile)
		{           
			// ReSharper disable once SuspiciousTypeConversion.Global
			if (configFile != null && File.Exists(configFile))
			{
				// Nothing to do if I already have the lock
				if (LockedSystemConfigurationFileName == configFile)
					return true;

				bool gotMutex;

				// The World SID with full control lets instances running under other accounts open
				// the same named mutex instead of failing with an access error.
				var sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
				var rule = new System.Security.AccessControl.MutexAccessRule(sid, System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
				var mSec = new System.Security.AccessControl.MutexSecurity();
				mSec.AddAccessRule(rule);

				// The mutex name is derived from the file path, so every process that locks the
				// same path, in any session, contends for the same kernel object;
				// initiallyOwned=true means gotMutex reports whether this call created it and so
				// now owns it.
				var mutex = new Mutex(true, $"Global\\{configFile.ToGuidHash()}", out gotMutex, mSec);

				// Another instance already holds the named mutex; closing our handle keeps the
				// current lock, if any, unchanged.
				if (!gotMutex)
				{
					mutex.Close();
					return false;
				}

				// The previous lock is released only after the new one is acquired, so a failed
				// attempt leaves the instance still holding its old configuration.
				UnlockLockedSystemConfiguration();

				_lockedConfigFileMutex = mutex;
				LockedSystemConfigurationFileName = configFile;
			}

			// A null or missing file counts as success: there is nothing to lock, and callers such
			// as LockLoadedSystemConfiguration do not throw in that case.
			return true;
		}

		/// <summary>
		/// Tries to lock the loaded system configuration for the calling application instance.
		/// </summary>
		/// <remarks>In case of no loaded system configuration, no locking is done.</remarks>
		/// <returns><c>true</c>when successful.</returns>
		public bool TryLockLoadedSystemConfiguration()
		{
			// Stays null when the source is Unknown, which makes the following lock call a no-op
			// that returns true.
			string configFile = null;

			switch (SystemConfigurationSourceType)
			{
				case SystemConfigurationSource.XmlFile:
					configFile = XmlFile;
					break;
				case SystemConfigurationSource.ApplicationSpecific:
					configFile = CalrefenConfigRepo.GetAppSpecificSystemConfigurationFileName(ApplicationInfo);
					break;
			}

			return TryLockSystemConfiguration(configFile);
		}

		/// <summary>
		/// Determines whether the application specific CALREFEN configuration is locked externally.
		/// </summary>
		/// <param name="applicationInfo">The application information.</param>
		/// <returns><c>true</c> if [is application specific system configuration locked externally] [the specified application information]; otherwise, <c>false</c>.</returns>
		/// <remarks>Can be used to determine whether an application specific CALREFEN configuration is currently used by any instance of application.</remarks>
		public bool IsAppSpecificSystemConfigurationLockedExternally(ApplicationInfo applicationInfo)
		{
			var configFile = CalrefenConfigRepo.GetAppSpecificSystemConfigurationFileName(applicationInfo);

			// Our own lock is not an external one; without this check, the probe below would
			// report our own lock as held by someone else.
			if (LockedSystemConfigurationFileName == configFile)
				return false;

			// ReSharper disable once ComparisonWithNull
			// ReSharper disable once SuspiciousTypeConversion.Global
			if (configFile != null && File.Exists(configFile))
			{
				var sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
				var rule = new System.Security.AccessControl.MutexAccessRule(sid, System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
				var mutexSecurity = new System.Security.AccessControl.MutexSecurity();
				mutexSecurity.AddAccessRule(rule);
				// This probe creates the mutex only briefly: if gotMutex is true nobody else held
				// it, and closing the handle right away releases it again.
				var mutex = new Mutex(true, $"Global\\{configFile.ToGuidHash()}", out var gotMutex, mutexSecurity);

				mutex.Close();

				// gotMutex is false only when another handle to the same-named mutex already
				// exists, meaning some instance holds the lock.
				return ! gotMutex;
			}

			return false;
		}

		/// <summary>
		/// Locks the loaded system configuration for exclusive access by the calling application instance.
		/// </summary>
		public void LockLoadedSystemConfiguration()
		{
			if (!TryLockLoadedSystemConfiguration())
			{
				throw new SystemConfigurationLockException();
			}
		}

		/// <summary>
		/// Unlocks the locked system configuration from the calling application instance.
		/// </summary>
		public void UnlockLockedSystemConfiguration()
		{
			// Closing the handle releases the named mutex for other instances once no other handle
			// in this process refers to it.
			_lockedConfigFileMutex?.Close();
			_lockedConfigFileMutex = null;
			LockedSystemConfigurationFileName = null;
		}

		/// <summary>
		/// Determines whether the specified loaded application specific system configuration is locked by the calling application instance.
		/// </summary>
		/// <param name="applicationInfo">The application information.</param>
		/// <returns><c>true</c> when the loaded system configuration is locked; otherwise <c>false</c>.</returns>
		public bool IsLockedSystemConfiguration(ApplicationInfo applicationInfo)
		{
			// Two null names compare equal, so this returns true when nothing is locked and the
			// file name lookup also yields null.
			return CalrefenConfigRepo.GetAppSpecificSystemConfigurationFileName(applicationInfo) == LockedSystemConfigurationFileName;
		}

		private Mutex _lockedConfigFileMutex;

		/// <summary>
		/// Resets the system configuration source.
		/// </summary>
		protected void ResetSystemConfigurationSource()
		{
			SystemConfigurationSourceType = SystemConfigurationSource.Unknown;
			XmlFile = null;
			ListNotSupportedComposables = null;
		}

		protected enum SystemConfigurationSource
		{
			/// <summary>
			/// Value for an unknown configuration source. 
			/// </summary>
			/// <remarks>This is the default value after instantiating a new object.
			/// A configuration source of this type forbids changing the system configuration.
			/// It must be set by calling a Load method.</remarks>
			Unknown,

			/// <summary>
			/// Specifies that the system configuration is stored in an XML file.
			/// </summary>
			/// <remarks>System configuration of this type allows changing it.</remarks>
			XmlFile,

			/// <summary>
			/// Specifies that the system configuration is stored in an application specific XML file.
			/// </summary>
			/// <remarks>System configuration of this type allows changing it.</remarks>
			ApplicationSpecific
		}

		/// <summary>
		/// Gets or sets the type of the system configuration source.
		/// </summary>
		/// <value>The type of the system configuration source.</value>
		protected SystemConfigurationSource SystemConfigurationSourceType;

		/// <summary>
		/// Gets the information about the current application.
		/// </summary>
		/// <value>The application information.</value>
		public ApplicationInfo ApplicationInfo { get; private set; }

		/// <summary>
		/// Gets the list of not supported configurations.
		/// </summary>
		/// <value>The unknown configurations.</value>
		public IEnumerable<ComposableConfiguration> ListNotSupportedComposables { get; set; }

		/// <summary>
		/// Set only together with the XmlFile source type; null otherwise.
		/// </summary>
		protected string XmlFile;
        protected IComposable RootComposable;

		public CalrefenConfigurationRepository CalrefenConfigRepo { get; protected set; }
        public IDirectoryRepository AppDataRepo { get; set; }

	    public IComposableTypeProvider TypeProvider { get; }

		/// <summary>
		/// Saves the system configuration to an XML file.
		/// </summary>
		/// <param name="filename">The filename.</param>
		/// <param name="composable">The composable.</param>
		public virtual void SaveSystemConfigurationToFile(string filename, IComposable composable)
		{
			var store = composable.CreateStore();
			// When CreateStore returns null, nothing is written and no error is raised.
			store?.Save(filename);
		}

		public void SaveAppSpecificSystemConfiguration(IComposable composable)
		{
			if (ApplicationInfo == null)
				throw new ArgumentException("Current application not registered");

			// The repository's returned registration replaces the current one, keeping
			// ApplicationInfo in step with the stored record.
			ApplicationInfo = SaveAppSpecificSystemConfiguration(ApplicationInfo, composable);
		}

		/// <summary>
		/// Saves the specified system configuration.
		/// </summary>
		/// <param name="applicationInfo">The application information.</param>
		/// <param name="composable">The composable configuration to be saved.</param>
		/// <returns>The saved application information or <c>null</c> when no configuration was saved.</returns>
		/// <remarks>When a configuration is already assigned to the <paramref name="applicationInfo"/>,
		/// the configuration is either overwritten or backed up, depending on the application's version.
		/// The assigned configuration is archived when the version of the <paramref name="applicationInfo"/> is more recent,
		/// the configuration is overwritten otherwise.</remarks>
		public ApplicationInfo SaveAppSpecificSystemConfiguration(ApplicationInfo applicationInfo, IComposable composable)
		{
			var store = composable.CreateStore();

			// A null result signals that nothing was saved, matching the documented return value.
			return store == null ? null : SaveAppSpecificSystemConfiguration(applicationInfo, store);
		}

		/// <summary>
		/// Saves the specified system configuration.
		/// </summary>
		/// <param name="applicationInfo">The application information.</param>
		/// <param name="store">The CALREFEN configuration.</param>
		/// <returns>The saved application information.</returns>
		/// <remarks>When a configuration is already assigned to the <paramref name="applicationInfo"/>,
		/// the configuration is either overwritten or backed up, depending on the application's version.
		/// The assigned configuration is archived when the version of the <paramref name="applicationInfo"/> is more recent,
		/// the configuration is overwritten otherwise.</remarks>
		/// <exception cref="ArgumentNullException">store</exception>
		protected ApplicationInfo SaveAppSpecificSystemConfiguration(ApplicationInfo applicationInfo, ComposableConfigurationStore store)
		{
			if (store == null)
				throw new ArgumentNullException(nameof(store));

			return CalrefenConfigRepo.SaveAppSpecificSystemConfiguration(store, applicationInfo);
		}

		/// <summary>
		/// Registers an application info object with the system.
		/// </summary>
		/// <param name="applicationInfo">The application information to be registered.</param>
		/// <returns>The registered <see cref="ApplicationInfo"/> object.</returns>
		/// <exception cref="System.ArgumentNullException">applicationInfo</exception>
		public ApplicationInfo RegisterSpecificApplication(ApplicationInfo applicationInfo)
		{
			if (applicationInfo == null)
				throw new ArgumentNullException(nameof(applicationInfo));

			return CalrefenConfigRepo.RegisterApplication(applicationInfo);
		}

		/// <summary>
		/// Unregisters an application information from the system.
		/// </summary>
		/// <param name="applicationInfo">The application information to be removed from the system.</param>
		/// <exception cref="ArgumentNullException">applicationInfo</exception>
		public void UnregisterSpecificApplication(ApplicationInfo applicationInfo)
		{
			if (applicationInfo == null)
				throw new ArgumentNullException(nameof(applicationInfo));

			// The repository's result replaces the current info, which may become null, so later
			// calls that need a registered application see no registration.
			ApplicationInfo = CalrefenConfigRepo.UnregisterApplication(applicationInfo);
		}

		/// <summary>
		/// Registers the current <see cref="ApplicationInfo"/> with the system.
		/// </summary>
		/// <remarks>
		/// The system inserts a new registration record into the registration store and handles application or version changes.
		/// </remarks>
		/// <param name="configPath">The path to configuration templates.</param>
		public void RegisterApplication(string configPath = null)
		{
			ApplicationInfo oldApplicationInfo = null;

			if (ApplicationInfo != null)
			{
				var applicationInfos = CalrefenConfigRepo.ApplicationInfoStore.GetApplicationInfos(ApplicationInfo.Name);
				// The latest stored version is captured and cloned before registering;
				// registration may change the stored record, and the clone keeps the pre-update
				// state for version comparison.
				oldApplicationInfo = ApplicationInfo.GetLatestVersion(ApplicationInfo, applicationInfos)?.Clone();

				// After this, ApplicationInfo refers to the repository's registered instance
				// rather than the caller's.
				ApplicationInfo = RegisterSpecificApplication(ApplicationInfo);

				if (AppDataRepo == null)
					AppDataRepo = new ApplicationDataRepository(ApplicationInfo);
			}

			// This is also called when ApplicationInfo is null; HandleApplicationRegistration
			// treats a null new info as NoRegistration.
			HandleApplicationRegistration(oldApplicationInfo, ApplicationInfo, configPath);
		}

		/// <summary>
		/// Unregisters the current <see cref="ApplicationInfo"/> from the system.
		/// </summary>
		/// <remarks>
		/// The system removes the registration record from the registration store.
		/// </remarks>
		public void UnregisterApplication()
		{
			if (ApplicationInfo == null)
				return;

			// The subclass hook runs before the registration is removed, so it can still use the
			// stored record and its configuration.
			OnApplicationUnregistration(ApplicationInfo);
			UnregisterSpecificApplication(ApplicationInfo);
		}

		/// <summary>
		/// Handles specific actions required for the application's (un)installation.
		/// </summary>
		/// <param name="oldApplicationInfo">Application infromation of the application being updated. <c>null</c> in case of first installation.</param>
		/// <param name="newApplicationInfo">The new application information.</param>
		/// <param name="configPath">The path to template configurations.</param>
		protected void HandleApplicationRegistration(ApplicationInfo oldApplicationInfo, ApplicationInfo newApplicationInfo, string configPath)
		{
			// Exceptions from the subclass hook are logged and rethrown, so the caller learns that
			// the registration handling failed.
			try
			{
				// uninstall operation
				if (newApplicationInfo == null)
				{
					OnApplicationRegistration(ApplicationRegistrationType.NoRegistration, null, null, configPath);
					return;
				}

				// first time installation
				if (oldApplicationInfo == null)
				{
					OnApplicationRegistration(ApplicationRegistrationType.FirstInstallation, null, newApplicationInfo, configPath);
					return;
				}

				// check for reinstallation
				if (oldApplicationInfo.MajorVersion.Equals(newApplicationInfo.MajorVersion) &&
					oldApplicationInfo.MinorVersion.Equals(newApplicationInfo.MinorVersion) &&
					oldApplicationInfo.PatchVersion.Equals(newApplicationInfo.PatchVersion))
				{
					OnApplicationRegistration(oldApplicationInfo.IsInstalled && oldApplicationInfo.IsConfigurationAssigned
						? ApplicationRegistrationType.Unchanged
						: ApplicationRegistrationType.ReInstallation,
						oldApplicationInfo, newApplicationInfo, configPath);
				}
				// check for patch update
				else if (oldApplicationInfo.MajorVersion.Equals(newApplicationInfo.MajorVersion) &&
						 oldApplicationInfo.MinorVersion.Equals(newApplicationInfo.MinorVersion))
				{
					OnApplicationRegistration(ApplicationRegistrationType.PatchUpdate, oldApplicationInfo, newApplicationInfo, configPath);
				}
				// check for  version update
				else if (oldApplicationInfo.MajorVersion.Equals(newApplicationInfo.MajorVersion))
				{
					OnApplicationRegistration(ApplicationRegistrationType.MinorUpdate, oldApplicationInfo, newApplicationInfo, configPath);
				}
				// major update
				else
				{
					OnApplicationRegistration(ApplicationRegistrationType.MajorUpdate, oldApplicationInfo, newApplicationInfo, configPath);
				}
			}
			catch (Exception e)
			{
				Logger.Error(e);
				throw;
			}
			finally
			{
				// Handlers may load or replace configurations; clearing the source and root
				// afterwards forces callers to load again before they can update.
				ResetSystemConfigurationSource();
				RootComposable = null;
			}
		}

		public ApplicationInfoStore GetRegisteredApplications()
		{
			return CalrefenConfigRepo.ApplicationInfoStore;
		}

		public SystemConfigurationTemplateInfo[] GetSystemConfigurationTemplates(ApplicationInfo applicationInfo, string category = null)
		{
			return CalrefenConfigRepo.GetSystemConfigurationTemplates(applicationInfo, category);
		}

		public void CreateSystemConfigurationBackup()
		{
			try
			{
				CalrefenConfigRepo.BackupRepository();
			}
			catch (Exception e)
			{
				Logger.Error(e);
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

		public string GetMajorMinorPatchVersion()
		{
			// Example output: a major.minor part of "2.3" and a patch part of "1" give "2.3.1".
			return $"{ApplicationInfo.GetMajorMinorVersionFromAssembly(GetApplicationCoreAssembly())}.{ApplicationInfo.GetPatchVersionFromAssembly(GetApplicationCoreAssembly())}";
		}

		public ApplicationInfo GetApplicationInfo(string name, string displayName)
		{
			return new ApplicationInfo(name, displayName, GetApplicationCoreAssembly());
		}

		/// <summary>
		/// Imports and saves the templates available in the <paramref name="templatePath"/>
		/// and the <paramref name="additionalConfigFile"/> as template with the same name as the file.
		/// </summary>
		/// <param name="applicationInfo">The application information.</param>
		/// <param name="templatePath">The CALREFEN template path.</param>
		/// <param name="additionalConfigFile">An additional OSCX configuration file.</param>
		protected void ImportSystemConfigurationTemplates(ApplicationInfo applicationInfo, string templatePath, string additionalConfigFile = null)
		{
			if (string.IsNullOrWhiteSpace(templatePath) || ! Directory.Exists(templatePath))
			{
				return;
			}

			var sourceRepository = new FileSystemDirectoryRepository(Path.GetFullPath(templatePath));

			// Files at the root are imported with an empty category; each direct subdirectory
			// becomes a category named after that directory. Only one level of subdirectories is
			// scanned.
			ImportSystemConfigurationTemplates(sourceRepository, applicationInfo, string.Empty);

			foreach (var directory in sourceRepository.GetDirectories())
			{
				ImportSystemConfigurationTemplates(sourceRepository.CreateRepository(directory), applicationInfo, directory);
			}

			if (string.IsNullOrWhiteSpace(additionalConfigFile) || ! File.Exists(additionalConfigFile))
			{
				return;
			}

			ComposableConfigurationStore store = null;

			try
			{
				// An unreadable additional file is logged as a warning and skipped, so template
				// import never fails because of it.
				store = additionalConfigFile.Load();
			}
			catch (Exception e)
			{
				Logger.Warning(e);
			}

			if (store != null)
			{
				// RelativeFile holds the full path as given, unlike the directory templates, which
				// store a path relative to their repository.
				CalrefenConfigRepo.SaveTemplateSystemConfiguration(store, applicationInfo, new SystemConfigurationTemplateInfo { DisplayName = Path.GetFileNameWithoutExtension(additionalConfigFile), RelativeFile = additionalConfigFile });
			}
		}

		/// <summary>
		/// Imports and saves the templates available in the <paramref name="sourceRepository"/> as templates into the <see cref="CalrefenConfigurationRepository"/>.
		/// </summary>
		/// <param name="sourceRepository">The source repository.</param>
		/// <param name="applicationInfo">The application information.</param>
		/// <param name="category">The category.</param>
		private void ImportSystemConfigurationTemplates(IDirectoryRepository sourceRepository, ApplicationInfo applicationInfo, string category)
		{
			foreach (var relativeTemplate in sourceRepository.GetFiles("*.oscx"))
			{
				var fullTemplateFileName = sourceRepository.GetPath(relativeTemplate);
				var templateName = Path.GetFileNameWithoutExtension(relativeTemplate);
				var store = LoadSystemConfigurationTemplate(fullTemplateFileName, templateName);

				if (store != null)
				{
					var templateInfo = new SystemConfigurationTemplateInfo
					{
						DisplayName = templateName,
						Category = category,
						RelativeFile = relativeTemplate
					};

					CalrefenConfigRepo.SaveTemplateSystemConfiguration(store, applicationInfo, templateInfo);
				}
			}
		}

		/// <summary>
		/// Returns null for missing or unreadable files, so one bad template does not stop the
		/// import of the others.
		/// </summary>
		protected static ComposableConfigurationStore LoadSystemConfigurationTemplate(string templateFile, string templateName)
		{
			if (!File.Exists(templateFile))
			{
				return null;
			}

			ComposableConfigurationStore store =null;

			try
			{
				store = templateFile.Load();
			}
			catch (Exception e)
			{
				Logger.Warning(e);
			}

			if (store == null)
			{
				return null;
			}

			var root = store.GetRootConfiguration();
			// Only root configurations of kind All are renamed, so the template name shown matches
			// its file name; Name and DisplayName are overwritten only when they already hold
			// strings, so properties of other types are never changed.
			if (root.ComposableKind == ComposableKind.All)
			{
				root.Name = templateName;

				var nameProperty = root.GetPropertyByName("Name");
				if (nameProperty != null && (nameProperty.Value as string) != null)
				{
					nameProperty.Value = templateName;
				}

				var displaynameProperty = root.GetPropertyByName("DisplayName");
				if (displaynameProperty != null && (displaynameProperty.Value as string) != null)
				{
					displaynameProperty.Value = templateName;
				}
			}

			return store;
		}

		/// <summary>
		/// Removes all templates for an application.
		/// </summary>
		/// <param name="applicationInfo">The application information.</param>
		protected void RemoveSystemConfigurationTemplates(ApplicationInfo applicationInfo)
		{
			// An empty category is passed here; whether that matches templates in all categories
			// depends on the repository.
			var templates = CalrefenConfigRepo.GetSystemConfigurationTemplates(applicationInfo, "");
			foreach (var templateInfoStore in templates)
			{
				RemoveSystemConfigurationTemplate(applicationInfo, templateInfoStore);
			}
		}

		/// <summary>
		/// Called when an application is registered.
		/// </summary>
		/// <param name="appRegType">Type of the registration.</param>
		/// <param name="oldApplicationInfo">The old application information for version update.</param>
		/// <param name="newApplicationInfo">The application information to be registered or <c>null</c> in case of unregistration.</param>
		/// <param name="configPath">The path to the template configuration files.</param>
		protected abstract void OnApplicationRegistration(ApplicationRegistrationType appRegType, ApplicationInfo oldApplicationInfo, ApplicationInfo newApplicationInfo, string configPath);

		/// <summary>
		/// Called when an application is unregistered.
		/// </summary>
		/// <param name="applicationInfo">The application information.</param>
		protected abstract void OnApplicationUnregistration(ApplicationInfo applicationInfo);

		protected abstract Assembly GetApplicationCoreAssembly();

		/// <summary>
		/// Application registrations types.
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
	}
}
