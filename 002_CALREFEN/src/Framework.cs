/*
 * Bootstraps the framework. Initialize runs once under a lock: it finds BasePath and the probing
 * folders, loads the platform's base assemblies, hooks AssemblyResolve, loads further assemblies
 * chosen by file-name filters, then initializes the platform registry. Each assembly that
 * LoadAndReflectAssembly loads or finds already loaded goes into ReflectionCache. Create<T> scans
 * that cache for a concrete type implementing interface T, and Singleton<T> keeps one such
 * instance per interface. The filter lists and AssemblyForLoadContext take effect only if set
 * before Initialize, and TargetPlatform, Create and Singleton throw until Initialize has finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;

using CALREFEN.Common.Constants;

namespace CALREFEN
{
    public static class Framework
    {
        /// <summary>
        /// Guards Initialize, Singleton and Create. Singleton calls Create while it already holds
        /// this lock, which works because Monitor locks are reentrant on the same thread.
        /// </summary>
        private static readonly object SyncRoot = new object();

        private static TargetPlatform _targetPlatform;
        /// <summary>
        /// Maps an interface type to the one instance Singleton handed out for it; no code here
        /// removes entries.
        /// </summary>
        private static readonly Dictionary<Type, object> SingletonImplementations = new Dictionary<Type, object>();

        /// <summary>
        /// Base assembly file names per platform, read by LoadBaseAssemblies. A platform missing
        /// from this dictionary makes that lookup throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<TargetPlatform, string[]> DefaultBaseAssemblies = new Dictionary<TargetPlatform, string[]>
        {
            { TargetPlatform.Windows, new[] { "CALREFEN.dll", "CALREFEN.Babel.dll", "CALREFEN.Licensing.dll", "CALREFEN.Platform.Windows.dll" } },
            { TargetPlatform.Linux, new[] { "CALREFEN.dll", "CALREFEN.Babel.dll", "CALREFEN.Licensing.dll" } },
        };

        /// <summary>
        /// File-name filters with * wildcards, read by LoadAdditionalAssembliesFromBasePath. A file
        /// loads when it matches the base list and not the black list, or when it matches the white
        /// list whatever the other two say.
        /// </summary>
        public static string[] AssemblyBaseList { get; set; } = null;
        public static string[] AssemblyBlackList { get; set; } = null;
        public static string[] AssemblyWhiteList { get; set; } = null;
        public static bool IsInitialized { get; private set; }
        public static TargetPlatform TargetPlatform
        {
            get
            {
                // Throws InvalidOperationException until Initialize has completed.
                CheckIsInitialized();
                return _targetPlatform;
            }
            private set => _targetPlatform = value;
        }

        /// <summary>
        /// Initialize overwrites this with the calling assembly's folder, so a value set before
        /// Initialize does not survive it.
        /// </summary>
        public static string BasePath { get; set; }
        /// <summary>
        /// Set from the configuration file's privatePath; without one, the programs' library folder
        /// "CALREFEN". Each entry is relative to BasePath.
        /// </summary>
        public static string[] ProbingPath { get; private set; } = { "CALREFEN" };

        /// <summary>
        /// When set, loads on .NET Core and later go into this assembly's load context instead of
        /// the default one.
        /// </summary>
        public static Assembly AssemblyForLoadContext { get; set; } = null;

        public static string Version { get; private set; }
        public static string FullVersion { get; private set; }
        public static bool IsPrerelease { get; private set; }

        public static void Initialize()
        {
            lock (SyncRoot)
            {
                // A second call does nothing, even when it comes from another thread that waited
                // on the lock.
                if (IsInitialized)
                {
                    return;
                }

                // Allows file writes while a deserialization is in progress, which the runtime's
                // serialization guard otherwise blocks.
                AppContext.SetSwitch("Switch.System.Runtime.Serialization.SerializationGuard.AllowFileWrites", true);

                var stopWatch = Stopwatch.StartNew();

                // Runs first because both load steps below probe BasePath and ProbingPath.
                DetermineBaseAndProbingPath();

                // The assignment sets the backing field and passes the platform on; the throwing
                // getter is not used here.
                LoadBaseAssemblies(TargetPlatform = TargetPlatformExtensions.GetCurrent());
                LoadAdditionalAssembliesFromBasePath();
                // Reads the field, not the property, because the getter throws until IsInitialized
                // becomes true on the next line.
                PlatformSpecificImplementationRegistry.Initialize(_targetPlatform);

                // Set only after every step above has returned, so an exception leaves it false
                // and a later call runs all steps again.
                IsInitialized = true;

                Logger.Information("CALREFEN", $"Framework initialization completed in {stopWatch.ElapsedMilliseconds}ms.", true);
            }
        }

        /// <summary>
        /// BasePath is taken from the assembly of the method that called this one, not from the
        /// entry program. ProbingPath keeps its earlier value when no configuration file or
        /// privatePath setting is found, or when reading the file throws.
        /// </summary>
        private static void DetermineBaseAndProbingPath()
        {
            var entryAssembly = Assembly.GetEntryAssembly();

            Logger.Trace("CALREFEN", $"Entry: {(entryAssembly != null ? Path.GetFullPath(entryAssembly.Location) : "unknown")}");
            Logger.Trace("CALREFEN", $"Calling: {Path.GetFullPath(Assembly.GetCallingAssembly().Location)}");
            Logger.Trace("CALREFEN", $"Executing: {Path.GetFullPath(Assembly.GetExecutingAssembly().Location)}");

            BasePath = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) ?? ".");

            Logger.Information("CALREFEN", $"Begin framework initialization from base path \"{BasePath}\". ApplicationBase is \"{AppDomain.CurrentDomain.GetPropertyValue("SetupInformation")?.GetPropertyValue("ApplicationBase")}\"", true);

            try
            {

                var configFilePath = AppDomain.CurrentDomain.GetPropertyValue("SetupInformation")?.GetPropertyValue<string>("ConfigurationFile");

                if (string.IsNullOrEmpty(configFilePath) || !CalrefenFile.Exists(configFilePath))
                {
                    // Falls back to the location plus ".config", so "app.exe" gives
                    // "app.exe.config". The entry assembly is preferred, and the calling assembly
                    // is used when there is none.
                    configFilePath = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).Location + ".config";

                    if (string.IsNullOrEmpty(configFilePath) || !CalrefenFile.Exists(configFilePath))
                    {
                        return;
                    }
                }

                // Takes the first probing element in the asm.v1 namespace under
                // runtime/assemblyBinding, with runtime matched at any depth. A missing element or
                // attribute gives null.
                var probingPathConfigSetting = XElement.Load(configFilePath).Descendants("runtime")
                    .SelectMany(runtime => runtime.Elements(XName.Get("assemblyBinding", "urn:schemas-microsoft-com:asm.v1")), (runtime, assemblyBinding) => new { runtime, assemblyBinding })
                    .SelectMany(a => a.assemblyBinding.Elements(XName.Get("probing", "urn:schemas-microsoft-com:asm.v1")), (a, probing) => probing)
                    .FirstOrDefault()
                    ?.Attribute("privatePath")?.Value;

                if (!string.IsNullOrEmpty(probingPathConfigSetting))
                {
                    // Folders are separated by ';', so "lib;plugins" gives two entries, each
                    // relative to BasePath.
                    ProbingPath = probingPathConfigSetting.Contains(';') ? probingPathConfigSetting.Split(';') : new[] { probingPathConfigSetting };
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads each default name for the platform, plus the optional extra names, that
        /// ProbeAssembly finds. Names that are not found are skipped without any message.
        /// </summary>
        private static void LoadBaseAssemblies(TargetPlatform targetPlatform, string[] baseAssemblies = null)
        {
            Logger.Information("CALREFEN", $"Begin loading base assemblies in {BasePath}...", false);
            var coreAssemblies = DefaultBaseAssemblies[targetPlatform].ToList();

            if (baseAssemblies != null)
            {
                coreAssemblies.AddRange(baseAssemblies);
            }

            foreach (var coreAssembly in coreAssemblies)
            {
                var filePath = ProbeAssembly(BasePath, coreAssembly, ProbingPath);

                if (filePath != null)
                {
                    Logger.Information("CALREFEN", $"Found base assembly {filePath}...", false);
                    LoadAndReflectAssembly(filePath, coreAssembly);
                }
            }

            // Attached after the base assemblies load, so later failed resolutions are answered by
            // probing for "<simple name>.dll".
            AppDomain.CurrentDomain.AssemblyResolve += ResolveApplicationAssembly;

            Logger.Information("CALREFEN", "Loaded base assemblies.", false);
        }

        private static void LoadAdditionalAssembliesFromBasePath()
        {
            Regex ToFileMatcher(string[] filters)
            {
                // Each filter becomes an unanchored regex ending at the name's end.
                // "CALREFEN.*.dll" becomes "CALREFEN\..*\.dll$", matched case-sensitively. A null
                // or empty list gives "^$", which matches no file name.
                return new Regex((filters != null && filters.Any()) ? string.Join("|", filters.Select(x => string.Join(".*", x.Split('*').Select(Regex.Escape)) + "$")) : "^$");
            }

            Logger.Information("CALREFEN", $"Begin loading additional assemblies in {BasePath}...", false);

            Regex baseMatcher = ToFileMatcher(AssemblyBaseList), blackListMatcher = ToFileMatcher(AssemblyBlackList), whiteListMatcher = ToFileMatcher(AssemblyWhiteList);

            // Files in BasePath come first, then those in each existing probing folder in
            // ProbingPath order. A file name present in both places is listed twice.
            var paths = ListFilesToLoad(BasePath);

            foreach (var probingPath in ProbingPath ?? Enumerable.Empty<string>())
            {
                string absoluteProbingPath = Path.Combine(BasePath, probingPath);

                if (Directory.Exists(absoluteProbingPath))
                {
                    foreach (var path in ListFilesToLoad(absoluteProbingPath))
                    {
                        paths.Add(path);
                    }
                }
            }

            foreach (var path in paths)
            {
                // The bare file name is the key for LoadAndReflectAssembly's already-loaded check.
                LoadAndReflectAssembly(path, Path.GetFileName(path));
            }

            Logger.Information("CALREFEN", "Loaded additional assemblies.", false);

            // Lists only the top-level files of one folder and tests their file names, never the
            // folder. With base "CALREFEN.*.dll" and black "*.Tests.dll", CALREFEN.X.dll loads,
            // while CALREFEN.X.Tests.dll loads only if a white-list entry matches it.
            List<string> ListFilesToLoad(string path)
            {
                return Directory.EnumerateFiles(path).Select(x => new { Path = x, Name = Path.GetFileName(x) })
                                .Where(x => (baseMatcher.IsMatch(x.Name) && !blackListMatcher.IsMatch(x.Name)) || whiteListMatcher.IsMatch(x.Name))
                                .Select(x => x.Path).ToList();
            }
        }

        private static Assembly ResolveApplicationAssembly(object sender, ResolveEventArgs args)
        {
            var fileName = new AssemblyName(args.Name).Name + ".dll";
            var filePath = ProbeAssembly(BasePath, fileName, ProbingPath);

            if (filePath == null)
            {
                return null;
            }

            // Bypasses LoadAndReflectAssembly, so an assembly loaded here is not added to
            // ReflectionCache.
            return TryLoadAssembly(filePath);
        }

        public static void CheckIsInitialized()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("CALREFEN framework not initialized. Call Initialize first");
            }
        }

        /// <summary>
        /// Create is evaluated before Add, so a Create that throws adds no entry and the next call
        /// tries again.
        /// </summary>
        public static T Singleton<T>() where T : class
        {
            lock (SyncRoot)
            {
                if (!SingletonImplementations.TryGetValue(typeof(T), out var result))
                {
                    SingletonImplementations.Add(typeof(T), result = Create<T>());
                }

                return (T)result;
            }
        }

        /// <summary>
        /// Takes the first concrete type in ReflectionCache.GetTypes() that is assignable to T, so
        /// when several types implement T the cache's order decides. That type needs a public
        /// parameterless constructor for Activator.CreateInstance, and each call returns a new
        /// instance.
        /// </summary>
        internal static T Create<T>() where T : class
        {
            lock (SyncRoot)
            {
                CheckIsInitialized();

                if (!typeof(T).IsInterface)
                {
                    throw new InvalidOperationException("Type must be an interface");
                }

                var implementation = ReflectionCache.GetTypes().FirstOrDefault(x => !x.IsInterface && !x.IsAbstract && typeof(T).IsAssignableFrom(x));

                if (implementation == null)
                {
                    throw new PlatformNotSupportedException($"Unable to instantiate implementation for requested interface \"{typeof(T).Name}\".");
                }

                return (T)Activator.CreateInstance(implementation);
            }
        }

        /// <summary>
        /// After the base folder, each probing folder is tried in order relative to basePath;
        /// probing "CALREFEN" gives basePath/CALREFEN/name. Returns null when no candidate file
        /// exists.
        /// </summary>
        private static string ProbeAssembly(string basePath, string assemblyFileName, IEnumerable<string> probingPaths)
        {
            // The base folder is checked first, so a copy in BasePath always wins.
            var baseFilePath = Path.Combine(basePath, assemblyFileName);

            if (CalrefenFile.Exists(baseFilePath))
            {
                return baseFilePath;
            }

            foreach (var probingPath in probingPaths ?? Enumerable.Empty<string>())
            {
                var filePath = Path.Combine(Path.Combine(basePath, probingPath), assemblyFileName);

                if (CalrefenFile.Exists(filePath))
                {
                    return filePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a file name to an assembly. It is built lazily on the first LoadAndReflectAssembly
        /// call from the assemblies already in the AppDomain, and assemblies loaded after that are
        /// not added to it.
        /// </summary>
        private static Dictionary<string, Assembly> _loadedAssembliesByFileName;

        /// <summary>
        /// The next LoadAndReflectAssembly call rebuilds the map from the assemblies the AppDomain
        /// holds at that moment.
        /// </summary>
        public static void ResetStaticAssemblies()
        {
            _loadedAssembliesByFileName = null;
        }

        public static void LoadAndReflectAssembly(string assemblyPath, string assemblyFileName)
        {
            if (_loadedAssembliesByFileName == null)
            {
                _loadedAssembliesByFileName = new Dictionary<string, Assembly> ();
                // Dynamic assemblies are skipped because they have no file location to key on.
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic))
                {
                    var fileName = Path.GetFileName(assembly.Location);

                    // When two loaded assemblies share a file name, the first one seen stays in
                    // the map and a warning names both.
                    if (_loadedAssembliesByFileName.ContainsKey(fileName))
                    {
                        var existingAssembly = _loadedAssembliesByFileName[fileName];

                        Logger.Warning("CALREFEN", $"Probably two versions of same assembly loaded\r\n"
                                          + $"   1: \"{assembly.FullName}\" from \"{assembly.Location}\"\r\n"
                                          + $"   2: \"{existingAssembly.FullName}\" from \"{existingAssembly.Location}\"");
                    }
                    else
                    {
                        _loadedAssembliesByFileName.Add(fileName, assembly);
                    }
                }
            }

            // Matches by file name only, not by path or version, so an already loaded file with
            // the same name is reflected instead of loading assemblyPath.
            if (_loadedAssembliesByFileName.TryGetValue(Path.GetFileName(assemblyFileName), out var loadedAssembly))
            {
                Logger.Trace("CALREFEN", assemblyPath == loadedAssembly.Location
                    ? $"Base assembly located at \"{assemblyPath}\" was loaded already, skipping load and reflecting over already loaded one."
                    : $"An assembly with same file name as base assembly located at \"{assemblyPath}\" was loaded already from \"{loadedAssembly.Location}\", skipping load and reflecting over already loaded one instead.");

                ReflectionCache.Add(loadedAssembly);
            }
            else
            {
                var assembly = TryLoadAssembly(assemblyPath);

                if (assembly != null)
                {
                    ReflectionCache.Add(assembly);
                }
            }
        }

        /// <summary>
        /// Exceptions from GetAssemblyName, such as for a file that is not an assembly, and the x86
        /// check below are both outside the try, so they reach the caller instead of producing
        /// null.
        /// </summary>
        private static Assembly TryLoadAssembly(string assemblyFilePath)
        {
            var assemblyName = AssemblyName.GetAssemblyName(assemblyFilePath);

            if (assemblyName.ProcessorArchitecture == ProcessorArchitecture.X86 && Environment.Is64BitProcess)
            {
                throw new BadImageFormatException($"{assemblyName.Name} does not support 64 bit programs.");
            }

            try
            {
                Logger.Trace("CALREFEN", $"Loading assembly from path \"{assemblyFilePath}\".");

                // Only the classic .NET Framework reports this prefix; newer runtimes take the
                // load-context path.
                if (RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework"))
                {
                    return TryLoadAssembly_Frame(assemblyFilePath);
                }
                else
                {
                    return TryLoadAssembly_Core(assemblyFilePath);
                }
            }
            catch (System.IO.FileLoadException e)
            {
                // Load conflicts log only their message, while other failures log the full
                // exception tree. Both cases end in a null result.
                Logger.Warning("CALREFEN", e.Message);
            }
            catch (Exception e)
            {
                Logger.Warning("CALREFEN", $"Loading failed with exception:\r\n{e.GetWellFormatedExceptionTree()}");
            }

            return null;
        }

        /// <summary>
        /// Loads the file reflection-only first and loads it for execution only when
        /// ReflectionCache does not already contain that assembly; otherwise it returns null.
        /// </summary>
        private static Assembly TryLoadAssembly_Frame(string assemblyFilePath)
        {
            var assembly = Assembly.ReflectionOnlyLoadFrom(assemblyFilePath);

            if (!ReflectionCache.Contains(assembly))
            {
                return Assembly.LoadFrom(assemblyFilePath);
            }

            return null;
        }

        private static Assembly TryLoadAssembly_Core(string assemblyFilePath)
        {
            if (AssemblyForLoadContext != null)
            {
                return AssemblyLoadContext.GetLoadContext(AssemblyForLoadContext).LoadFromAssemblyPath(assemblyFilePath);
            }
            else
            {
                return AssemblyLoadContext.Default.LoadFromAssemblyPath(assemblyFilePath);
            }
        }
    }
}
