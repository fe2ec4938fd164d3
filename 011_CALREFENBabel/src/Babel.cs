/*
 * Keeps a process-wide, lock-guarded list of loaded babel dictionaries and answers key lookups
 * against it. Files are loaded lazily: the first lookup or path query reads every *.babel file
 * from the application directory, its Babel subfolder, any extra directories and App.config
 * probing paths, then sorts them by name. GetString searches the files in list order for the
 * override or requested culture, then again for FallbackCulture, and returns the first non-empty
 * hit. Keys found nowhere can be collected in MissingBabelKeys, whose change handler appends each
 * new key to a .babel.missing file. Reset drops the loaded files so the next lookup reloads them.
 */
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


namespace CALREFEN.Babel
{
	public static class Babel
	{
		/// <summary>
		/// Ordered search list; null means not loaded yet, which makes lookups call LoadBabelFiles
		/// first. Earlier entries win when several files define the same key.
		/// </summary>
		private static List<BabelDictionaryFile> _babelFiles;
		/// <summary>
		/// Maps a file name without extension to its full path; a name already present is skipped
		/// on later scans, so for duplicate names the first directory scanned wins.
		/// </summary>
		private static Dictionary<string, string> _babelFileNameCache = new Dictionary<string, string>();
		/// <summary>
		/// Guards _babelFiles and _babelFileNameCache; the public members that read or change them
		/// take this lock.
		/// </summary>
		private static readonly object _babelFilesLock = new object();

		private static string _missingBabelKeysFilePath;
		/// <summary>
		/// Opened lazily by OnMissingBabelKeyCollectionChanged and then kept open in append mode.
		/// </summary>
		private static StreamWriter _missingBabelKeysFile;
		private static CultureInfo _currentCulture;
		private static bool? _decorateReturnedStringIfKeyIsMissing;

		public static CultureInfo CurrentCulture
		{
			// The culture is read once on first access and cached, so later changes to the
			// thread's current culture are not seen unless a value is assigned here.
			get => _currentCulture ?? (_currentCulture = CultureInfo.CurrentCulture);
			set => _currentCulture = value;
		}

		public static bool DecorateReturnedStringIfKeyIsMissing
		{
			// An unset value counts as false.
			get => _decorateReturnedStringIfKeyIsMissing.HasValue && _decorateReturnedStringIfKeyIsMissing.Value;
			set => _decorateReturnedStringIfKeyIsMissing = value;
		}

		/// <summary>
		/// Second culture tried when no file has a non-empty entry for the requested one; setting
		/// it to null skips that pass.
		/// </summary>
		public static CultureInfo FallbackCulture { get; set; } = CultureInfo.CreateSpecificCulture("en-US");

		/// <summary>
		/// An optional delegate for tracing a version of BabelHelper.LogError(string logText) 
		/// </summary>
		public static Action<string> LogErrorDelegate1 { get; set; }

		/// <summary>
		/// An optional delegate for tracing a version of BabelHelper.LogError(Exception exception) 
		/// </summary>
		public static Action<Exception> LogErrorDelegate2 { get; set; }

		/// <summary>
		/// An optional delegate for tracing a version of BabelHelper.LogInformation(string logText) 
		/// </summary>
		public static Action<string> LogInformationDelegate { get; set; }

		/// <summary>
		/// Keep track of all babel keys that haven't been found in a babel file.
		/// </summary>
		public static ObservableCollection<string> MissingBabelKeys { get; private set; } = new ObservableCollection<string>();

		/// <summary>
		/// When true and a babel file key isn't found, the key name is appended to the end of missingBabelKeysFile as soon as the missing key is detected.
		/// </summary>
		public static bool TraceMissingBabelKeys { get; set; } = false;

		/// <summary>
		/// If <see cref="TraceMissingBabelKeys"/> is enabled, that a path can be specified to logged missing translations.
		/// </summary>
		public static string MissingBabelKeysBasePath { get; set; } = null;

		/// <summary>
		/// Remove all loaded resource files.
		/// </summary>
		public static void Reset()
		{
			// Only the file list, name cache, trace settings, fallback culture and missing-key
			// collection are reset; OverrideCulture, DoNotBabel, Replacements, CurrentCulture, the
			// decoration flag and the log delegates keep their values.
			lock (_babelFilesLock)
			{
				_babelFiles = null;
				_babelFileNameCache = new Dictionary<string, string>();
				TraceMissingBabelKeys = false;
				MissingBabelKeysBasePath = null;
				_missingBabelKeysFilePath = null;
				FallbackCulture = CultureInfo.CreateSpecificCulture("en-US");
				// The handler is detached from the old collection so that it no longer writes to
				// the missing-keys file once the collection is replaced.
				if (MissingBabelKeys != null) MissingBabelKeys.CollectionChanged -= OnMissingBabelKeyCollectionChanged;
				MissingBabelKeys = new ObservableCollection<string>();
			}
		}

		/// <summary>
		/// Gets available cultures (languages) for the specified Babel file
		/// </summary>
		public static CultureInfo[] GetCulturesInBabelFile(string babelFileName)
		{
			lock (_babelFilesLock)
			{
				// Does not trigger loading, so before the first lookup this returns an empty
				// array; the name match here is exact and case-sensitive.
				if (_babelFiles == null) return [];
				var bdf = _babelFiles.Find(x => x.Name == babelFileName);
				if (bdf == null) return [];
				// Culture names come from the file header, with the key and comment columns
				// already left out.
				return bdf.SupportedCultures.Select(CultureInfo.CreateSpecificCulture).ToArray();
			}
		}

		/// <summary>
		/// Moves the specified dictionary to the front of the babel files.
		/// </summary>
		/// <param name="babelFileName">Name of the Babel file (without extension)</param>
		/// <returns>Whether the dictionary was found and moved</returns>
		public static bool MoveToFront(string babelFileName)
		{
			lock (_babelFilesLock)
			{
				if (_babelFiles == null) return false;
				// Comparison ignores case, so "Common" matches a file named common.babel.
				var bdf = _babelFiles.Find(x => string.Equals(x.Name, babelFileName, StringComparison.OrdinalIgnoreCase));
				if (bdf == null) return false;
				// Moving the file to index 0 makes it win lookups for keys that several files
				// define.
				_babelFiles.Remove(bdf);
				_babelFiles.Insert(0, bdf);
				return true;
			}
		}

		public static bool TryLoadSpecificBabelFile(string path)
		{
			lock (_babelFilesLock)
			{
				// Loading first fills the name cache, so a file already found in the search
				// directories is only moved to the front below rather than read twice.
				if (_babelFiles == null) LoadBabelFiles();
				var fileName = Path.GetFileNameWithoutExtension(path);
				if (string.IsNullOrEmpty(fileName)) return false;
				// The check uses the file name alone: a different path with the same name counts
				// as already loaded.
				if (_babelFileNameCache.ContainsKey(fileName))
				{
					MoveToFront(fileName);
					return true;
				}

				try
				{
					var bdf = new BabelDictionaryFile(path);
					// Load catches its own read errors, so an unreadable file is still added here
					// with IsAvailable false and never matches a lookup.
					bdf.Load(Replacements);
					_babelFileNameCache.Add(fileName, path);
					if (_babelFiles == null) _babelFiles = [];

					// Inserted at the front for priority, but a later LoadBabelFiles sorts the
					// whole list by name again.
					_babelFiles.Insert(0, bdf);
				}
				catch (Exception ex)
				{
					LogErrorDelegate1?.Invoke(string.Format(CultureInfo.InvariantCulture, "Error while loading babel file \"{0}\": {1}", path,
							ex.Message));
				}
				return true;
			}
		}

		public static void ReloadBabelFiles()
		{
			lock (_babelFilesLock)
			{
				// Re-reads each already known file with the current Replacements; new files in the
				// search directories are not picked up.
				if (_babelFiles != null)
					foreach (var bdf in _babelFiles)
						bdf.Load(Replacements);
			}
		}

		public static string[] GetBabelFilePaths()
		{
			lock (_babelFilesLock)
			{
				return _babelFiles?.Select(x => x.DictionaryFilePath).ToArray() ?? [];
			}
		}

		/// <summary>
		/// Get the path of a Babel file containing the specified key
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public static string GetBabelFilePathForKey(string key)
		{
			// Read outside the lock; when OverrideCulture is set it takes this culture's place in
			// the first pass.
			var baseCulture = CurrentCulture.ToString();
			lock (_babelFilesLock)
			{
				if (_babelFiles == null) LoadBabelFiles();
				if (string.IsNullOrEmpty(key)) return null;
				try
				{
					// Same two-pass order as GetString, but returns the path of the matching file
					// and adds nothing to MissingBabelKeys.
					foreach (var babelFile in _babelFiles)
						if (babelFile.TryGetString(key, OverrideCulture ?? baseCulture, out _))
						{
							return babelFile.DictionaryFilePath;
						}

					if (FallbackCulture != null)
						foreach (var babelFile in _babelFiles)
							if (babelFile.TryGetString(key, FallbackCulture.ToString(), out _))
							{
								return babelFile.DictionaryFilePath;
							}
					return null; // Key not found in babel files
				}
				catch (Exception ex)
				{
					LogErrorDelegate1?.Invoke("Error while getting babel file path for key \"" + key + "\" in babel files: " +
																		ex.Message);
					return null;
				}
			}
		}

		public static void LoadBabelFiles(params string[] additionalLookupDirs)
		{
			lock (_babelFilesLock)
			{
				var entryAssembly = Assembly.GetEntryAssembly();
				var executingAssembly = Assembly.GetExecutingAssembly();
				// When the entry assembly's full name contains the test-runner name checked here,
				// this library's own assembly is used instead, so files are found next to it.
				var assembly = entryAssembly != null && entryAssembly.FullName.Contains("ReSharperTestRunner")
					? executingAssembly : entryAssembly ?? executingAssembly;
#pragma warning disable IL3000 // 'Assembly.Location' always returns an empty string for assemblies embedded in a single-file app.
				var directoryName = Path.GetDirectoryName(assembly.Location);
#pragma warning restore IL3000 // 'Assembly.Location' always returns an empty string for assemblies embedded in a single-file app.

				if (TraceMissingBabelKeys)
				{
					// A null or unusable base path ends in the catch below, which turns tracing
					// off; the file is named after the chosen assembly, e.g. App.exe gives
					// App.babel.missing.
					var missingBabelKeysPath = MissingBabelKeysBasePath;
					try
					{
						if (!Directory.Exists(missingBabelKeysPath)) Directory.CreateDirectory(missingBabelKeysPath);
						_missingBabelKeysFilePath = Path.Combine(missingBabelKeysPath,
							Path.GetFileNameWithoutExtension(assembly.Location) + ".babel.missing");
					}
					catch (Exception ex)
					{
						LogErrorDelegate1?.Invoke(string.Format(CultureInfo.InvariantCulture,
							"Unable to create directory for missing babel file keys \"{0}\"! Error was: \"{1}\". Tracing will be disabled.",
							missingBabelKeysPath, ex));
						TraceMissingBabelKeys = false;
					}

					// A fresh collection is seeded from the existing file, so keys recorded in
					// earlier runs pass GetString's Contains check and are not appended again.
					MissingBabelKeys = [];
					if (File.Exists(_missingBabelKeysFilePath)) LoadMissingBabelKeys();

					// Attaching the handler only after seeding keeps the keys read from the file
					// from being written back; removing it first prevents a double subscription.
					MissingBabelKeys.CollectionChanged -= OnMissingBabelKeyCollectionChanged;
					MissingBabelKeys.CollectionChanged += OnMissingBabelKeyCollectionChanged;
				}

				// Search order is the application directory, its Babel subfolder, caller-supplied
				// directories, then App.config probing paths; the first file seen for a name wins.
				var babelFileLocations = new List<string> { directoryName, Path.Combine(directoryName, "Babel") };
				if (additionalLookupDirs != null) babelFileLocations.AddRange(additionalLookupDirs);
				AddProbingPathToBabelSearchDirs(babelFileLocations, directoryName);

				// Existing entries are kept, so files added through TryLoadSpecificBabelFile
				// survive a later load.
				var babelFiles = _babelFiles ?? [];

				try
				{
					foreach (var dir in babelFileLocations.Where(x => !string.IsNullOrEmpty(x) && Directory.Exists(x)))
					{
						LogInformationDelegate?.Invoke(string.Format(CultureInfo.InvariantCulture, "Reading babel files from directory: {0}", dir));
						foreach (var file in Directory.EnumerateFiles(dir, "*.babel"))
						{
							var fileName = Path.GetFileNameWithoutExtension(file);
							if (!string.IsNullOrEmpty(fileName) && !_babelFileNameCache.ContainsKey(fileName))
							{
								var bdf = new BabelDictionaryFile(file);
								bdf.Load(Replacements);
								_babelFileNameCache.Add(fileName, file);
								babelFiles.Add(bdf);
							}
						}
					}
					// Ordinal sort by name fixes lookup priority, e.g. "App" is searched before
					// "Core".
					babelFiles.Sort((x, y) => string.CompareOrdinal(x.Name, y.Name));
				}
				catch (Exception ex)
				{
					// An error stops the scan, but the files loaded up to that point are still
					// stored below.
					LogErrorDelegate1?.Invoke(string.Format(CultureInfo.InvariantCulture, "Error while loading babel files: {0}",
						ex.Message));
				}

				_babelFiles = babelFiles;
			}
		}



		private static void LoadMissingBabelKeys()
		{
			lock (MissingBabelKeys)
			{
				try
				{
					// Each line holds one key escaped by the change handler; Unescape reverses
					// that, and duplicates in the file are dropped.
					using var sr = new StreamReader(_missingBabelKeysFilePath, Encoding.Default);
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						var word = Regex.Unescape(line);
						if (!MissingBabelKeys.Contains(word)) MissingBabelKeys.Add(word);
					}
					return;
				}
				catch (Exception)
				{
					LogErrorDelegate1?.Invoke(string.Format(CultureInfo.InvariantCulture,
						"Failed to load missing babel keys file {0}!", _missingBabelKeysFilePath));
				}
			}
		}

		private static void OnMissingBabelKeyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only additions are written; removals and clears carry no NewItems.
			if (e.NewItems == null) return;
			foreach (var newItem in e.NewItems)
			{
				var s = newItem as string;
				if (s == null) continue;
				// Escaping keeps a key that contains a line break on a single line of the file,
				// e.g. "a" + newline + "b" is written as a\nb.
				var word = Regex.Escape(s);
				try
				{
					if (_missingBabelKeysFilePath != null)
					{
						// Opened once for append with no sharing and flushed after every key, so
						// each key reaches the file as soon as it is detected.
						_missingBabelKeysFile ??=
								new StreamWriter(File.Open(_missingBabelKeysFilePath, FileMode.Append, FileAccess.Write, FileShare.None),
									Encoding.Default, 1024, false);
						LogInformationDelegate?.Invoke("Missing babel file key: " + word);
						_missingBabelKeysFile.WriteLine(word);
						_missingBabelKeysFile.Flush();
					}
				}
				catch (IOException)
				{
					// An I/O failure turns tracing off and leaves the remaining new keys of this
					// change unwritten.
					TraceMissingBabelKeys = false;
					return;
				}
				catch (Exception)
				{
					LogErrorDelegate1?.Invoke(string.Format(CultureInfo.InvariantCulture, "Failed to add missing babel key {0}",
						newItem));
				}
			}
		}

		/// <summary>
		/// Create a local string.
		/// </summary>
		public static string GetString(string key)
		{
			// Uses the culture name, e.g. "de-DE", which must match a header column in a babel
			// file exactly.
			return GetString(key, CurrentCulture.ToString());
		}

		/// <summary>
		/// Create a local string.
		/// </summary>
		public static string GetString(string key, CultureInfo culture)
		{
			return GetString(key, (culture ?? throw new ArgumentNullException("culture")).ToString());
		}

		/// <summary>
		/// Get or set temporary override language.
		/// </summary>
		public static string OverrideCulture { get; set; }

		/// <summary>
		/// If set to true babel does not try to get localized strings but returns key unmodified
		/// </summary>
		public static bool DoNotBabel { get; set; } = false;

		/// <summary>
		/// Contains a list of strings to search for in a Babel data-loaded string and their replacements.
		/// </summary>
		public static BabelReplacement[] Replacements { get; set; } = null;

		/// <summary>
		/// Get the localized string.
		/// </summary>
		public static string GetString(string key, string culture)
		{
			// For example, with culture fr-FR and no French cell in any file, the first non-empty
			// en-US cell is returned.
			lock (_babelFilesLock)
			{
				if (_babelFiles == null) LoadBabelFiles();
				// Loading happens before the DoNotBabel check, so the files are read even when
				// translation is switched off.
				if (string.IsNullOrEmpty(key) || DoNotBabel) return key;
				try
				{
					foreach (var babelFile in _babelFiles)
						if (babelFile.TryGetString(key, OverrideCulture ?? culture, out var localizedString))
						{
							return localizedString;
						}

					if (FallbackCulture != null)
						foreach (var babelFile in _babelFiles)
							if (babelFile.TryGetString(key, FallbackCulture.ToString(), out var fallbackLocalizedString))
							{
								return fallbackLocalizedString;
							}
					// Only keys missed in both passes are recorded, each once; the change handler
					// then appends them to the missing-keys file.
					if (TraceMissingBabelKeys)
					{
						lock (MissingBabelKeys)
						{
							if (!MissingBabelKeys.Contains(key)) MissingBabelKeys.Add(key);
						}
					}
					// With decoration on, a missing key "Save" comes back as "***Save*"; the error
					// path below returns the plain key.
					return (DecorateReturnedStringIfKeyIsMissing) ? "***" + key + "*": key; // Key not found in babel files
				}
				catch (Exception ex)
				{
					LogErrorDelegate1?.Invoke(string.Format(CultureInfo.InvariantCulture,
						"Error while getting string for key \"{0}\" in babel files: {1}", key, ex.Message));
					return key;
				}
			}
		}

		/// <summary>
		/// Reads the App.config beside this library, not the entry assembly, and adds each
		/// privatePath folder under baseDir plus its babel subfolder, e.g.
		/// privatePath="lib;plugins" adds lib, lib\babel, plugins and plugins\babel.
		/// </summary>
		private static void AddProbingPathToBabelSearchDirs(IList<string> lookupDirs, string baseDir)
		{
			var appConfigFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "App.config");
			if (!File.Exists(appConfigFile)) return;

			var xDoc = XElement.Load(appConfigFile);
			// Only the first probing element found inside runtime/assemblyBinding is used.
			var probingSetting = xDoc.Descendants("runtime")
				.SelectMany(runtime => runtime.Elements(XName.Get("assemblyBinding", "urn:schemas-microsoft-com:asm.v1")),
					(runtime, assemblyBinding) => new { runtime, assemblyBinding })
				.SelectMany(e => e.assemblyBinding.Elements(XName.Get("probing", "urn:schemas-microsoft-com:asm.v1")),
					(e, probing) => probing).FirstOrDefault();

			if (probingSetting == null) return;
			var pathsAttributes = probingSetting.Attribute("privatePath");
			if (pathsAttributes == null) return;
			foreach (var pp in pathsAttributes.Value.Split(';'))
			{
				var fullpath = Path.Combine(baseDir, pp);
				lookupDirs.Add(fullpath);
				fullpath = Path.Combine(fullpath, "babel");
				lookupDirs.Add(fullpath);
			}
		}

		[Conditional("DEBUG")]
		public static void Test() // development only
		{
		}

		internal static object FormatArgumentPlaceholder(string formatString) => 42;
		/// <summary>
		/// Maps each format placeholder's index to its full text: "{0:N2} of {1}" gives 0 →
		/// "{0:N2}" and 1 → "{1}"; a repeated index keeps the last match.
		/// </summary>
		internal static Dictionary<int, string> GetFormatIndices(string str)
		{
			var res = new Dictionary<int, string>();
			foreach (Match match in Regex.Matches(str, @"\{\d+[^\{\}]*\}"))
			{
				var i = int.Parse(new string(match.Value.Skip(1).TakeWhile(char.IsDigit).ToArray()), CultureInfo.InvariantCulture);
				res[i] = match.Value;
			}

			return res;
		}
	}
}
