/*
 * Manages a local repository of support requests, each a folder keyed by a Guid that holds an
 * info.json record plus captured configuration, application data, logs and window snapshots. Every
 * request is kept twice under RepositoryFolder: an untouched copy in Initial/{id} and a working
 * copy in Current/{id}. Import, Copy and RestoreInitial fill these folders, and every other
 * operation reads or changes the Current copy. Metadata changes follow the same read, append
 * history, write cycle through ReadInfo, AddInfoHistoryEntry and WriteInfo. Requests can be run,
 * or their configuration edited, with the current executable or with a version unpacked into the
 * Bin cache from BinaryArchiveFolder.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Interfaces;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit.Storage;
using CALREFEN.UI.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;

namespace CALREFEN.UI.WPF.Base
{
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Subclasses supply the file extension, dialog filters, log base name and the repository and
    /// archive folders; everything else derives its paths from RepositoryFolder.
    /// </summary>
    public abstract class SupportRequestManagerBase
    {
        /// <summary>
        /// Stands for the running executable rather than a cached version, and is recognised by
        /// reference in GetOmcPath and Run. It is always flagged as cached, so it never needs
        /// DownloadBinaryToCache.
        /// </summary>
        public static readonly BinaryInfo ThisBinary = new((LazyLocalizationString)"SupportRequestManager_ThisBinary_Name".ToLocalizableText(), new BinaryVersion(0, 0, 0, ""), true);

        /// <summary>
        /// This and the following names are paths relative to a single request folder, except
        /// AutoEnvironmentDataFilePath, which sits directly in RepositoryFolder.
        /// </summary>
        public const string InfoFilePath = "info.json";

        public const string AppDataFolderPath = "AppData";

        /// <summary>
        /// Takes a zero-based window index, so the first snapshot is "Snapshot_Window_0.png".
        /// </summary>
        public const string WindowSnapshotFilePathFormat = "Snapshot_Window_{0}.png";

        public const string IssueUrlAppSettingsKey = "IssueUrl";

        public const string EventLogFilePath = "RecentEvents.txt";

        public const string AutoEnvironmentDataFilePath = "AutoEnvironment.txt";

        public static string AppConfigFilePath => Path.Combine("AppConfig", "ApplicationConfiguration.oscx");

        public static string AppSimConfigFilePath => Path.Combine("AppConfig", "ApplicationSimConfiguration.oscx");

        public static string LogsFolderPath => Path.Combine(AppDataFolderPath, "Logs");

        /// <summary>
        /// Holds UI state that outlives a single call: the last import and export directories and
        /// the request selected by Import or Copy.
        /// </summary>
        public SupportRequestManagerState State { get; set; } = new();

        public abstract string FileExtension { get; }

        public abstract string ImportFileFilter { get; }

        public abstract string ExportFileFilter { get; }

        public abstract string LogFileBasename { get; }

        public abstract string RepositoryFolder { get; set; }

        public abstract string BinaryArchiveFolder { get; set; }

        /// <summary>
        /// Probes eight candidate locations for the console executable and returns the first that
        /// exists, throwing FileNotFoundException if none does. For ThisBinary the search starts at
        /// the entry assembly's folder. For any other binary it starts at Bin/{version}; for
        /// example, with version 1.2.3 the first probe is RepositoryFolder/Bin/1.2.3/GalmeDor.exe,
        /// followed by its parent folder and several nested subfolders.
        /// </summary>
        public string GetOmcPath(BinaryInfo binary = null)
        {
            binary = binary ?? ThisBinary;
            // An uncached binary has no folder under Bin yet, so the probing below would find
            // nothing; callers must run DownloadBinaryToCache first.
            if (!binary.Cached)
            {
                throw new InvalidOperationException("Binary must be downloaded to cache first.");
            }

            var rootFolder = binary == ThisBinary ? Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location) : Path.Combine(BinaryCacheFolder, binary.Version.ToString());
            return new[]
                {
                    Path.Combine(rootFolder, "GalmeDor.exe"),
                    Path.Combine(rootFolder, "..", "GalmeDor.exe"),
                    Path.Combine(rootFolder, "CALREFEN", "GalmeDor.exe"),
                    Path.Combine(rootFolder, "..", "CALREFEN", "GalmeDor.exe"),
                    Path.Combine(rootFolder, "CALREFEN", "ManagementConsole", "GalmeDor.exe"),
                    Path.Combine(rootFolder, "..", "CALREFEN", "ManagementConsole", "GalmeDor.exe"),
                    Path.Combine(rootFolder, "OMC", "GalmeDor.exe"),
                    Path.Combine(rootFolder, "..", "OMC", "GalmeDor.exe")
                }.FirstOrDefault(CalrefenFile.Exists)
                ?? throw new FileNotFoundException("GalmeDor.exe");
        }

        public virtual AnnotatedValue[] CommonCommandLineArguments => null;

        public string InitialRequestFolder => Path.Combine(RepositoryFolder, "Initial");

        public string CurrentRequestFolder => Path.Combine(RepositoryFolder, "Current");

        public string BinaryCacheFolder => Path.Combine(RepositoryFolder, "Bin");

        /// <summary>
        /// Returns an empty array when the Current folder does not exist yet, for example before
        /// the first import.
        /// </summary>
        public IList<SupportRequestInfoData> ReadCurrentInfos()
        {
            if (!Directory.Exists(CurrentRequestFolder))
            {
                return Array.Empty<SupportRequestInfoData>();
            }

            var result = new List<SupportRequestInfoData>();
            foreach (var folder in Directory.GetDirectories(CurrentRequestFolder))
            {
                // Subfolders that have no info.json or an unreadable one are skipped silently, so
                // a half-written request never appears in the list.
                if (TryReadInfo(folder, out var infoData))
                {
                    result.Add(infoData);
                }
            }

            return result;
        }

        public string AutoEnvironmentFilePath => Path.Combine(RepositoryFolder, AutoEnvironmentDataFilePath);

        /// <summary>
        /// Returns the stored id only when three checks pass: the file exists, its text parses as a
        /// Guid, and a readable request with that id is still in Current. A stale id gives null,
        /// but the file stays in place.
        /// </summary>
        public Guid? GetAutoEnvironment()
        {
            if (!CalrefenFile.Exists(AutoEnvironmentFilePath) || !Guid.TryParse(CalrefenFile.ReadAllText(AutoEnvironmentFilePath), out var requestId) || !TryReadInfo(Path.Combine(CurrentRequestFolder, requestId.ToString()), out _))
            {
                return null;
            }

            return requestId;
        }

        /// <summary>
        /// Passing null clears the setting by deleting the file; any other value overwrites the
        /// file's text with the Guid.
        /// </summary>
        public void SetAutoEnvironment(Guid? requestId)
        {
            if (requestId == null)
            {
                if (CalrefenFile.Exists(AutoEnvironmentFilePath))
                {
                    CalrefenFile.Delete(AutoEnvironmentFilePath);
                }

                return;
            }

            CalrefenFile.WriteAllText(AutoEnvironmentFilePath, requestId.ToString());
        }

        /// <summary>
        /// Throws if does not exist.
        /// </summary>
        public string GetApplicationConfigurationFilePath(Guid requestId)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var info = ReadInfo(folder);
            // Picks the simulation configuration when the request's RunConfig asks for it,
            // otherwise the normal one; Run, EditConfig and GetCommandLineArguments all resolve
            // the file through this method.
            return Path.Combine(folder, info.RunConfig.UseSimConfig ? AppSimConfigFilePath : AppConfigFilePath);
        }

        public string GetAppDataFolderPath(Guid requestId) => Path.Combine(Path.Combine(CurrentRequestFolder, requestId.ToString()), AppDataFolderPath);

        /// <summary>
        /// Accepts either a plain .zip, which is first rebuilt into the request layout, or an
        /// export produced by Export. Only info.json is extracted at first, to learn the id.
        /// Initial/{id} and Current/{id} are each created only when absent, so importing the same
        /// request again leaves existing folders, including local edits, untouched. The returned
        /// record and the selected id point at the imported request.
        /// </summary>
        public SupportRequestInfoData Import(string path)
        {
            var rawPath = path;
            try
            {
                // The plain-zip path builds an info.json from the archive itself: the zip comment
                // becomes the user comment and the file's creation time becomes the timestamp. It
                // then moves the configuration and product files into the folders the rest of this
                // class expects, and repacks the result into a temp file that replaces path.
                if (Path.GetExtension(path) == ".zip")
                {
                    var tempFolder = FileSystemUtility.CreateTempDirectory("");
                    try
                    {
                        ZipUtility.ExtractZipFile(path, tempFolder);
                        var comment = ZipUtility.GetZipFileComment(path);
                        var applicationInfoPath = Path.Combine(tempFolder, "ApplicationInfo.txt");
                        // The version is the text after the last colon, trimmed; for example
                        // "Version: 4.1.0" gives "4.1.0". A missing file gives "Unknown", and text
                        // with no colon is used whole.
                        var applicationInfo = CalrefenFile.Exists(applicationInfoPath) ? CalrefenFile.ReadAllText(applicationInfoPath) : "Unknown";
                        if (CalrefenFile.Exists(applicationInfoPath))
                        {
                            CalrefenFile.Delete(applicationInfoPath);
                        }

                        WriteInfo(new()
                        {
                            ApplicationVersion = applicationInfo.Split(':').Last().Trim(),
                            UserComment = comment,
                            Timestamp = CalrefenFile.GetCreationTimeUtc(path)
                        }, tempFolder);
                        Directory.CreateDirectory(Path.Combine(tempFolder, "AppConfig"));
                        // ApplicationConfiguration.oscx must be at the archive root; the
                        // configuration path helpers look only inside AppConfig.
                        CalrefenFile.Move(Path.Combine(tempFolder, "ApplicationConfiguration.oscx"), Path.Combine(tempFolder, AppConfigFilePath));
                        var productsFolder = Path.Combine(tempFolder, AppDataFolderPath, "Products");
                        Directory.CreateDirectory(productsFolder);
                        var opdxPaths = Directory.GetFileSystemEntries(tempFolder, "*.opdx");
                        var opdcPaths = Directory.GetFileSystemEntries(tempFolder, "*.opdc");
                        opdxPaths.Concat(opdcPaths).ForEach(x => CalrefenFile.Move(x, Path.Combine(productsFolder, Path.GetFileName(x) ?? throw new InvalidOperationException())));
                        path = Path.GetTempFileName();
                        ZipUtility.CreateZipFileFromDirectory(path, tempFolder, false, CompressionLevel.Optimal);
                    }
                    finally
                    {
                        Directory.Delete(tempFolder, true);
                    }
                }

                var extractedFolderPath = FileSystemUtility.CreateTempDirectory("");
                try
                {
                    // Export writes an LZMA-compressed zip, so anything that is not already a zip
                    // is decompressed to a temp file first, and path is pointed at that file.
                    if (!ZipUtility.IsZipFile(path))
                    {
                        var tempFile = FileSystemUtility.GetTempFileName();
                        LzmaUtility.DecompressFile(path, tempFile);
                        path = tempFile;
                    }

                    ZipUtility.ExtractFirstMatchInZipFile(path, extractedFolderPath, InfoFilePath);
                    var infoData = ReadInfo(extractedFolderPath);
                    // Export clears RequestName, so an exported request takes its name from the
                    // file it was saved as, e.g. "Crash42.xyz" becomes "Crash42".
                    if (string.IsNullOrEmpty(infoData.RequestName))
                    {
                        infoData.RequestName = Path.GetFileNameWithoutExtension(rawPath);
                        AddInfoHistoryEntry(infoData, $"Changed request name to '{infoData.RequestName}'");
                    }

                    if (infoData.Id == Guid.Empty)
                    {
                        // Hashing the name gives the same id on every import of the same unnamed,
                        // id-less file, so the existence checks below detect the repeat instead of
                        // creating a duplicate.
                        infoData.Id = infoData.RequestName.ToGuidHash();
                        AddInfoHistoryEntry(infoData, $"Changed id to '{infoData.Id}'");
                    }

                    AddInfoHistoryEntry(infoData, $"Imported from '{rawPath}'");

                    var initialFolder = Path.Combine(InitialRequestFolder, infoData.Id.ToString());
                    if (!Directory.Exists(initialFolder))
                    {
                        ZipUtility.ExtractZipFile(path, initialFolder);
                        // The freshly extracted info.json still lacks the name, id and history
                        // changes made above, so it is rewritten here.
                        WriteInfo(infoData, initialFolder);
                        if (CalrefenFile.Exists(Path.Combine(initialFolder, "Authentication.xml")))
                        {
                            // Authentication files stored at the archive root are moved into the
                            // request's AppData folder.
                            CalrefenFile.Move(Path.Combine(initialFolder, "Authentication.xml"), Path.Combine(initialFolder, AppDataFolderPath, "Authentication.xml"));
                        }

                        if (CalrefenFile.Exists(Path.Combine(initialFolder, "Authentication_v2.xml")))
                        {
                            CalrefenFile.Move(Path.Combine(initialFolder, "Authentication_v2.xml"), Path.Combine(initialFolder, AppDataFolderPath, "Authentication_v2.xml"));
                        }
                    }

                    var currentFolder = Path.Combine(CurrentRequestFolder, infoData.Id.ToString());
                    if (!Directory.Exists(currentFolder))
                    {
                        FileSystemUtility.CopyDirectory(initialFolder, currentFolder, true, true);
                    }

                    State.ImportPath = Path.GetDirectoryName(rawPath);

                    State.SelectedRequestId = infoData.Id;
                    return infoData;
                }
                finally
                {
                    Directory.Delete(extractedFolderPath, true);
                }
            }
            finally
            {
                // Deletes whichever temp archive path was last pointed at, either the repacked zip
                // or the LZMA output; the caller's own file is never deleted.
                if (path != rawPath && CalrefenFile.Exists(path))
                {
                    CalrefenFile.Delete(path);
                }
            }
        }

        /// <summary>
        /// Works on a temp copy of Current/{id}, so the stored request keeps its id, name and
        /// history. The exported record gets a fresh id and timestamp and no name. The files are
        /// zipped without compression and then LZMA-compressed as a whole into targetPath.
        /// </summary>
        public void Export(Guid requestId, string targetPath)
        {
            var tempFolder = FileSystemUtility.CreateTempDirectory("");
            var tempFile = FileSystemUtility.GetTempFileName();
            try
            {
                var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
                FileSystemUtility.CopyDirectory(folder, tempFolder, true, true);
                var infoData = ReadInfo(tempFolder);
                infoData.Id = Guid.NewGuid();
                infoData.Timestamp = CalrefenDateTime.UtcNow;
                infoData.RequestName = null;
                AddInfoHistoryEntry(infoData, $"Exported to '{targetPath}' with new id '{infoData.Id}'");
                WriteInfo(infoData, tempFolder);
                ZipUtility.CreateZipFileFromDirectory(tempFile, tempFolder, false, CompressionLevel.NoCompression);
                LzmaUtility.CompressFile(tempFile, targetPath);
                State.ExportPath = Path.GetDirectoryName(targetPath);
            }
            finally
            {
                Directory.Delete(tempFolder, true);
                if (CalrefenFile.Exists(tempFile))
                {
                    CalrefenFile.Delete(tempFile);
                }
            }
        }

        /// <summary>
        /// Copies the source's Current folder, not its Initial folder, into a new Initial folder,
        /// so the copy starts from the source's edited state. The new request gets its own Guid and
        /// name and is then duplicated into Current and selected.
        /// </summary>
        public SupportRequestInfoData Copy(Guid requestId, string newName)
        {
            var fromFolder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var initialRequestId = Guid.NewGuid();
            var initialFolder = Path.Combine(InitialRequestFolder, initialRequestId.ToString());
            FileSystemUtility.CopyDirectory(fromFolder, initialFolder, true, true);
            var infoData = ReadInfo(initialFolder);
            infoData.Id = initialRequestId;
            infoData.Timestamp = CalrefenDateTime.UtcNow;
            infoData.RequestName = newName;
            AddInfoHistoryEntry(infoData, $"Copied with new name '{newName}' and new id '{initialRequestId}'");
            WriteInfo(infoData, initialFolder);
            var currentFolder = Path.Combine(CurrentRequestFolder, initialRequestId.ToString());
            FileSystemUtility.CopyDirectory(initialFolder, currentFolder, true, true);
            State.SelectedRequestId = infoData.Id;
            return infoData;
        }

        /// <summary>
        /// Clears the auto-environment setting first if it points at this request, so
        /// GetAutoEnvironment does not keep a reference to a deleted folder. Either folder may
        /// already be missing.
        /// </summary>
        public void Delete(Guid requestId)
        {
            if (GetAutoEnvironment() == requestId)
            {
                SetAutoEnvironment(null);
            }

            var initialFolder = Path.Combine(InitialRequestFolder, requestId.ToString());
            if (Directory.Exists(initialFolder))
            {
                Directory.Delete(initialFolder, true);
            }

            var currentFolder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            if (Directory.Exists(currentFolder))
            {
                Directory.Delete(currentFolder, true);
            }
        }

        /// <summary>
        /// The working copy is removed before copying Initial back, so files added since import do
        /// not survive. With no Initial folder the request is simply left without a Current folder.
        /// </summary>
        public void RestoreInitial(Guid requestId)
        {
            var currentFolder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            if (Directory.Exists(currentFolder))
            {
                Directory.Delete(currentFolder, true);
            }

            var initialFolder = Path.Combine(InitialRequestFolder, requestId.ToString());
            if (Directory.Exists(initialFolder))
            {
                FileSystemUtility.CopyDirectory(initialFolder, currentFolder, true, true);
            }
        }

        public void SetRequestName(Guid requestId, string newName)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            infoData.RequestName = newName;
            AddInfoHistoryEntry(infoData, $"Changed request name to '{infoData.RequestName}'");
            WriteInfo(infoData, folder);
        }

        public void SetUserComment(Guid requestId, string newComment)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            // Surrounding whitespace is trimmed, and a null, empty or whitespace-only comment is
            // stored as null.
            infoData.UserComment = string.IsNullOrEmpty(newComment?.Trim()) ? null : newComment.Trim();
            AddInfoHistoryEntry(infoData, $"Changed user comment to '{infoData.UserComment}'");
            WriteInfo(infoData, folder);
        }

        public void SetTags(Guid requestId, IList<string> newTags)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            infoData.Tags = newTags;
            // string.Join requires a non-null list, so newTags must not be null here even though
            // ReadInfo would default it on the next read.
            AddInfoHistoryEntry(infoData, $"Changed tags to '{string.Join(",", infoData.Tags)}'");
            WriteInfo(infoData, folder);
        }

        public void SetSapNumber(Guid requestId, string newSapNumber)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            infoData.SapNumber = newSapNumber;
            AddInfoHistoryEntry(infoData, $"Changed SAP# to '{infoData.SapNumber}'");
            WriteInfo(infoData, folder);
        }

        public void SetIssueNumber(Guid requestId, string newIssueNumber)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            infoData.IssueNumber = newIssueNumber;
            AddInfoHistoryEntry(infoData, $"Changed issue# to '{infoData.IssueNumber}'");
            WriteInfo(infoData, folder);
        }

        public void SetRunConfig(Guid requestId, SupportRequestRunConfigurationData runConfig)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            infoData.RunConfig = runConfig;
            AddInfoHistoryEntry(infoData, $"Changed run config to '{infoData.RunConfig}'");
            WriteInfo(infoData, folder);
        }

        public bool HasSimConfig(Guid requestId) => CalrefenFile.Exists(Path.Combine(Path.Combine(CurrentRequestFolder, requestId.ToString()), AppSimConfigFilePath));

        /// <summary>
        /// Starts the console tool to convert the normal configuration into the simulation
        /// configuration file inside the request folder and returns the process without waiting for
        /// it. Standard error is redirected, which requires UseShellExecute false, so the caller
        /// can read the tool's error output.
        /// </summary>
        public Process CreateSimConfig(Guid requestId, BinaryInfo binary = null)
        {
            binary = binary ?? ThisBinary;
            if (!binary.Cached)
            {
                throw new InvalidOperationException("Binary must be downloaded to cache first.");
            }

            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            AddInfoHistoryEntry(infoData, "Creating sim config");
            WriteInfo(infoData, folder);

            var path = GetOmcPath(binary);
            // Both paths are quoted so that folder names containing spaces stay single arguments.
            var arguments = string.Join(" ", new[] { "-convertToSimulation", $"\"{Path.Combine(folder, AppConfigFilePath)}\"", $"\"{Path.Combine(folder, AppSimConfigFilePath)}\"" });
            if (!CalrefenFile.Exists(path))
            {
                Logger.Warning("SupportRequestManager", $"Could not locate OMC at: {path}");
            }

            return Process.Start(new ProcessStartInfo(path, arguments) { WorkingDirectory = Path.GetDirectoryName(path), UseShellExecute = false, RedirectStandardError = true });
        }

        /// <summary>
        /// Opens whichever configuration file RunConfig currently selects in the console tool and
        /// records in the history which of the two was edited.
        /// </summary>
        public Process EditConfig(Guid requestId, BinaryInfo binary = null)
        {
            binary = binary ?? ThisBinary;
            if (!binary.Cached)
            {
                throw new InvalidOperationException("Binary must be downloaded to cache first.");
            }

            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            AddInfoHistoryEntry(infoData, $"Editing {(infoData.RunConfig.UseSimConfig ? "sim config" : "config")}");
            WriteInfo(infoData, folder);

            var path = GetOmcPath(binary);
            var arguments = $"\"{GetApplicationConfigurationFilePath(requestId)}\"";
            return Process.Start(new ProcessStartInfo(path, arguments) { WorkingDirectory = Path.GetDirectoryName(path) });
        }

        /// <summary>
        /// Joins the user's extra arguments with -o for the configuration file and -f for the
        /// AppData folder. Trim drops the leading space when Args is empty, giving for example: -o
        /// "...\AppConfig\ApplicationConfiguration.oscx" -f "...\AppData".
        /// </summary>
        public string GetCommandLineArguments(Guid requestId)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            return string.Join(" ", new[] { infoData.RunConfig.Args, $"-o \"{GetApplicationConfigurationFilePath(requestId)}\"", $"-f \"{GetAppDataFolderPath(requestId)}\"" }).Trim();
        }

        /// <summary>
        /// Launches the application against the request's configuration and data folder, using
        /// either the running executable or the matching executable in the cached version folder.
        /// </summary>
        public Process Run(Guid requestId, BinaryInfo binary = null)
        {
            binary = binary ?? ThisBinary;
            if (!binary.Cached)
            {
                throw new InvalidOperationException("Binary must be downloaded to cache first.");
            }

            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            AddInfoHistoryEntry(infoData, "Running");
            WriteInfo(infoData, folder);
            var appPath = Assembly.GetEntryAssembly()?.Location ?? String.Empty;
            // The last four characters of the entry assembly path are replaced with ".exe", so
            // "C:\App\Tool.dll" becomes "C:\App\Tool.exe". For a cached binary only that file name
            // is kept and placed under Bin/{version}.
            var path = binary != ThisBinary ? Path.Combine(BinaryCacheFolder, binary.Version.ToString(), Path.GetFileName($"{appPath.Substring(0, appPath.Length - 4)}.exe")) : $"{appPath.Substring(0, appPath.Length - 4)}.exe";
            return Process.Start(new ProcessStartInfo(path, GetCommandLineArguments(requestId)) { WorkingDirectory = Path.GetDirectoryName(path) });
        }

        public void OpenInExplorer(Guid requestId)
        {
            ProcessStart.OpenFileInExplorer(Path.Combine(Path.Combine(CurrentRequestFolder, requestId.ToString()), InfoFilePath));
        }

        public void OpenIssue(Guid requestId)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var infoData = ReadInfo(folder);
            // Only the digits of the issue number are kept, e.g. "BUG-0815" gives "0815", which
            // fills the {0} placeholder of the IssueUrl app setting; explorer.exe then opens the
            // quoted result.
            var number = string.Join("", infoData.IssueNumber.Where(char.IsDigit));
            var url = "\"" + string.Format(CultureInfo.InvariantCulture, ApplicationSettings.GetAppSetting(IssueUrlAppSettingsKey, true), number) + "\"";
            var processInfo = new ProcessStartInfo { FileName = "explorer.exe", Arguments = url };
            Process.Start(processInfo);
        }

        /// <summary>
        /// True when the text has at least one digit, the same digits OpenIssue extracts to build
        /// the URL.
        /// </summary>
        public static bool IsValidIssueReference(string issueNumber)
        {
            if (issueNumber == null)
            {
                return false;
            }

            return issueNumber.Any(char.IsDigit);
        }

        public void OpenEventLog(Guid requestId)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var processInfo = new ProcessStartInfo { FileName = "explorer.exe", Arguments = "\"" + Path.GetFullPath(Path.Combine(folder, EventLogFilePath)) + "\"" };
            Process.Start(processInfo);
        }

        public void MergeLogs(Guid requestId)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString(), LogsFolderPath);
            if (!Directory.Exists(folder))
            {
                return;
            }

            // Rotated zip logs are sorted by path length first, then alphabetically, so
            // "App_2.zip" comes before "App_10.zip" where a plain string sort would reverse them.
            // The live .log file is appended last, giving oldest-to-newest order. The "_all.log"
            // output does not match the zip pattern, so a repeated merge overwrites it instead of
            // reading it back in.
            var pathOrder = Directory.EnumerateFiles(folder, LogFileBasename + "*.zip").OrderBy(x => x.Length).ThenBy(x => x).Concat(new[] { Path.Combine(folder, LogFileBasename + ".log") }).ToList();
            using (var output = CalrefenFile.Create(Path.Combine(folder, LogFileBasename + "_all.log")))
            {
                foreach (var logPath in pathOrder)
                {
                    byte[] data;
                    if (logPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        using (var inputStream = CalrefenFile.OpenRead(logPath))
                        {
                            // From each rotated archive, only the entry named after the base log
                            // file is read.
                            data = ZipUtility.ExtractFirstMatchAsBytes(inputStream, $"{LogFileBasename}.log");
                        }
                    }
                    else
                    {
                        data = CalrefenFile.ReadAllBytes(logPath);
                    }

                    output.Write(data, 0, data.Length);
                }
            }
        }

        public IList<Uri> GetWindowSnapshots(Guid requestId)
        {
            var folder = Path.Combine(CurrentRequestFolder, requestId.ToString());
            var result = new List<Uri>();
            // Counts up from index 0 and stops at the first missing file, so with snapshots 0, 1
            // and 3 on disk only 0 and 1 are returned.
            for (var i = 0; CalrefenFile.Exists(Path.Combine(folder, String.Format(WindowSnapshotFilePathFormat, i))); i++)
            {
                result.Add(new Uri(Path.Combine(folder, String.Format(WindowSnapshotFilePathFormat, i)), UriKind.Absolute));
            }

            return result;
        }

        public void OpenSnapshot(Guid requestId, int windowIndex)
        {
            // windowIndex refers to the list GetWindowSnapshots returns, so an index past the
            // first gap is out of range.
            var picturePath = GetWindowSnapshots(requestId)[windowIndex];
            var processInfo = new ProcessStartInfo { FileName = "explorer.exe", Arguments = "\"" + picturePath.LocalPath + "\"" };
            Process.Start(processInfo);
        }

        /// <summary>
        /// Any exception from ReadInfo, such as a missing file or malformed JSON, turns into false
        /// with a null record.
        /// </summary>
        public static bool TryReadInfo(string folder, out SupportRequestInfoData info)
        {
            try
            {
                info = ReadInfo(folder);
                return true;
            }
            catch
            {
                info = null;
                return false;
            }
        }

        public static SupportRequestInfoData ReadInfo(string folder)
        {
            using (var fileStream = CalrefenFile.OpenRead(Path.Combine(folder, InfoFilePath)))
            {
                var result = (SupportRequestInfoData)new DataContractJsonSerializer(typeof(SupportRequestInfoData)).ReadObject(fileStream);
                // Missing collections and RunConfig are replaced with empty defaults, so callers
                // can use Tags, RunConfig and History without null checks.
                result.Tags = result.Tags ?? new List<string>();
                result.RunConfig = result.RunConfig ?? new SupportRequestRunConfigurationData();
                result.History = result.History ?? new List<string>();
                return result;
            }
        }

        public static void WriteInfo(SupportRequestInfoData infoData, string folder)
        {
            // Create overwrites an existing info.json entirely, so the record passed in must be
            // complete, normally one obtained from ReadInfo.
            using (var fileStream = CalrefenFile.Create(Path.Combine(folder, InfoFilePath)))
            {
                new DataContractJsonSerializer(typeof(SupportRequestInfoData)).WriteObject(fileStream, infoData);
            }
        }

        public static void AddInfoHistoryEntry(SupportRequestInfoData infoData, string baseInfo)
        {
            // If History is some other IList, such as an array whose Add throws, it is first
            // copied into a List so the entry can be appended.
            if (!(infoData.History is List<string>))
            {
                infoData.History = infoData.History.ToList();
            }

            // Each entry records the action with a round-trip ISO 8601 UTC timestamp, the user,
            // the machine and the OS version.
            infoData.History.Add($"{baseInfo} at {CalrefenDateTime.UtcNow:O} by '{Environment.UserName}' on '{Environment.MachineName}' with '{Environment.OSVersion}'.");
        }

        /// <summary>
        /// Lists ThisBinary first, followed by every cached version folder under Bin and every
        /// archive zip in BinaryArchiveFolder whose name parses as a BinaryVersion. Errors while
        /// listing either folder are swallowed, leaving whatever was collected so far.
        /// </summary>
        public IList<BinaryInfo> GetAvailableBinaries()
        {
            var availableBinaries = new List<BinaryInfo>();
            if (Directory.Exists(BinaryCacheFolder))
            {
                try
                {
                    var folderPaths = Directory.EnumerateDirectories(BinaryCacheFolder).Select(Path.GetFileName);
                    foreach (var folderPath in folderPaths)
                    {
                        if (BinaryVersion.IsValid(folderPath))
                        {
                            availableBinaries.Add(new BinaryInfo(new LazyLocalizationString(folderPath), BinaryVersion.Parse(folderPath), true));
                        }
                    }
                }
                catch
                {
                    // Nothing to do here.
                }
            }

            var archivedBinaries = new List<BinaryInfo>();
            if (!string.IsNullOrEmpty(BinaryArchiveFolder) && Directory.Exists(BinaryArchiveFolder))
            {
                try
                {
                    var filePaths = Directory.EnumerateFiles(BinaryArchiveFolder, "*.zip").Select(Path.GetFileNameWithoutExtension);
                    foreach (var filePath in filePaths)
                    {
                        if (BinaryVersion.IsValid(filePath))
                        {
                            availableBinaries.Add(new BinaryInfo(new LazyLocalizationString(filePath), BinaryVersion.Parse(filePath), false));
                        }
                    }
                }
                catch
                {
                    // Nothing to do here.
                }
            }

            // Grouping by version keeps the first entry for each version; cached folders are added
            // before archives, so a version present in both appears once, as cached. ThisBinary is
            // kept outside the grouping and always appears as its own entry.
            return new[] { ThisBinary }.Concat(availableBinaries.Concat(archivedBinaries).ToLookup(x => x.Version).Select(x => x.First())).ToList();
        }

        /// <summary>
        /// Unpacks BinaryArchiveFolder/{version}.zip into Bin/{version} and returns a new record
        /// flagged as cached; the record passed in keeps its uncached flag. Already-cached binaries
        /// are returned as they are.
        /// </summary>
        public BinaryInfo DownloadBinaryToCache(BinaryInfo binary)
        {
            if (binary.Cached)
            {
                return binary;
            }

            var folderName = binary.Version.ToString();
            ZipUtility.ExtractZipFile(Path.Combine(BinaryArchiveFolder, folderName + ".zip"), Path.Combine(BinaryCacheFolder, folderName));
            return new(binary.Name, binary.Version, true);
        }
    }
}
