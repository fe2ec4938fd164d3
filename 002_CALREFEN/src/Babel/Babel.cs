/*
 * Resolves text keys to localized strings from tab-separated .babel dictionary files. The static
 * Babel class keeps one process-wide, ordered list of BabelDictionaryFile instances, guarded by
 * BabelFilesLock. LoadBabelFiles fills that list from the executable directory, its babel
 * subfolder, extra directories and App.config probing paths, and TryLoadSpecificBabelFile can add
 * single files to it. GetString and GetBabelFilePathForKey walk the list in order, first for the
 * requested or override culture and then for FallbackCulture, and they load the files on first use
 * if the list is null. Each BabelDictionaryFile parses a header line of column names followed by
 * one row per key. Keys not found anywhere can be appended to a per-application trace file through
 * an observable collection.
 */
namespace CALREFEN.Babel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Common.Extensions;
    using CALREFEN.Common.Logging;
    using CALREFEN.Common.Utility;

    /// <summary>
    /// Instances of this class represent a set of BABEL dictionaries with multiple Babel file.
    /// Intended to be used as singleton, but not restricted to.
    /// </summary>
    public class Babel
    { 
        #region Static members and methods
        /// <summary>
        /// Maps a dictionary file name without extension to the path it was loaded from. A name
        /// already present makes later files with the same name be skipped, so the first directory
        /// searched wins.
        /// </summary>
        protected static Dictionary<string, string> BabelFileNameCache = new Dictionary<string, string>();
        /// <summary>
        /// Search order for lookups: the first file holding a non-empty string for the key wins.
        /// Null means not yet loaded, which GetString and GetBabelFilePathForKey take as the cue to
        /// call LoadBabelFiles. An empty list, as left by Reset, does not trigger loading.
        /// </summary>
        protected static List<BabelDictionaryFile> BabelFiles;
        /// <summary>
        /// Guards BabelFiles. Monitor locks are re-entrant, so GetString can call LoadBabelFiles
        /// while already holding this lock.
        /// </summary>
        protected static readonly object BabelFilesLock = new object();
        private static CultureInfo _currentCulture; 

        /// <summary>
        /// On first read captures the thread's CultureInfo.CurrentCulture and keeps it. Later
        /// changes to the thread culture are not seen unless this property is set, or set back to
        /// null.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get { return _currentCulture ?? (_currentCulture = CultureInfo.CurrentCulture); }
            set { _currentCulture = value; }
        }

        /// <summary>
        /// Second culture tried for a key after the requested one failed in all files; null
        /// disables this second pass.
        /// </summary>
        public static CultureInfo FallbackCulture { get; set; } = CultureInfo.CreateSpecificCulture("en-US");

        private static bool? _decorateReturnedStringIfKeyIsMissing;

        /// <summary>
        /// False while never set, because the nullable backing field is then empty.
        /// </summary>
        public static bool DecorateReturnedStringIfKeyIsMissing
        {    get { return _decorateReturnedStringIfKeyIsMissing.HasValue && _decorateReturnedStringIfKeyIsMissing.Value; }
            set { _decorateReturnedStringIfKeyIsMissing = value; }
        }

        /// <summary>
        /// Set by LoadBabelFiles from the application setting, and cleared by Reset or by an
        /// IOException while writing the trace file.
        /// </summary>
        public static bool TraceMissingBabelKeys { get; set; }

        /// <summary>
        /// Trace file to keep track of missing BABEL keys occurring in software.
        /// </summary>
        private static string MissingBabelKeysFilePath { get; set; }

        /// <summary>
        /// Stream writer to track all missing BABEL keys.
        /// </summary>
        private static StreamWriter MissingBabelKeysFile { get; set; }

        /// <summary>
        /// Set used to track all missing elements.
        /// </summary>
        private static ObservableCollection<string> MissingBabelKeys { get; set; }

        /// <summary>
        /// Empties the file list and name cache and restores the defaults. BabelFiles is left as an
        /// empty list rather than null, so lookups no longer load files by themselves and
        /// LoadBabelFiles must be called again. The new MissingBabelKeys collection has no change
        /// handler attached.
        /// </summary>
        public static void Reset()
        {
            lock (BabelFilesLock)
            {
                BabelFiles = new List<BabelDictionaryFile>();
                BabelFileNameCache = new Dictionary<string, string>();
                TraceMissingBabelKeys = false;
                FallbackCulture = CultureInfo.CreateSpecificCulture("en-US");
                MissingBabelKeys = new ObservableCollection<string>();
            }

        }

        
        /// <summary>
        /// Returns the header columns of the named file that parsed as cultures, with key and
        /// comment excluded. Returns an empty array when nothing is loaded or no file has that
        /// name.
        /// </summary>
        public static CultureInfo[] GetCulturesInBabelFile(string babelFileName)
        {
            lock (BabelFilesLock)
            {
                if (BabelFiles == null)
                    return new CultureInfo[0];
                var babelDictionaryFile = BabelFiles.Find(x => x.Name == babelFileName);
                if (babelDictionaryFile == null)
                    return new CultureInfo[0];

                return babelDictionaryFile.SupportedCultures.Select(CultureInfo.CreateSpecificCulture).ToArray();

            }
        }

        /// <summary>
        /// Gives the named file the highest lookup priority by moving it to index 0; false when
        /// nothing is loaded or the name is unknown.
        /// </summary>
        public static bool MoveToFront(string babelFileName)
        {
            lock (BabelFilesLock)
            {
                if (BabelFiles == null)
                    return false;
                var babelDictionaryFile = BabelFiles.Find(x => x.Name == babelFileName);
                if (babelDictionaryFile == null)
                    return false;
                BabelFiles.Remove(babelDictionaryFile);
                BabelFiles.Insert(0, babelDictionaryFile);
            }
            return true;
        }

        /// <summary>
        /// If the file does not exist we will return true assuming that it already has been loaded.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool TryLoadSpecificBabelFile(string path)
        {
            // Name used as the cache key; a path ending in Main.babel gives Main.
            var babelFileName = Path.GetFileNameWithoutExtension(path);
            if (string.IsNullOrEmpty(babelFileName))
                return false;
            // Already registered: only its priority is raised, and the file is not read again.
            if (BabelFileNameCache.ContainsKey(babelFileName))
            {
                MoveToFront(babelFileName);
                return true;
            }

            try
            {
                // Load logs and swallows its own read errors. A missing or unreadable path is
                // therefore still registered here as an unavailable dictionary, and the method
                // still returns true.
                var babelDictionaryFile = new BabelDictionaryFile(path);
                babelDictionaryFile.Load();

                BabelFileNameCache.Add(babelFileName, path);
                if (BabelFiles == null)
                    BabelFiles = new List<BabelDictionaryFile>();
                // Inserted at the front, so a specifically loaded file overrides the files found
                // by LoadBabelFiles.
                BabelFiles.Insert(0, babelDictionaryFile);
            }
            catch (Exception ex)
            {
                Logger.Error("Babel", string.Format("Error while loading babel file \"{0}\": {1}", path, ex.Message));
            }
            return true;
        }

        /// <summary>
        /// Reads App.config beside the executing assembly and takes each relative directory in the
        /// privatePath of the first runtime/assemblyBinding/probing element. For each one it adds
        /// that directory and its babel subfolder under baseDir. Example: privatePath "lib;plugins"
        /// adds baseDir/lib, baseDir/lib/babel, baseDir/plugins and baseDir/plugins/babel.
        /// </summary>
        public static void AddProbingPathToBabelSearchDirs(List<string> lookupDirs, string baseDir)
        {
            var codeBase = Assembly.GetExecutingAssembly().Location;
            var configFilePath = Path.Combine(Path.GetDirectoryName(codeBase), "App.config");
            if (!File.Exists(configFilePath))
                return;

            var element = XElement.Load(configFilePath);
            // Only elements in the asm.v1 assembly-binding namespace match, and only the first
            // probing element found is used.
            var result =
                element.Descendants(XName.Get("runtime"))
                    .SelectMany(runtime => runtime.Elements(XName.Get("assemblyBinding", "urn:schemas-microsoft-com:asm.v1")),
                        (runtime, assemblyBinding) => new {runtime, assemblyBinding})
                    .SelectMany(a => a.assemblyBinding.Elements(XName.Get("probing", "urn:schemas-microsoft-com:asm.v1")), (a, probing) => probing)
                    .FirstOrDefault();

            if (result == null)
                return;
            var privatePathAttribute = result.Attribute("privatePath");
            if (privatePathAttribute == null)
                return;
            var probingPaths = privatePathAttribute.Value.Split(';');
            foreach (var probingPath in probingPaths)
            {
                var path = Path.Combine(baseDir, probingPath);
                lookupDirs.Add(path);
                path = Path.Combine(path, "babel");
                lookupDirs.Add(path);
            }
        }

        /// <summary>
        /// Re-reads every registered file from disk in place, keeping their order.
        /// </summary>
        public static void ReloadBabelFiles()
        {
            lock (BabelFilesLock)
            {
                foreach (var babelDictionaryFile in BabelFiles)
                {
                    babelDictionaryFile.Load();
                }  
            }
        }

        public static string[] GetBabelFilePaths()
        {
            lock (BabelFilesLock)
            {
                return BabelFiles.Select(x => x.DictionaryFilePath).ToArray();
            }
        }

        /// <summary>
        /// Follows the same two passes and file order as GetString, but returns the path of the
        /// file that supplied the string. Returns null for an empty key, an unresolved key or an
        /// error; DoNotBabel is not consulted here.
        /// </summary>
        public static string GetBabelFilePathForKey(string key)
        {
            // Read before taking the lock; OverrideCulture, if set, still takes precedence in the
            // first pass.
            var culture = CurrentCulture.ToString();

            lock (BabelFilesLock)
            {
                if (BabelFiles == null)
                    LoadBabelFiles();
                if (string.IsNullOrEmpty(key))
                    return null;
                try
                {
                    foreach (var babelDictionaryFile in BabelFiles)
                    {
                        string localizedString;
                        if (babelDictionaryFile.TryGetString(key, OverrideCulture ?? culture, out localizedString))
                            return babelDictionaryFile.DictionaryFilePath;
                    }

                    if (FallbackCulture != null)
                    {
                        foreach (var babelDictionaryFile in BabelFiles)
                        {
                            string localizedString;
                            if (babelDictionaryFile.TryGetString(key, FallbackCulture.ToString(), out localizedString))
                                return babelDictionaryFile.DictionaryFilePath;
                        }
                    }

                    return null;

                }
                catch (Exception ex)
                {
                    Logger.Error("Babel", string.Format("Error while getting babel file path for key \"{0}\" in babel files: {1}", key, ex.Message));
                    return null;
                }
            }
        }

        /// <summary>
        /// Loads all BABEL files in the same path as the executable into static member "BabelFiles".
        /// Intended to be used in top level application (e.g. FIU, IPI, MP, ... (but not in DLLs)).
        /// </summary>
        public static void LoadBabelFiles(params string[] additionalLookupDirs)
        {
            // Adds to the existing list rather than replacing it, and skips names already in
            // BabelFileNameCache.
            lock (BabelFilesLock)
            {
                // The entry assembly can be null when the runtime is hosted from unmanaged code,
                // hence the fallback to this assembly.
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                var location = assembly.Location;
                var directoryName = Path.GetDirectoryName(location);

                // Tracing is on only when the setting equals "true" ignoring case; any other
                // value, including a missing one, turns it off.
                TraceMissingBabelKeys = "true".Equals(ApplicationSettings.GetAppSetting(ApplicationSettings.AppConfigSettingKeys.TraceMissingBabelKeys), StringComparison.InvariantCultureIgnoreCase);
                if (TraceMissingBabelKeys)
                {
                    var babelTraceDirectory = Path.Combine(FileSystemUtility.CalraLinAppDataFolder, "CALREFEN", "Babel");
                    try
                    {
                        if (!Directory.Exists(babelTraceDirectory))
                            Directory.CreateDirectory(babelTraceDirectory);
                    }
                    catch (Exception createDirectoryException)
                    {
                        Logger.Error("Babel", string.Format("Unable to create directory for missing babel file keys \"{0}\"! Error was: \"{1}\". Tracing will be disabled.", babelTraceDirectory, createDirectoryException));
                        TraceMissingBabelKeys = false;
                    }

                    // Keys recorded in earlier runs are loaded before the change handler is
                    // attached, so they are not written to the file again. Because GetString
                    // checks Contains, it will not add them again either.
                    MissingBabelKeys = new ObservableCollection<string>();
                    // One trace file per application: the entry assembly's file name plus
                    // .babel.missing.
                    MissingBabelKeysFilePath = Path.Combine(babelTraceDirectory, Path.GetFileNameWithoutExtension(assembly.Location) + ".babel.missing");
                    if (File.Exists(MissingBabelKeysFilePath))
                        LoadMissingBabelKeys();

                    MissingBabelKeys.CollectionChanged += OnMissingBabelKeyCollectionChanged;
                }

                // Search order is the additional directories first, then the executable directory,
                // its babel folder, then the App.config probing paths. Combined with the name
                // cache, a file in an earlier directory shadows a same-named file in a later one.
                var lookupDirs = new List<string>
                    {
                        directoryName,
                        Path.Combine(directoryName, "babel")
                    };

                if (additionalLookupDirs != null)
                    lookupDirs.InsertRange(0, additionalLookupDirs);
                AddProbingPathToBabelSearchDirs(lookupDirs, directoryName);

                var babelFilesInSearchDirs = new List<BabelDictionaryFile>();
                try
                {
                    // Empty and nonexistent directories are skipped silently.
                    foreach (var lookupDir in lookupDirs.Where(x => !string.IsNullOrEmpty(x) && Directory.Exists(x)))
                    {
                        Logger.Information("Babel", string.Format("Reading babel files from directory: {0}", lookupDir), false);
                        foreach (var filePath in Directory.EnumerateFiles(lookupDir, "*.babel"))
                        {
                            var babelFileName = Path.GetFileNameWithoutExtension(filePath);
                            if (string.IsNullOrEmpty(babelFileName))
                                continue;
                            if (BabelFileNameCache.ContainsKey(babelFileName))
                                continue;
                            var babelDictionaryFile = new BabelDictionaryFile(filePath);
                            babelDictionaryFile.Load();

                            BabelFileNameCache.Add(babelFileName, filePath);
                            babelFilesInSearchDirs.Add(babelDictionaryFile);
                        }
                    }

                    // Orders only this batch by name with ordinal comparison, so Alpha comes
                    // before Beta and both before alpha. The batch is appended after files already
                    // in the list, so files added earlier by TryLoadSpecificBabelFile keep
                    // priority.
                    babelFilesInSearchDirs.Sort((x,y) => string.CompareOrdinal(x.Name, y.Name));
                    if (BabelFiles == null)
                        BabelFiles = new List<BabelDictionaryFile>();
                    BabelFiles.AddRange(babelFilesInSearchDirs);
                }
                catch (Exception ex)
                {
                    // A failure drops the whole batch found in this call, since AddRange is
                    // reached only when no exception occurs.
                    Logger.Error("Babel", string.Format("Error while loading babel files: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Méthode qui est appelée quand une collection a été modifiée. Sauvegarde les événements.
        /// </summary>
        /// <param name="sender">Instance ayant changé l'état de la collection.</param>
        /// <param name="e">Instance permettant de glaner des informations sur le changement d'état.</param>
        private static void OnMissingBabelKeyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Writes each newly added key to the trace file, opening it for appending on first use
            // and keeping it open. Every line is flushed at once so the file stays current.
            foreach (var missingBabelKey in e.NewItems)
            {
                var missingBabelKeyAsString = missingBabelKey as string;
                if (missingBabelKeyAsString == null)
                    continue;
                // Escaped so that keys holding line breaks or other special characters stay on one
                // line; LoadMissingBabelKeys unescapes them.
                var missingBabelKeyContent = Regex.Escape(missingBabelKeyAsString);
                try
                {
                    if (MissingBabelKeysFile == null)
                        MissingBabelKeysFile = new StreamWriter(MissingBabelKeysFilePath, true, Encoding.Default);

                    Logger.Information("Babel", "Missing babel file key: " + missingBabelKeyContent, false);
                    MissingBabelKeysFile.WriteLine(missingBabelKeyContent);
                    MissingBabelKeysFile.Flush();
                }
                catch (IOException)
                {
                    // An I/O failure turns tracing off and abandons the remaining items of this
                    // change.
                    TraceMissingBabelKeys = false;
                    return;
                }
                catch (Exception)
                {
                    Logger.Error("Babel", string.Format("Failed to add missing babel key {0}", missingBabelKey));
                }
            }
        }

        /// <summary>
        /// Loads the missing babel keys into the missing babel keys set.
        /// </summary>
        private static void LoadMissingBabelKeys()
        {
            // Locks the same collection instance that GetString locks before it adds keys.
            lock (MissingBabelKeys)
            {
                try
                {
                    using (StreamReader missingBabelKeysFile = new StreamReader(MissingBabelKeysFilePath, Encoding.Default))
                    {
                        string missingBabelKey;
                        while ((missingBabelKey = missingBabelKeysFile.ReadLine()) != null)
                        {
                            string translatedMissingBabelKey = Regex.Unescape(missingBabelKey);
                            // A key repeated in the file is added only once.
                            if (!MissingBabelKeys.Contains(translatedMissingBabelKey))
                                MissingBabelKeys.Add(translatedMissingBabelKey);
                        }
                    }
                }
                catch (Exception)
                {
                    Logger.Error(string.Format("Failed to load missing babel keys file {0}!", MissingBabelKeysFilePath));
                }
            }
        }

        #endregion
        #region Instance members and methods

        /// <summary>
        /// When set, replaces the culture passed to GetString and GetBabelFilePathForKey in the
        /// first pass; the fallback pass is unaffected.
        /// </summary>
        public static string OverrideCulture { get; set; }
        /// <summary>
        /// When true, GetString returns every key unchanged without any lookup.
        /// </summary>
        public static bool DoNotBabel { get; set; }

        /// <summary>
        /// Resolves a BABEL key to an string for the current culture (see static member CurrentCulture).
        /// </summary>
        /// <param name="key">Key to resolve.</param>
        /// <returns>corresponding string for the current culture or the key it self if the BABEL key is not found or an error occurs.</returns>
        public static string GetString(string key)
        {
            // Uses the cached CurrentCulture, which may differ from the thread's current culture.
            return GetString(key, CurrentCulture.ToString());
        }

        /// <summary>
        /// Resolves a BABEL key to an string for the current culture (see static member CurrentCulture).
        /// </summary>
        /// <param name="key">Key to resolve.</param>
        /// <param name="culture"></param>
        /// <returns>corresponding string for the current culture or the key it self if the BABEL key is not found or an error occurs.</returns>
        public static string GetString(string key, CultureInfo culture)
        {
            return GetString(key, culture.ToString());
        }

        /// <summary>
        /// Resolves a BABEL key to an string for the current culture (see static member CurrentCulture).
        /// </summary>
        /// <param name="key">Key to resolve.</param>
        /// <param name="culture"></param>
        /// <returns>corresponding string for the current culture or the key it self if the BABEL key is not found or an error occurs.</returns>
        public static string GetString(string key, string culture)
        {
            // Example: with FallbackCulture en-US, a request for de-CH whose row has an empty
            // de-CH cell but text under en-US fails the first pass in every file. The second pass
            // then returns the en-US text.
            lock (BabelFilesLock)
            {
                if (BabelFiles == null)
                    LoadBabelFiles();

                // Checked after loading, so even an empty key or DoNotBabel triggers the first
                // load.
                if (string.IsNullOrEmpty(key) || DoNotBabel)
                    return key;

                try
                {
                    foreach (var babelDictionaryFile in BabelFiles)
                    {
                        string localizedString;
                        if (babelDictionaryFile.TryGetString(key, OverrideCulture ?? culture, out localizedString))
                            return localizedString;
                    }

                    if (FallbackCulture != null)
                    {
                        foreach (var babelDictionaryFile in BabelFiles)
                        {
                            string localizedString;
                            if (babelDictionaryFile.TryGetString(key, FallbackCulture.ToString(), out localizedString))
                                return localizedString;
                        }
                    }

                    // Reached only when neither pass found text. The lock statement is the body of
                    // this if, and the Contains check records each key once.
                    if (TraceMissingBabelKeys)

                        lock (MissingBabelKeys)
                        {
                            if (!MissingBabelKeys.Contains(key))
                                MissingBabelKeys.Add(key);
                        }

                    // For key Save the decorated form is ***Save*, which makes untranslated keys
                    // visible wherever the string is shown.
                    return DecorateReturnedStringIfKeyIsMissing ? "***" + key + "*" : key;
                }
                catch (Exception ex)
                {
                    Logger.Error("Babel", string.Format("Error while getting string for key \"{0}\" in babel files: {1}", key, ex.Message));
                    // An error during lookup yields the key itself.
                    return key;
                }
            }
        }

        #endregion
    }



    /// <summary>
    /// Instances of this class represent a single BABEL dictionary file.
    /// </summary>
    [DebuggerDisplay("Name = {Name}, Path = {DictionaryFilePath}")]
    public class BabelDictionaryFile
    {
        #region Static members and methods

        #endregion

        #region Instance members and methods

        /// <summary>
        /// Maps each key (column 0 of a row) to that row's cells, indexed by the column positions
        /// in Languages; the key itself stays as cell 0.
        /// </summary>
        protected Dictionary<string, List<string>> Dictionary;
        /// <summary>
        /// Maps each header column name, exactly as written and compared case-sensitively, to its
        /// column index, e.g. key to 0, en-US to 1, de-CH to 2.
        /// </summary>
        protected Dictionary<string, int> Languages;
        /// <summary>
        /// Only read by ReturnKey here; while false, missing keys are not recorded per file.
        /// </summary>
        protected bool TraceMissingBabelKeys { get; set; }
        
        protected string MissingBabelBaseDirectory { get; set; }
        /// <summary>
        /// Trace file to keep track of missing BABEL keys occurring in software.
        /// </summary>
        protected string MissingBabelKeysFilePath { get; set; }
        /// <summary>
        /// Stream writer to track all missing BABEL keys.
        /// </summary>
        protected StreamWriter MissingBabelKeysFile { get; set; }
        /// <summary>
        /// Set used to track all missing elements.
        /// </summary>
        protected ObservableCollection<string> MissingBabelKeys { get; set; }

        /// <summary>
        /// Header columns that parsed as cultures, in their normalized name form; key and comment
        /// columns are excluded.
        /// </summary>
        public IEnumerable<string> SupportedCultures { get; protected set; }

        /// <summary>
        /// The separator used to split the lines in the .babel files
        /// </summary>
        public char Separator { get; protected set; }

        /// <summary>
        /// Only sets up empty tables with a tab separator; nothing is read until Load.
        /// </summary>
        public BabelDictionaryFile(string pathToDictionary)
        {
            Dictionary = new Dictionary<string, List<string>>(250); // Try reserving space for 250 keys
            Languages = new Dictionary<string, int>();
            Name = Path.GetFileNameWithoutExtension(pathToDictionary);
            DictionaryFilePath = pathToDictionary;
            SupportedCultures = new List<string>();
            Separator = '\t';
        }

        public string Name { get; protected set; }

        public string DictionaryFilePath { get; protected set; }

        /// <summary>
        /// Set true when Load reads the file to the end. While false, every lookup on this file
        /// misses.
        /// </summary>
        public bool IsAvailable { get; protected set; }

        public string RelativePath { get; protected set; }

        /// <summary>
        /// Loads a BABEL dictionary file from disk.
        /// </summary>
        public void Load()
        {
            // Clears both tables first so that a reload replaces the old content. The lock on the
            // dictionary instance serializes concurrent Load calls on the same file.
            lock (Dictionary)
            {
                Languages.Clear();
                Dictionary.Clear();

                try {
                    using (var babelDictionaryFile = new StreamReader(DictionaryFilePath, Encoding.Default)) {
                        string line;
                        int lineNumber = 0;

                        while ((line = babelDictionaryFile.ReadLine()) != null) {
                            lineNumber++;
                            if (lineNumber == 1) // The first line in a BABEL dictionary defines the supported languages as tab separated list: eg key <TAB> en-US <TAB> de-CH <TAB> es
                                LoadSupportedCultures(line);
                            else if (lineNumber > 1)       // Following lines are tab sepearted lists of BABEL keys with corresponding strings in the supported languages
                                LoadStrings(lineNumber, line);
                        }

                        // Any exception skips this, for example a missing file or a repeated
                        // header column. A file that fails on its first load therefore stays
                        // unavailable.
                        IsAvailable = true;
                    }
                } catch (Exception) {
                    Logger.Error("Babel", string.Format("Failed to load BABEL dictionary {0}!", DictionaryFilePath));
                }
            }
        }

        /// <summary>
        /// Unlike TryGetString, this returns the key for any miss, including a culture missing from
        /// the header. An empty or null cell is returned as is.
        /// </summary>
        public string GetString(string key, string culture) {
            if (!IsAvailable || string.IsNullOrEmpty(culture))
                return key;

            List<string> languageList;
            Dictionary.TryGetValue(key, out languageList);
            if (languageList == null)
                return ReturnKey(key);

            // Returns the key for a culture that is not a header column.
            int idx;
            if (!Languages.TryGetValue(culture, out idx))
                return key;
            return languageList[idx];
        }

        /// <summary>
        /// Succeeds only when the file is available, the key has a row, the culture is a header
        /// column and that cell is non-empty. An empty or null cell counts as missing, so
        /// Babel.GetString moves on to the next file or to the fallback culture.
        /// </summary>
        public bool TryGetString(string key, string culture, out string localizedText)
        {
            localizedText = null;

            if (!IsAvailable || string.IsNullOrEmpty(culture))
                return false;

            List<string> languageList;
            Dictionary.TryGetValue(key, out languageList);
            if (languageList == null)
            {
                // Called only to record the key; its return value is not needed.
                ReturnKey(key);
                return false;
            }

            int idx;
            if (!Languages.TryGetValue(culture, out idx))
                return false;

            localizedText = languageList[idx];
            if (string.IsNullOrEmpty(localizedText))
                return false;

            return true;
        }

        private string ReturnKey(string key) {
            if (TraceMissingBabelKeys && !MissingBabelKeys.Contains(key))
                MissingBabelKeys.Add(key);

            return key;
        }

        /// <summary>
        /// Parses one data row. The line is trimmed before splitting, so trailing empty cells
        /// vanish and are padded back with null, while rows with more cells than header columns are
        /// rejected. Example: with header key, en-US, de-CH, the row Save&lt;TAB&gt;Save&lt;TAB&gt;
        /// gives cells Save, Save, null, so a de-CH lookup falls through.
        /// </summary>
        private void LoadStrings(int lineNumber, string line)
        {
            try
            {
                var trimmedLine = line.Trim();
                var tokensInLine = trimmedLine.Split(Separator).ToList();
                if ((string.IsNullOrWhiteSpace(trimmedLine)))
                    return;

                // Only a line whose very first character is ';' is skipped as a comment.
                if (line.StartsWith(";"))
                    return;


                var strings = new List<string>(tokensInLine.Count);
                if (tokensInLine.Count != Languages.Count)
                {
                    while (tokensInLine.Count < Languages.Count)
                        tokensInLine.Add(null);

                    if (tokensInLine.Count > Languages.Count)
                    {
                        Logger.Error(string.Format(
                            "Unable to parse separated strings from line {0} in babel file {1}, content was: {2}",
                            lineNumber, DictionaryFilePath, line));
                        return;
                    }
                }

                // Regex.Unescape turns escape sequences such as \n or \t in a cell into the real
                // characters. An invalid sequence throws, and the catch below drops the row.
                strings.AddRange(tokensInLine.Select(x => x == null ? null : Regex.Unescape(x)));
                

                // The first row for a key wins; later duplicates are logged and ignored.
                if (Dictionary.ContainsKey(strings[0]))
                {
                    Logger.Information(string.Format("Babel item with key {0} already exists. (Content: {1})", strings[0], line), false);
                    return;
                }

                

                Dictionary.Add(strings[0], strings);
            }
            catch (Exception)
            {
                Logger.Information(
                    string.Format("Unable to parse separated strings from line {0} in babel file {1}, content was: {2}",
                        lineNumber, DictionaryFilePath, line), false);
            }
        }

        /// <summary>
        /// Every header column, including key and comment, gets an index in Languages in column
        /// order. Only the columns that CultureInfo.GetCultureInfo accepts also go into
        /// SupportedCultures. A repeated column name makes Languages.Add throw, which aborts Load.
        /// </summary>
        private void LoadSupportedCultures(string line)
        {
            var cultureStringsOrKeysAndComments = line.Trim().Split(Separator).ToList();
            var supportedCultures = new List<string>();

            var index = 0;
            foreach (var cultureStringsOrKeyAndComment in cultureStringsOrKeysAndComments)
            {
                Languages.Add(cultureStringsOrKeyAndComment, index++);

                try
                {
                    // The key and comment columns are matched case-insensitively here, though
                    // Languages keeps them as written.
                    if ((cultureStringsOrKeyAndComment.ToLower().Equals("key")) || (cultureStringsOrKeyAndComment.ToLower().Equals("comment")))
                        continue;
                    // An unknown culture name throws and is logged. Its column stays in Languages,
                    // so lookups by that exact name still work.
                    var cultureInfo = CultureInfo.GetCultureInfo(cultureStringsOrKeyAndComment);
                    supportedCultures.Add(cultureInfo.ToString());
                }
                catch (Exception ex)
                {
                    Logger.Error("Invalid cultureString for CultureInfo.GetCultureInfo " + ex);
                }
            }

            SupportedCultures = supportedCultures;
        }
        #endregion
    }
}
