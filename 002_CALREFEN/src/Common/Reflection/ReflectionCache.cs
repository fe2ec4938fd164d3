/*
 * Keeps a process-wide map from each loaded assembly to its types, and answers searches over every
 * cached type by attribute, by known-type attribute or by implemented interface. LoadFolder walks
 * a directory tree and filters each file through IsCompatible, which admits only assemblies whose
 * public key token matches this assembly's own. The files that pass go to LoadFile, which loads
 * them and hands them to Add. While an assembly is loaded or its types are read, an
 * AssemblyResolve handler is attached that looks for missing dependencies beside that file. The
 * type cache and the growing exclusion list are each guarded by a lock on themselves, and Clear
 * resets both.
 */
using CALREFEN.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace CALREFEN.Common.Reflection
{
    /// <summary>
    ///     Class for handling caches for attributes in assemblies.
    /// </summary>
    public static class ReflectionCache
    {
        /// <summary>
        ///     The get known types method name.
        /// </summary>
        public const string GetKnownTypesMethodName = "GetKnownTypes";

        /// <summary>
        /// Appended to a bare assembly name when LoadFromAssemblyDirectory probes for a dependency;
        /// the .dll candidates are always tried before the .exe ones.
        /// </summary>
        private const string LibraryFileExtension = ".dll";
        private const string ExecutableFileExtension = ".exe";

        /// <summary>
        /// Pattern for Directory.EnumerateFiles in LoadFolder; the executable pattern below is used
        /// in a second pass after all libraries have been handled.
        /// </summary>
        private const string LibraryFileSearchString = "*.dll";

        private const string ExecutableFileSearchString = "*.exe";

        /// <summary>
        /// Each format string takes the file path or assembly name as {0} and the exception as {1};
        /// they are only written through the Logger, never thrown.
        /// </summary>
        private const string LoadAssemblyKayErrorFormatString = "Could not determine public key for file '{0}'. Error: {1}";
        private const string LoadAssemblyErrorFormatString = "Could not load file '{0}'. Error: {1}";
        private const string LoadTypesErrorFormatString = "Could not load types from assembly '{0}'. Error: {1}";

        /// <summary>
        /// Public key token of the assembly that contains this class, read once at type
        /// initialization; IsCompatible accepts a file only when its own token has the same bytes.
        /// </summary>
        private static readonly byte[] SignedKey = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();

        /// <summary>
        /// Maps each assembly passed to Add to its types. A null value is a placeholder: it claims
        /// the assembly while its types are read, and it stays if reading fails. Because of this,
        /// search methods skip null values and Add never retries that assembly until Clear. All
        /// access happens under lock (Cache).
        /// </summary>
        private static readonly Dictionary<Assembly, TypeCache> Cache = new Dictionary<Assembly, TypeCache>();

        /// <summary>
        /// Subfolder names probed under the resolve directory. For a missing dependency Foo the
        /// resolver checks &lt;dir&gt;\Foo.dll, then &lt;dir&gt;\CALREFEN\Foo.dll, then the same
        /// two paths with .exe.
        /// </summary>
        private static readonly string[] KnownProbingPaths = { "CALREFEN" };

        // List of assemblies we know are not compatible with bit architecture, or the PublicKeyToken of the assembly is different
        private static readonly List<string> KnownIncompatibleAssemblies = new List<string>
                                                                                {
                                                                                    // .NET Windows API Wrappers
                                                                                    "DBGHELP.DLL",
                                                                                
                                                                                    // CALREFEN Stuff with obfuscated PublicKeyToken
                                                                                    "CIF32DLL.DLL",
                                                                                    "CIF95DLL.DLL",
                                                                                    "CIFNTDLL.DLL",
                                                                                    "ETHSPEC_OEM.DLL",
                                                                                    "ethspec.dll",
                                                                                    "ethspec2.dll",
                                                                                    "NationalInstruments.Common.Native.dll",
                                                                                    "Profibus.FNL.dll",
                                                                                    "System.Data.SQLite.dll",
                                                                                    "CZPls.dll",
                                                                                    "czOlucWrapper.dll",
                                                                                    "CZOlupWrapper.dll",
                                                                                    "CZPlsIQWrapper.dll",
                                                                                    "czUcalWrapper.dll",
                                                                                    "goswin2.dll",
                                                                                    "gstore2.dll",
                                                                                    "plsiqp32.dll",
                                                                                    "CalraLin.IO.File.Legacy.dll",
                                                                                    "Lucene.Net.Contrib.Spatial.dll",
                                                                                    "Microsoft.Expression.Effects.dll",
                                                                                    "CommonLicensingLayer32.dll",
                                                                                    "CommonLicensingLayer32_libFNP.dll",
                                                                                    "CommonLicensingLayer64.dll",
                                                                                    "CommonLicensingLayer64_libFNP.dll",
                                                                                    "CALREFEN.Res.dll",
                                                                                    "molup.dll",
                                                                                    "CALREFEN.Math.Fft.dll",
                                                                                    "PDETH.dll",
                                                                                    "SDACQ32MP.dll",
                                                                                    "SDACQ32MPLegacy.dll",
                                                                                    "SDProcCL.dll",
                                                                                    "SDProcC_.dll",
                                                                                    "StarIOPort.dll",
                                                                                    "ACABase.dll",
                                                                                    "Fftcalc.dll",
                                                                                    "lvalarms.dll",
                                                                                    "lvanlys.dll",
                                                                                    "lvtoolbox.dll",
                                                                                    "lvuste.dll",
                                                                                    "lvwutil32.dll",
                                                                                    "Thin.dll",
                                                                                    "CZCanSrv.exe",
                                                                                    "CZCanConfig.exe",
                                                                                    "CZCanTest.exe",
                                                                                    "Convert Garmerio ASCII.exe",
                                                                                    "opto3_w.exe",
                                                                                    "sqlite3.dll",
                                                                                    
                                                                                    // .NET WPF Dependencies
                                                                                    "Abt.Controls.SciChart.Wpf.dll",
                                                                                    "Abt.Controls.SciChart3D.Wpf.dll",
                                                                                    "CZCANSRVLib.dll",
                                                                                    "EntityFramework.dll",
                                                                                    "EntityFramework.SqlServer.dll",
                                                                                    "EntityFramework.SqlServerCompact.dll",
                                                                                    "FluentNHibernate.dll",
                                                                                    "Iesi.Collections.dll",
                                                                                    "Ionic.Zip.dll",
                                                                                    "log4net.dll",
                                                                                    "Lucene.Net.Contrib.Analyzers.dll",
                                                                                    "Lucene.Net.Contrib.Spatial.dll",
                                                                                    "Lucene.Net.dll",
                                                                                    "MathNet.Numerics.dll",
                                                                                    "Microsoft.Expression.Effects.dll",
                                                                                    "Microsoft.Expression.Interactions.dll",
                                                                                    "MySql.Data.dll",
                                                                                    "NHibernate.dll",
                                                                                    "NPlot.dll",
                                                                                    "CALREFEN.Math.Film.SCOUT.Interop.dll",
                                                                                    "System.Data.SQLite.dll",
                                                                                    "System.Windows.Interactivity.dll",
                                                                                    "Telerik.Windows.Controls.Chart.dll",
                                                                                    "Telerik.Windows.Controls.Charting.dll",
                                                                                    "Telerik.Windows.Controls.Data.dll",
                                                                                    "Telerik.Windows.Controls.dll",
                                                                                    "Telerik.Windows.Controls.GridView.dll",
                                                                                    "Telerik.Windows.Controls.Input.dll",
                                                                                    "Telerik.Windows.Controls.Navigation.dll",
                                                                                    "Telerik.Windows.Data.dll",
                                                                                    "WPFToolkit.dll",
                                                                                    // .NET WPF Resources
                                                                                    "CALREFEN.UI.resources.dll",
                                                                                    "GalmeDor.resources.dll",
                                                                                    "Telerik.Windows.Controls.resources.dll",

                                                                                    "PCANBasic.dll",
                                                                                    
                                                                                    "System.Data.SqlServerCe.dll",

                                                                                    "ACABaseClient.exe",
                                                                                    "Reel Report.exe",
                                                                                    "chromedriver.exe",
                                                                                    "geckodriver.exe",
                                                                                    "IEDriverServer.exe",
                                                                                    "ADKWrapper.dll",
                                                                                    "vxlapi.dll",
                                                                                    "vxlapi64.dll",
                                                                                    "sqlceca40.dll",
                                                                                    "sqlcecompact40.dll",
                                                                                    "sqlceer40EN.dll",
                                                                                    "sqlceme40.dll",
                                                                                    "sqlceqp40.dll",
                                                                                    "sqlcese40.dll",

                                                                                    "TcAdsDll.dll",

                                                                                    // Renrolia Code
                                                                                    "Renrolia.Common.dll",
                                                                                    "Renrolia.EddyCus.Common.dll",
                                                                                    "Renrolia.EddyCus.Configuration.dll",
                                                                                    "Renrolia.EddyCus.Customer.dll",
                                                                                    "Renrolia.EddyCus.Customer.Consolidated.dll",
                                                                                    "Renrolia.EddyCus.Customer.Process.dll",
                                                                                    "Renrolia.EddyCus.Measurement.dll",
                                                                                    "Renrolia.EddyCus.Network.Data.dll",
                                                                                    "Renrolia.EddyCus.Network.Interface.dll",
                                                                                    "Renrolia.EddyCus.Network.Protocol.dll",
                                                                                    "Renrolia.EddyCus.Process.dll",
                                                                                    "Renrolia.SurMath.dll",

                                                                                    "OxyPlot.dll",

                                                                                    // MS Test Framework things
                                                                                    "Microsoft.VisualStudio.TestPlatform.MSTest.TestAdapter.dll",
                                                                                    "Microsoft.VisualStudio.TestPlatform.MSTestAdapter.PlatformServices.dll",
                                                                                    "Microsoft.VisualStudio.TestPlatform.MSTestAdapter.PlatformServices.Interface.dll",
                                                                                    "Microsoft.VisualStudio.TestPlatform.TestFramework.dll",
                                                                                    "Microsoft.VisualStudio.TestPlatform.TestFramework.Extensions.dll",

                                                                                    "ADKWrapper.dll",
                                                                                    "libtensorflow.dll",
                                                                                    "calrefen.math.TensorFlow.dll",
                                                                                    "grpc_csharp_ext.x64.dll",
                                                                                    "grpc_csharp_ext.x86.dll",
                                                                                    "SQLite.Interop.dll",

                                                                                    "mscorlib.dll"
                                                                                };

        /// <summary>
        /// Working copy of the fixed list. IsCompatible extends it at run time with every file name
        /// it rejects, so a rejected name is skipped cheaply on later scans. Entries are matched as
        /// case-insensitive substrings, so an entry such as Thin.dll also excludes a file named
        /// SomeThin.dll. Clear replaces this list with a fresh copy, dropping the names learned
        /// since.
        /// </summary>
        private static List<string> IncompatibleAssemblies = new List<string>(KnownIncompatibleAssemblies);

        /// <summary>
        /// Directory searched by LoadFromAssemblyDirectory. SetResolveMechanism sets it and
        /// UnsetResolveMechanism does not reset it, so it keeps the directory of the most recent
        /// load. While it is null, the resolver falls back to the current working directory.
        /// </summary>
        private static string _assemblyDirectory;

        /// <summary>
        ///     Clear the cache.
        /// </summary>
        public static void Clear()
        {
            // Dropping the cache removes every assembly key, including failed placeholders, so a
            // later Add or LoadFile of the same assembly reads its types again.
            lock (Cache)
            {
                Cache.Clear();
            }
            
            // A new list is built rather than cleared, so the fixed entries stay in place and only
            // run-time additions are forgotten.
            lock (IncompatibleAssemblies)
            {
                IncompatibleAssemblies = new List<string>(KnownIncompatibleAssemblies);
            }
        }

        /// <summary>
        /// Returns all types known.
        /// </summary>
        /// <returns>All types known.</returns>
        /// <remarks>The returned collection represents a snapshot taken while iteration.</remarks>
        public static IEnumerable<Type> GetTypes()
        {
            // Because this is an iterator, the lock is taken when enumeration starts. It is held
            // until the caller finishes iterating or disposes the enumerator, so Add, Clear and
            // searches on other threads block for that whole time.
            lock (Cache)
            {
                // Null placeholder entries from Add, for assemblies still loading or whose loading
                // failed, are skipped; each TypeCache is flattened into its items.
                foreach (var typeCacheItem in Cache.Values.Where(x => x != null).SelectMany(x => x))
                {
                    yield return typeCacheItem.Type;
                }
            }
        }

        /// <summary>
        /// Matches by assembly FullName rather than by the dictionary key lookup that Add uses. A
        /// second load of the same identity from another path therefore counts as present here.
        /// </summary>
        internal static bool Contains(Assembly assembly)
        {
            lock (Cache)
            {
                return Cache.Keys.Any(x => x.FullName.Equals(assembly.FullName));
            }
        }

        /// <summary>
        ///     Add an assembly to the cache.
        /// </summary>
        /// <param name="assembly">
        ///     The assembly.
        /// </param>
        public static void Add(Assembly assembly)
        {
            // Check if assembly is already added to cache
            lock (Cache)
            {
                // The check and the placeholder insert happen under one lock, so when two threads
                // add the same assembly only one proceeds to read types.
                if (Cache.ContainsKey(assembly)) return;

                // The placeholder claims the key before the slow type loading, which runs outside
                // the lock; searches ignore it until it is replaced.
                Cache.Add(assembly, null);
            }

            try
            {
                // Attaches the resolver for the assembly's folder, so dependencies that GetTypes
                // needs are looked for next to it; the finally block detaches it on every path.
                SetResolveMechanism(assembly.Location);
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException rtle)
                {
                    Logger.Warning(string.Format(LoadTypesErrorFormatString, assembly.Location, rtle));
                    // When some types fail to load, the exception still carries the ones that did,
                    // with null in the failed slots. Keeping the non-null ones lets a partly
                    // loadable assembly still contribute types.
                    types = rtle.Types.Where(t => t != null).ToArray();
                }
                
                // Create typecache
                var cache = new TypeCache(types.Select(x => new TypeCacheItem(x)).ToList());

                // Add to cache with assembly as the key
                lock (Cache)
                {
                    // Replaces the placeholder under the lock. If Clear ran after the claim, this
                    // indexer assignment inserts the key again rather than failing.
                    Cache[assembly] = cache;
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including one raised before GetTypes, is only logged. The
                // null placeholder stays, so the assembly counts as known but contributes no
                // types.
                Logger.Warning(string.Format(LoadTypesErrorFormatString, assembly.FullName, ex));
            }
            finally
            {
                // Removes one subscription of the handler; a subscription that LoadFolder made
                // around its whole scan stays attached.
                UnsetResolveMechanism();
            }
        }

        /// <summary>
        ///     Load an assembly by path.
        /// </summary>
        /// <param name="assemblyFilePath">
        ///     The assembly file path.
        /// </param>
        public static void LoadFile(string assemblyFilePath)
        {
            lock (IncompatibleAssemblies)
            {
                // Checked against the full path, case-insensitively. For C:\app\lib\log4net.dll
                // the entry log4net.dll is contained, so the file is skipped without touching the
                // disk.
                if (IncompatibleAssemblies.Any(dll => assemblyFilePath.IndexOf(dll, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    return;
                }
            }

            // A missing file returns quietly: nothing is logged and nothing is added.
            if (!File.Exists(assemblyFilePath))
            {
                return;
            }

            // The resolver is attached only for the LoadFrom call; Add attaches it again while
            // reading types.
            SetResolveMechanism(assemblyFilePath);
            var assembly = TryLoadAssembly(assemblyFilePath);
            // Detached before the null check, so the early return below does not leave it
            // subscribed; TryLoadAssembly catches Exception itself, so this line is reached after
            // every load attempt.
            UnsetResolveMechanism();
            if (assembly == null)
            {
                return;
            }

            // Add ignores an assembly already in the cache, so loading the same file twice costs
            // only the dictionary lookup.
            Add(assembly);
        }

        /// <summary>
        ///     Loads all assemblies in a folder.
        /// </summary>
        /// <param name="assemblyFolderPath">
        ///     The assembly folder path.
        /// </param>
        public static void LoadFolder(string assemblyFolderPath)
        {
            if (string.IsNullOrEmpty(assemblyFolderPath))
            {
                return;
            }

            // The parent directory of the argument is scanned, not the argument itself.
            // C:\app\bin\Main.exe and C:\app\bin\ both yield C:\app\bin, but C:\app\bin without a
            // trailing separator yields C:\app. A root such as C:\ gives null and returns early.
            string directory = Path.GetDirectoryName(assemblyFolderPath);

            if (string.IsNullOrEmpty(directory))
            {
                return;
            }

            // Setup assembly resolve interception
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // This subscription covers the whole scan, including the LoadFile and Add calls that
            // also attach and detach the same handler around their own steps; the finally block
            // removes it.
            currentDomain.AssemblyResolve += LoadFromAssemblyDirectory;

            try
            {
                // Scans all subfolders recursively. Grouping by file name keeps only the first
                // path found for each name, so a Foo.dll present in two folders is loaded from
                // whichever one the enumeration reaches first. The grouping key uses the default
                // string comparer, so names that differ only in case are kept apart.
                string[] libraryPaths = Directory
                    .EnumerateFiles(directory, LibraryFileSearchString, SearchOption.AllDirectories).ToLookup(Path.GetFileName)
                    .Select(x => x.First()).ToArray();

                // Only load compatible DLLs
                foreach (string compatiblePath in libraryPaths.Where(IsCompatible))
                {
                    // IsCompatible has already checked the list and the signature. LoadFile checks
                    // the list again, now by full path, and also checks that the file exists.
                    LoadFile(compatiblePath);
                }

                // This match is case-sensitive and takes only the first path containing the text.
                // It bypasses both the signature check and the exclusion list.
                string compatiblePath4NET = libraryPaths.FirstOrDefault(x => x.Contains("Math.Tensor"));
                if (!string.IsNullOrEmpty(compatiblePath4NET))
                {
                    // Attach, load and detach as in LoadFile; if this assembly is already cached,
                    // Add returns without doing any work.
                    SetResolveMechanism(compatiblePath4NET);
                    var tensorAssembly = TryLoadAssembly(compatiblePath4NET);
                    UnsetResolveMechanism();
                    if (tensorAssembly != null)
                    {
                        Add(tensorAssembly);
                    }
                }

                // Executables go through the same de-duplication by file name, but only after the
                // library pass has finished.
                string[] executablePaths = Directory
                    .EnumerateFiles(directory, ExecutableFileSearchString, SearchOption.AllDirectories).ToLookup(Path.GetFileName)
                    .Select(x => x.First()).ToArray();

                // Same filter as the library loop; rejected executables are also recorded in the
                // exclusion list.
                foreach (
                    string executablePath in executablePaths.Where(IsCompatible))
                {
                    LoadFile(executablePath);
                }
            }
            finally
            {
                // Clean up
                currentDomain.AssemblyResolve -= LoadFromAssemblyDirectory;
            }
        }

        /// <summary>
        ///     Search for the custom attribute in assemblies.
        /// </summary>
        /// <typeparam name="TType">
        ///     Custom attribute type.
        /// </typeparam>
        /// <returns>
        ///     Matching custom attributes.
        /// </returns>
        public static TypeCache SearchCustomAttribute<TType>() where TType : Attribute
        {
            // The whole search runs under the cache lock, so no assembly can be added or cleared
            // while items are scanned and their attributes resolved.
            lock (Cache)
            {
                var matches = new List<TypeCacheItem>();
                foreach (TypeCacheItem cacheItem in Cache.Values.Where(x => x != null).SelectMany(cacheCollection => cacheCollection))
                {
                    // Attributes are resolved on the first search and kept on the item, so later
                    // searches over the same item skip that step. The result list shares these
                    // item objects with the cache.
                    if (!cacheItem.HasAttributesResolved)
                    {
                        cacheItem.ResolveCustomAttributes();
                    }

                    // OfType also matches attributes derived from TType, so searching for a base
                    // attribute type returns types marked with any of its subclasses.
                    if (cacheItem.CustomAttributes.OfType<TType>().Any())
                    {
                        matches.Add(cacheItem);
                    }
                }

                // A fresh TypeCache is built on each call; an empty cache or no match gives an
                // empty TypeCache, never null.
                return new TypeCache(matches);
            }
        }

        /// <summary>
        ///     Search all known types.
        /// </summary>
        /// <returns>
        ///     All matching known types.
        /// </returns>
        public static TypeCache SearchKnownTypeAttribute()
        {
            lock (Cache)
            {
                var matches = new List<TypeCacheItem>();
                foreach (TypeCacheItem cacheItem in Cache.Values.Where(x => x != null).SelectMany(
                    cacheCollection => cacheCollection))
                {
                    if (!cacheItem.HasAttributesResolved)
                    {
                        cacheItem.ResolveCustomAttributes();
                    }

                    // An item matches when it carries at least one known-type attribute; which
                    // types those attributes name is worked out later by GetKnownTypes.
                    if (cacheItem.KnownTypeAttributes.Any())
                    {
                        matches.Add(cacheItem);
                    }
                }

                return new TypeCache(matches);
            }
        }

        /// <summary>
        ///     The search interface.
        /// </summary>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// </returns>
        public static TypeCache SearchInterface<T>()
            where T : class
        {
            lock (Cache)
            {
                var matches = new List<TypeCacheItem>();
                Type targetType = typeof(T);

                foreach (TypeCacheItem cacheItem in Cache.Values.Where(x => x != null).SelectMany(
                    cacheCollection => cacheCollection))
                {
                    if (!cacheItem.HasInterfacesResolved)
                    {
                        cacheItem.ResolveInterfaces();
                    }

                    // Comparison is by Type identity, so T must be exactly an interface the item
                    // lists; a related or derived interface does not match.
                    if (cacheItem.Interfaces.Any(targetInterface => targetInterface == targetType))
                    {
                        matches.Add(cacheItem);
                    }
                }

                return new TypeCache(matches);
            }
        }

        /// <summary>
        ///     Gets known types.
        /// </summary>
        /// <param name="scope">
        ///     The scope.
        /// </param>
        /// <returns>
        ///     The types.
        /// </returns>
        public static IEnumerable<Type> GetKnownTypes(ReflectionScope scope)
        {
            // Reuses the known-type search, which takes and releases the cache lock; the loops
            // below then run on the returned list without the lock.
            TypeCache knownTypesCache = SearchKnownTypeAttribute();

            var resultTypes = new List<Type>();
            foreach (TypeCacheItem item in knownTypesCache)
            {
                // Get the known type attributes and filter on the scope
                foreach (
                    ReflectionKnownTypeAttribute attribute in
                        item.KnownTypeAttributes.Where(x => (x.Scope & scope) != ReflectionScope.None))
                {
                    // Only attributes whose Scope ANDed with the requested scope is not None are
                    // used. A class A marked [ReflectionKnownType(typeof(B), typeof(C))]
                    // contributes B and C. A class D whose attribute names neither types nor a
                    // method contributes D itself. Results from all attributes are concatenated
                    // without removing duplicates.
                    resultTypes.AddRange(attribute.GetKnownTypes(item.Type));
                }
            }

            // Copied to an array so callers get a fixed result; duplicates across attributes
            // remain.
            return resultTypes.ToArray();
        }

        /// <summary>
        ///     Gets all the known types specified in the known type attributes of the cached types.
        /// </summary>
        /// <param name="provider">The provider asking for the known types.</param>
        /// <returns>The types.</returns>
        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            // Same search as the scoped overload, but every known-type attribute is used
            // regardless of its Scope.
            TypeCache knownTypesCache = SearchKnownTypeAttribute();

            var knownTypes = new List<Type>();
            foreach (TypeCacheItem item in knownTypesCache)
            {
                foreach (ReflectionKnownTypeAttribute attribute in item.KnownTypeAttributes)
                {
                    // An attribute that names a method calls that public method on the marked type
                    // on first use and stores the result in its own field for later calls.
                    knownTypes.AddRange(attribute.GetKnownTypes(item.Type));
                }
            }

            return knownTypes.ToArray();
        }

        #region Private Methods

        /// <summary>
        /// Returns null instead of throwing for every failure, so callers need only a null check.
        /// </summary>
        private static Assembly TryLoadAssembly(string assemblyFilePath)
        {
            try
            {
                // If an assembly from the same path is already loaded in the load-from context,
                // LoadFrom returns that existing instance.
                return Assembly.LoadFrom(assemblyFilePath);
            }
            catch(BadImageFormatException)
            {
                // BadImageFormatException shouldn't be logged as an error since we do it automatically and it should be ok if its not a .Net Dll
                return null;
            }
            catch (Exception ex)
            {
                // Other load failures are logged at information level and fall through to the null
                // return below.
                Logger.Information(string.Format(LoadAssemblyErrorFormatString, assemblyFilePath, ex), false);
            }

            return null;
        }

        private static void SetResolveMechanism(string assemblyPath)
        {
            // Resolution will look beside this file; the value stays after UnsetResolveMechanism
            // and is overwritten by the next call.
            _assemblyDirectory = Path.GetDirectoryName(assemblyPath);
            AppDomain.CurrentDomain.AssemblyResolve += LoadFromAssemblyDirectory;
        }

        private static void UnsetResolveMechanism()
        {
            // Removes one subscription of the handler; if it was attached several times, the
            // remaining subscriptions stay active.
            AppDomain.CurrentDomain.AssemblyResolve -= LoadFromAssemblyDirectory;
        }

        private static Assembly LoadFromAssemblyDirectory(object sender, ResolveEventArgs args)
        {
            string folderPath = _assemblyDirectory ?? Directory.GetCurrentDirectory();
            // Only the simple name is used, so version, culture and key in the request are
            // ignored. A request for Foo.Bar, Culture=neutral, PublicKeyToken=null probes for
            // Foo.Bar.dll.
            string assemblyName = new AssemblyName(args.Name).Name;

            // Try first method
            string assemblyPath = Path.Combine(folderPath, assemblyName + LibraryFileExtension);
            // The first candidate that exists is loaded and returned at once, even if loading
            // yields null; the later candidates are then not tried.
            if (File.Exists(assemblyPath))
            {
                return TryLoadAssembly(assemblyPath);
            }

            // Support known probing paths.
            foreach (string probingPath in KnownProbingPaths)
            {
                // Probes the CALREFEN subfolder, for example <dir>\CALREFEN\Foo.Bar.dll.
                assemblyPath = Path.Combine(folderPath, probingPath, assemblyName + LibraryFileExtension);
                if (File.Exists(assemblyPath))
                {
                    return TryLoadAssembly(assemblyPath);
                }
            }

            // Try second method
            assemblyPath = Path.Combine(folderPath, assemblyName + ExecutableFileExtension);
            if (File.Exists(assemblyPath))
            {
                return TryLoadAssembly(assemblyPath);
            }

            // Support known probing paths.
            foreach (string probingPath in KnownProbingPaths)
            {
                assemblyPath = Path.Combine(folderPath, probingPath, assemblyName + ExecutableFileExtension);
                if (File.Exists(assemblyPath))
                {
                    return TryLoadAssembly(assemblyPath);
                }
            }

            // Returning null lets the runtime report the dependency as not found.
            return null;
        }

        private static bool IsCompatible(string assemblyFilePath)
        {
            // Only the file name is checked here, whereas LoadFile matches the list against the
            // full path.
            string assemblyFileName = Path.GetFileName(assemblyFilePath);
            if (string.IsNullOrEmpty(assemblyFileName))
            {
                // A path ending in a separator has no file name and is rejected without being
                // recorded.
                return false;
            }
            lock (IncompatibleAssemblies)
            {    
                // Check if it's in the list of known bad dll's
                if (IncompatibleAssemblies.Any(dll => assemblyFileName.IndexOf(dll, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    // Listed names return early without the file being opened.
                    return false;
                }
            }

            bool isCompatible = true;

            // Try to open DLL
            try
            {
                // Reads the assembly identity from file metadata; native or unreadable files throw
                // here and are turned into a rejection in the catch below.
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyFilePath);
                byte[] publicKeyToken = assemblyName.GetPublicKeyToken();

                // Make sure the PublicKey is equal to our own key
                if ((publicKeyToken != null
                    && publicKeyToken.Length == 0) || !SignedKey.SequenceEqual(publicKeyToken))
                {
                    // Rejected when the token is empty or differs from SignedKey byte for byte. A
                    // null token makes SequenceEqual throw, and the catch turns that into a
                    // rejection as well.
                    isCompatible = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Information(string.Format(LoadAssemblyKayErrorFormatString, assemblyFilePath, ex), false);
                // A failure to read metadata also rejects the file, and it is recorded like a
                // signature mismatch.
                isCompatible = false;
            }

            // Add to incompatible lists
            if (!isCompatible)
            {
                // The bare file name is recorded, so any later path containing that name, in any
                // folder, is skipped until Clear.
                AddIncompatibleAssembly(assemblyFileName);
            }

            // Indicate if we can use the DLL
            return isCompatible;
        }

        private static void AddIncompatibleAssembly(string assemblyFileName)
        {
            lock (IncompatibleAssemblies)
            {
                // Taken under the same lock that readers of the list use, so concurrent scans can
                // record rejections while others check the list.
                IncompatibleAssemblies.Add(assemblyFileName);
            }
        }

        #endregion Private Methods
    }
}
