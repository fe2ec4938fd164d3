/*
 * Stores reference measurements on disk under a per-unit base directory, split into accepted and
 * rejected folders for external and internal references, and keeps one in-memory queue per folder
 * holding each stored directory together with its cached quick info. The constructor first moves
 * older directory layouts to the current one, then fills the queues from the existing
 * subdirectories and loads the saved energy trend files. Add writes a result into a timestamped
 * subdirectory, appends it to the matching queue (deleting the oldest directories once MaxItems is
 * exceeded) and feeds external results into max and mean energy trends. Lookups keep only paths
 * and quick info in memory and load the full reference file from disk on demand; files that fail
 * to load are renamed with an "_unloadable" suffix. Each queue and the trend list is guarded by
 * locking the collection itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Common.Extensions;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Folder layout below BaseDirectory: Accepted\Ext, Accepted\Int, Rejected\Ext, Rejected\Int,
    /// each holding one subdirectory per stored result, plus SignalTrends for the trend files.
    /// </summary>
    public class ReferenceMeasurementRepository
    {
        /// <summary>
        /// At startup, entries are appended in directory-name order; afterwards they are appended
        /// in Add order. GetLastValidReference treats the tail as the newest, and AddToQueue
        /// removes from the head first when MaxItems is exceeded.
        /// </summary>
        private readonly Queue<ReferenceInfo> _validExternalReferences = new Queue<ReferenceInfo>();
        private readonly Queue<ReferenceInfo> _validInternalReferences = new Queue<ReferenceInfo>();
        /// <summary>
        /// Rejected queues receive results whose Used flag is false (see GetQueue).
        /// </summary>
        private readonly Queue<ReferenceInfo> _rejectedExternalReferences = new Queue<ReferenceInfo>();
        private readonly Queue<ReferenceInfo> _rejectedInternalReferences = new Queue<ReferenceInfo>();
        /// <summary>
        /// Shared by LoadEnergyTrends, UpdateEnergyTrends and CollectTrends; it is locked on
        /// itself.
        /// </summary>
        private readonly List<EnergyTrend> _energyTrends = new List<EnergyTrend>();
        /// <summary>
        /// Written next to each stored reference so that startup can read the metadata without
        /// loading the full reference file.
        /// </summary>
        private const string QuickInfoFileName = "reference.qi";

        /// <summary>
        /// The limit applies to each of the four queues separately, because AddToQueue trims only
        /// the queue it was given.
        /// </summary>
        public int MaxItems { get; }
        /// <summary>
        /// Computed by GetBaseDirectory, so it differs for each combination of unit id, device
        /// serial and profile name.
        /// </summary>
        public string BaseDirectory { get; }
        /// <summary>
        /// Parent "References" folder. GetSnapshot strips its length from file paths to build
        /// relative names.
        /// </summary>
        private string ReferencesDirectory { get; }
        public IMeasurementUnit MeasurementUnit { get; }

        /// <summary>
        /// Assigned in the constructor before the queues are filled. Changing them later only
        /// changes where Add writes; the entries already in the queues keep their old paths.
        /// </summary>
        public string RejectedExternalDirectory { get; set; }
        public string RejectedInternalDirectory { get; set; }
        public string AcceptedExternalDirectory { get; set; }
        public string AcceptedInternalDirectory { get; set; }

        /// <summary>
        /// QuickInfo is null when neither the quick info file nor the reference file could be read;
        /// lookups skip such entries.
        /// </summary>
        private class ReferenceInfo
        {
            public string FullDirectoryName { get; set; }
            public ReferenceMeasurementQuickInfo QuickInfo { get; set; }
        }

        public IEnumerable<ReferenceMeasurementResultBase> GetReferences()
        {
            return null;
        }

        /// <summary>
        /// Keeps at most 20 entries per queue.
        /// </summary>
        public ReferenceMeasurementRepository(string baseDirectory, IMeasurementUnit measurementUnit)
            : this(baseDirectory, measurementUnit, 20)
        {
            
        }

        /// <summary>
        /// Only the accepted queues are consulted. The External flag is checked first, so when both
        /// flags are set and an external entry exists, that entry is returned even if it fails to
        /// load (null); there is no fallback to the internal queue in that case.
        /// </summary>
        public ReferenceMeasurementResultBase GetLastValidReference(ReferenceMeasurementType referenceMeasurementType, string profileName)
        {
            
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.External))
            {
                lock (_validExternalReferences)
                {
                    // LastOrDefault walks the whole queue to reach the newest entry.
                    var referenceInfo = _validExternalReferences.LastOrDefault();
                    if (referenceInfo != null)
                    {
                        // Loading under the queue lock keeps AddToQueue from deleting this
                        // directory while it is being read, because AddToQueue deletes old
                        // directories while holding the same lock.
                        return TryLoadOrRenameReferenceFile(referenceInfo.FullDirectoryName);
                    }
                }
            }
           
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
            {
                lock (_validInternalReferences)
                {
                    var referenceInfo = _validInternalReferences.LastOrDefault();
                    if (referenceInfo != null)
                    {
                        return TryLoadOrRenameReferenceFile(referenceInfo.FullDirectoryName);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when reference.srm is missing, without renaming anything. If loading
        /// throws, the file is renamed, for example …\reference.srm to …\reference.srm_unloadable,
        /// so later calls see it as missing instead of failing again.
        /// </summary>
        private static ReferenceMeasurementResultBase TryLoadOrRenameReferenceFile(string fullDirectoryName)
        {
            // Initial value so the warning still names something if Path.Combine itself throws.
            var unableToLoad = "?";
            try
            {
                unableToLoad = Path.Combine(fullDirectoryName, "reference.srm");
                if (CalrefenFile.Exists(unableToLoad))
                {
                    return SpectralReferenceMeasurementsFile.Load(unableToLoad).ReferenceMeasurement;
                }

            }
            catch (Exception ex)
            {
                Logger.Warning(nameof(ReferenceMeasurementRepository), $"Unable to load file {unableToLoad}, trying renaming of the file: {ex.GetWellFormatedExceptionTree()}");
                try
                {
                    CalrefenFile.Move(unableToLoad, $"{unableToLoad}_unloadable");
                }
                catch (Exception ex2)
                {
                    Logger.Warning(nameof(ReferenceMeasurementRepository), $"Unable to rename file {unableToLoad}: {ex2.GetWellFormatedExceptionTree()}");
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the cached quick info with DataContractSerializer. If the file is absent, it
        /// rebuilds the quick info from reference.srm and writes it. Returns null when neither
        /// source yields data, or when the quick info file cannot be deserialized; in the latter
        /// case the file is renamed with "_unloadable", so the next startup rebuilds it from the
        /// reference file.
        /// </summary>
        private static ReferenceMeasurementQuickInfo TryLoadOrCreateQuickInfoFile(string fullDirectoryName)
        {
            var unableToLoad = "?";
            try
            {
                unableToLoad = Path.Combine(fullDirectoryName, QuickInfoFileName);
                // The reference file may also be renamed away inside TryLoadOrRenameReferenceFile,
                // so a directory with a broken reference ends up with no quick info at all.
                if (!CalrefenFile.Exists(unableToLoad))
                {
                    var rm = TryLoadOrRenameReferenceFile(fullDirectoryName);
                    if (rm != null)
                    {
                        return CreateAndSaveQuickInfo(fullDirectoryName, rm);
                    }

                    return null;
                }

                using (var stream = CalrefenFile.OpenRead(unableToLoad))
                {
                    var dataContractSerializer = new DataContractSerializer(typeof(ReferenceMeasurementQuickInfo));
                    return (ReferenceMeasurementQuickInfo) dataContractSerializer.ReadObject(stream);
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(nameof(ReferenceMeasurementRepository), $"Unable to load quick info file {unableToLoad}, trying renaming of the file: {ex.GetWellFormatedExceptionTree()}");
                try
                {
                    CalrefenFile.Move(unableToLoad, $"{unableToLoad}_unloadable");
                }
                catch (Exception ex2)
                {
                    Logger.Warning(nameof(ReferenceMeasurementRepository), $"Unable to rename quick info file {unableToLoad}: {ex2.GetWellFormatedExceptionTree()}");
                }
            }

            
            return null;
        }

        /// <summary>
        /// Rejected is the inverse of Used, matching the folder choice in GetSubDirectory. A failed
        /// save is only logged: the in-memory quick info is still returned, and at the next startup
        /// the missing file is rebuilt from reference.srm.
        /// </summary>
        private static ReferenceMeasurementQuickInfo CreateAndSaveQuickInfo(string fullDirectoryName, ReferenceMeasurementResultBase rm)
        {
            var referenceMeasurementQuickInfo =new ReferenceMeasurementQuickInfo
            {
                ReferenceMeasurementType = rm.ReferenceMeasurementType,
                Timestamp = rm.Timestamp,
                MeasurementUnitName = rm.MeasurementUnitName,
                ToleranceLevel = rm.ToleranceLevel,
                ProcessControllerName = rm.ProcessControllerName,
                Rejected = !rm.Used
            };

            var unableToSave = "?";
            try
            {
                unableToSave = Path.Combine(fullDirectoryName, QuickInfoFileName);
                using (var stream = CalrefenFile.Create(unableToSave))
                {
                    var dataContractSerializer = new DataContractSerializer(typeof(ReferenceMeasurementQuickInfo));
                    dataContractSerializer.WriteObject(stream, referenceMeasurementQuickInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(nameof(ReferenceMeasurementRepository), $"Unable to save quick info file {unableToSave}: {ex.GetWellFormatedExceptionTree()}");
            }

            return referenceMeasurementQuickInfo;
        }

        /// <summary>
        /// The order of steps matters: the layout migrations must finish before BaseDirectory is
        /// used, the four directory properties must be set before PrepareDirectory fills the
        /// queues, and LoadEnergyTrends relies on BaseDirectory through GetTrendDirectory.
        /// </summary>
        public ReferenceMeasurementRepository(string baseDirectory, IMeasurementUnit measurementUnit, int maxItems)
        {
            // Falls back to the unit name for non-spectral units or when ProfileName is null.
            var profileName = (measurementUnit as ISpectralMeasurementUnit)?.ProfileName ?? measurementUnit.Name;
            // An empty serial is used when the unit has no spectral parameters, so the old paths
            // below still combine without nulls.
            var ds = measurementUnit.GetUnitParameter().ToSpectralUnitParameter()?.DeviceSerial ?? "";


            ReferencesDirectory = Path.Combine(baseDirectory, "References");
            // Migrate name and device serial
            var oldDevice = Path.Combine(ReferencesDirectory, $"{FileSystemUtility.EncodeFilename(measurementUnit.Name)} {FileSystemUtility.EncodeFilename(ds)}");
            // First migration: the oldest layout "References\<encoded name> <encoded serial>"
            // moves to "References\<encoded serial>". The move only happens when the target does
            // not exist yet, so an existing folder is never merged or overwritten.
            var oldDevice2 = Path.Combine(ReferencesDirectory, FileSystemUtility.EncodeFilename(ds) ?? "");

            if (Directory.Exists(oldDevice) && !Directory.Exists(oldDevice2))
            {
                try
                {
                    Directory.Move(oldDevice, oldDevice2);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Unable to rename reference measurements directory \"{oldDevice}\": {ex.Message}");
                }
            }

            // Second migration: "References\<serial>\<profile>" moves to the hashed BaseDirectory,
            // again only when the target does not exist yet.
            var oldProfile = Path.Combine(oldDevice2, FileSystemUtility.EncodeFilename(profileName) ?? "");

            BaseDirectory = GetBaseDirectory(ReferencesDirectory, measurementUnit);
            if (Directory.Exists(oldProfile) && !Directory.Exists(BaseDirectory))
            {
                try
                {
                    Directory.Move(oldProfile, BaseDirectory);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Unable to rename reference measurements directory \"{oldProfile}\": {ex.Message}");
                }
            }


            // Delete empty directory
            if (Directory.Exists(oldDevice2) && !Directory.EnumerateFileSystemEntries(oldDevice2).Any())
            {
                // The serial folder is deleted only when empty, so folders of other profiles that
                // still wait for their own migration are kept.
                try
                {
                    Directory.Delete(oldDevice2);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Unable to delete empty reference measurements directory \"{oldDevice2}\": {ex.Message}");
                }
            }

            // Valid -> Accepted rename
            var old = Path.Combine(BaseDirectory, "Valid");
            // If Accepted already exists, Directory.Move throws an IOException; the error is
            // logged and the Valid folder stays where it is.
            if (Directory.Exists(old))
            {
                try
                {
                    Directory.Move(old, Path.Combine(BaseDirectory, "Accepted"));
                }
                catch (Exception ex)
                {
                    Logger.Error($"Unable to rename reference measurements directory \"{old}\": {ex.Message}");
                }
            }
            // These sub-paths contain a backslash, so the nested Accepted and Rejected layout
            // depends on backslash being the directory separator.
            AcceptedExternalDirectory = Path.Combine(BaseDirectory, @"Accepted\Ext");
            AcceptedInternalDirectory = Path.Combine(BaseDirectory, @"Accepted\Int");
            RejectedExternalDirectory = Path.Combine(BaseDirectory, @"Rejected\Ext");
            RejectedInternalDirectory = Path.Combine(BaseDirectory, @"Rejected\Int");
            
            MaxItems = maxItems;
            MeasurementUnit = measurementUnit;
            // An exception in one PrepareDirectory call skips the remaining ones. The constructor
            // still completes, with some queues left empty.
            try
            {
                PrepareDirectory(AcceptedExternalDirectory, _validExternalReferences);
                PrepareDirectory(AcceptedInternalDirectory, _validInternalReferences);
                PrepareDirectory(RejectedExternalDirectory, _rejectedExternalReferences);
                PrepareDirectory(RejectedInternalDirectory, _rejectedInternalReferences);
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(ReferenceMeasurementRepository), $"Could not initialize repository: {ex.GetWellFormatedExceptionTree()}");
            }

            try
            {
                // Trends are loaded in a separate try block, so a trend failure does not affect
                // the already filled queues.
                LoadEnergyTrends();
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(ReferenceMeasurementRepository), $"Could not load energy trend from repository: {ex.GetWellFormatedExceptionTree()}");
            }

        }

        /// <summary>
        /// Builds the folder name from the text "&lt;UniqueID&gt; &lt;serial&gt; &lt;profile&gt;":
        /// the bytes produced from that text are Base64 encoded, characters that are invalid in
        /// paths (such as '/') are replaced with "_", and the trailing '=' padding is trimmed. A
        /// null serial interpolates as an empty string, giving the same result as the constructor's
        /// "" fallback.
        /// </summary>
        public static string GetBaseDirectory(string referencesDirectory, IMeasurementUnit measurementUnit)
        {
            var profileName = (measurementUnit as ISpectralMeasurementUnit)?.ProfileName ?? measurementUnit.Name;
            var ds = measurementUnit.GetUnitParameter().ToSpectralUnitParameter()?.DeviceSerial;
            return Path.Combine(referencesDirectory, $"{FileSystemUtility.RemoveInvalidFilePathCharacters(Convert.ToBase64String(
                $"{measurementUnit.UniqueID} {ds} {profileName}".GenerateFromString().ToByteArray()), "_").TrimEnd('=')}");
        }

        /// <summary>
        /// Creates the folder if needed and enqueues every subdirectory sorted by name, loading or
        /// rebuilding each quick info. The queue is not trimmed here, so it can start out longer
        /// than MaxItems until the next AddToQueue on it.
        /// </summary>
        private static void PrepareDirectory(string directory, Queue<ReferenceInfo> directoryQueue)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var di = new DirectoryInfo(directory);
            var sortedDirectories = di.EnumerateDirectories().OrderBy(d => d.Name).ToList();
            lock (directoryQueue)
            {
                foreach (var dir in sortedDirectories)
                {
                    directoryQueue.Enqueue(new ReferenceInfo { FullDirectoryName = dir.FullName, QuickInfo = TryLoadOrCreateQuickInfoFile(dir.FullName) });
                }
            }
        }

        /// <summary>
        /// Only SpectralReferenceMeasurementResult instances are stored; any other result is
        /// ignored. If saving any file or enqueuing throws, the whole new directory is deleted.
        /// </summary>
        public void Add(ReferenceMeasurementResultBase referenceMeasurementResult)
        {
            if (!(referenceMeasurementResult is SpectralReferenceMeasurementResult r))
            {
                return;
            }
            var directory = GetSubDirectory(referenceMeasurementResult);

            try
            {
                Directory.CreateDirectory(directory);
                // One .dat file is written per compensation data entry before the main reference
                // file.
                SaveReferencesAsAspectFiles(directory, r,
                    (MeasurementUnit as ISpectralMeasurementUnit)?.DeviceSerial);
                var srmf = new SpectralReferenceMeasurementsFile(r);
                srmf.Save(Path.Combine(directory, "reference.srm"));
                // Enqueued only after both files are written, so a queue entry always points to a
                // directory whose reference.srm was saved. Enqueuing may also delete the oldest
                // directories.
                AddToQueue(GetQueue(referenceMeasurementResult), r, directory);
                // A failure while updating trends is caught separately, so a reference that was
                // saved successfully is not rolled back because of it.
                try
                {
                    UpdateEnergyTrends(r);
                }
                catch (Exception trendEx)
                {
                    Logger.Error(nameof(ReferenceMeasurementRepository), $"Error while updating energy trends: {trendEx.GetWellFormatedExceptionTree()}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(ReferenceMeasurementRepository), $"Error while saving reference measurement in the repository: {ex.GetWellFormatedExceptionTree()}");
                // Delete dir
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (Exception ex2)
                {
                    Logger.Error(nameof(ReferenceMeasurementRepository), $"Error while rolling back directory: {ex2.GetWellFormatedExceptionTree()}");
                }
                
            }
        }

        /// <summary>
        /// Writes one file per RawData entry, named
        /// "&lt;moduleSerial&gt;_&lt;sourceType&gt;_reference.dat", for example
        /// "M1_Reflection_reference.dat". The source type comes from the first spectrum of the
        /// entry and is Unspecified when the entry is empty. Null RawData writes nothing. Two
        /// entries with the same module serial and source type write to the same file name.
        /// </summary>
        public static void SaveReferencesAsAspectFiles(string directory, SpectralReferenceMeasurementResult srmr, string deviceSerial)
        {
            foreach (var spectrumSourceCompensationData in srmr.RawData ?? new List<SpectrumSourceCompensationData>())
            {
                var moduleSerial = spectrumSourceCompensationData.ModuleSerial;
                var actualType = spectrumSourceCompensationData.FirstOrDefault()?.ExtendedInfo?.SourceType ?? Common.Constants.SpectralMeasurementChannelType.Unspecified;
                SpectrumSourceCompensation.SaveReferencesInternal(Path.Combine(directory, $"{moduleSerial}_{actualType}_reference.dat"),moduleSerial, deviceSerial, spectrumSourceCompensationData);
            }
        }

        /// <summary>
        /// Each queue is copied under its own lock, so the result is not one atomic snapshot across
        /// all four queues. Order: accepted external, rejected external, accepted internal,
        /// rejected internal. Entries without quick info are dropped.
        /// </summary>
        public ReferenceMeasurementQuickInfo[] GetQuickInfos()
        {
            var ri = new List<ReferenceInfo>();
            lock (_validExternalReferences)
            {
                ri.AddRange(_validExternalReferences);
            }

            lock (_rejectedExternalReferences)
            {
                ri.AddRange(_rejectedExternalReferences);
            }
            lock (_validInternalReferences)
            {
                ri.AddRange(_validInternalReferences);
            }
            lock (_rejectedInternalReferences)
            {
                ri.AddRange(_rejectedInternalReferences);
            }

            return ri.Select(x => x.QuickInfo).Where(x => x != null).ToArray();
        }

        /// <summary>
        /// Matches the exact value of referenceMeasurementType, so a combination of flags falls
        /// into the default branch and returns null. The timestamp must equal the quick info
        /// timestamp exactly. Accepted entries are searched before rejected ones, and the first
        /// match wins.
        /// </summary>
        public ReferenceMeasurementResultBase GetReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType, DateTime timestamp)
        {
            switch (referenceMeasurementType)
            {
                case ReferenceMeasurementType.ExternalMax:
                case ReferenceMeasurementType.ExternalMin:
                case ReferenceMeasurementType.External:
                    // Both branches take the accepted lock before the rejected lock, keeping a
                    // single lock order.
                    lock (_validExternalReferences)
                    {
                        lock(_rejectedExternalReferences)
                        {
                            var referenceInfo = _validExternalReferences.Concat(_rejectedExternalReferences).FirstOrDefault(x =>
                            {
                                var qi = x.QuickInfo;
                                if (qi == null)
                                {
                                    return false;
                                }

                                return qi.Timestamp == timestamp;
                            });
                            return referenceInfo != null ? TryLoadOrRenameReferenceFile(referenceInfo.FullDirectoryName) : null;
                        }
                    }

                case ReferenceMeasurementType.Internal:
                    lock (_validInternalReferences)
                    {
                        lock(_rejectedInternalReferences)
                        {
                            var referenceInfo = _validInternalReferences.Concat(_rejectedInternalReferences).FirstOrDefault(x =>
                            {
                                var qi = x.QuickInfo;
                                if (qi == null)
                                {
                                    return false;
                                }

                                return qi.Timestamp == timestamp;
                            });
                            return referenceInfo != null ? TryLoadOrRenameReferenceFile(referenceInfo.FullDirectoryName) : null;
                        }
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Loads every *.etcx file under SignalTrends, including subfolders. A file that fails to
        /// load is renamed with "_unloadable_" plus the current file timestamp, so repeated
        /// failures get distinct names and are not picked up again.
        /// </summary>
        private void LoadEnergyTrends()
        {
            lock ( _energyTrends)
            {
                foreach (var fi in Directory.GetFiles(GetTrendDirectory(), "*.etcx", SearchOption.AllDirectories))
                {
                    try
                    {
                        var trend = EnergyTrend.Load(fi);
                        lock (_energyTrends)
                        {
                            _energyTrends.Add(trend);
                        }
                    }
                    catch (Exception ex)
                    {

                        Logger.Error(nameof(ReferenceMeasurementRepository), $"Unable to load trend \"{fi}\", file will be renamend. Error was: {ex.Message}");
                        try
                        {
                            CalrefenFile.Move(fi, fi + "_unloadable_" + CalrefenDateTime.Now.GetFileTimestampString());
                        }
                        catch (Exception ex2)
                        {
                            Logger.Error(nameof(ReferenceMeasurementRepository), $"Unable to rename file \"{fi}\". Error was: {ex2.Message}");
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Creates the folder on first use. It is called for every trend save and also while
        /// loading.
        /// </summary>
        private string GetTrendDirectory()
        {
            var etcd = Path.Combine(BaseDirectory, "SignalTrends");
            if (!Directory.Exists(etcd))
            {
                Directory.CreateDirectory(etcd);
            }
            return etcd;
        }

        /// <summary>
        /// Produces "&lt;operation&gt; &lt;source&gt;&lt;channel&gt;&lt;extra&gt;&lt;range&gt;".
        /// For example, ExternalMin with Dark behaviour, a Bypass channel and an UNKNOWN range
        /// gives "Dark Internal (&lt;ExternalMin description&gt;)": Bypass switches the source to
        /// Internal and drops the channel text, and UNKNOWN drops the bracketed range. Internal
        /// always appends " (Updated)".
        /// </summary>
        private static string GetReferenceResultName(
            ReferenceMeasurementType referenceMeasurementType,
            Common.Constants.SpectralOperationBehavior spectralOperationBehavior,
            Common.Constants.SpectralMeasurementChannelType spectralMeasurementChannelType,
            Common.Constants.SpectralRange spectralRange)
        {
            var name = Common.EnumDescriptionReflector.GetDescription(referenceMeasurementType, true);
            var extended = $" {Common.EnumDescriptionReflector.GetDescription(spectralMeasurementChannelType, true)}";
            var range = $" [{Common.EnumDescriptionReflector.GetDescription(spectralRange, true)}]";
            if (spectralRange == Common.Constants.SpectralRange.UNKNOWN)
            {
                range = "";
            }

            var source = "External";
            var operation = $"{GetBehaviorString(spectralOperationBehavior)}";
            
            if (spectralMeasurementChannelType == Common.Constants.SpectralMeasurementChannelType.Bypass)
            {
                source = "Internal";
                extended = "";
            }

            var extra = "";
            if (referenceMeasurementType == ReferenceMeasurementType.ExternalMin)
            {
                extra = $" ({name})";
            }
            if (referenceMeasurementType == ReferenceMeasurementType.Internal)
            {
                extra = " (Updated)";
            }

            return $"{operation} {source}{extended}{extra}{range}";
        }

        /// <summary>
        /// Behaviours without a mapping fall back to the enum member name.
        /// </summary>
        private static object GetBehaviorString(Common.Constants.SpectralOperationBehavior spectralOperationBehavior)
        {
            switch (spectralOperationBehavior)
            {
                case Common.Constants.SpectralOperationBehavior.DarkMeasurementBehaviour:
                    return "Dark";
                case Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                case Common.Constants.SpectralOperationBehavior.Update:
                    return "White";
                case Common.Constants.SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                    return "Black";
                case Common.Constants.SpectralOperationBehavior.SampleMeasurementBehaviour:
                    return "Sample";
            }

            return spectralOperationBehavior.ToString();
        }

        /// <summary>
        /// Does nothing when the unit has no spectral parameters or when the result carries the
        /// Internal flag. A result that has both ExternalMax and ExternalMin set is processed by
        /// both blocks below, once for each channel.
        /// </summary>
        private void UpdateEnergyTrends(SpectralReferenceMeasurementResult referenceMeasurementResult)
        {
            lock (_energyTrends)
            {
                var para = MeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();
                if (para == null)
                {
                    return;
                }

                if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
                {
                    return; // not here
                }

                foreach (var chanParameter in para.SpectralChannelParameters)
                {
                    if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax))
                    {
                        // Target type: Reflection when IsReflectionUnit is true, replaced by
                        // Transmission when IsTransmissionUnit is true and
                        // IsReflectionTransmissionUnit is false; otherwise it stays Unspecified.
                        // Only channels and sources of that type are collected.
                        var targetType = Common.Constants.SpectralMeasurementChannelType.Unspecified;
                        if (para.IsReflectionUnit())
                        {
                            targetType = Common.Constants.SpectralMeasurementChannelType.Reflection;
                        }

                        if (para.IsTransmissionUnit() && !para.IsReflectionTransmissionUnit())
                        {
                            targetType = Common.Constants.SpectralMeasurementChannelType.Transmission; 
                        }

                        if (chanParameter.SpectralChannelType == targetType)
                        {
                            foreach (var source in chanParameter.SpectrumSourceParameters.Where(ssp =>
                                ssp.ModuleType == targetType))
                            {
                                CollectTrends(targetType, source.SpectralRange, referenceMeasurementResult);
                            }
                        }
                            
                    }
                    
                    // Min references feed trends only on reflection-transmission units and only
                    // for transmission channels. They use the switched spectrum indices 3 and 4 in
                    // CollectTrends.
                    if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin) && para.IsReflectionTransmissionUnit())
                    {
                        if (chanParameter.SpectralChannelType != Common.Constants.SpectralMeasurementChannelType.Transmission)
                        {
                            continue;
                        }

                        foreach (var source in chanParameter.SpectrumSourceParameters.Where(ssp =>
                            ssp.ModuleType == Common.Constants.SpectralMeasurementChannelType.Transmission))
                        {
                            CollectTrends(Common.Constants.SpectralMeasurementChannelType.Transmission, source.SpectralRange, referenceMeasurementResult, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each RawData entry, subtracts the spectrum at index 2 from the one at index 1 (or
        /// index 4 from index 3 when the switch is set). Entries whose first spectrum has a
        /// different source type or range are skipped. The same difference is added to both the Max
        /// and the Mean trend for that range and channel type; a trend is created on first use.
        /// Both trends are saved after every addition.
        /// </summary>
        private void CollectTrends(Common.Constants.SpectralMeasurementChannelType targetType, Common.Constants.SpectralRange spectralRange, SpectralReferenceMeasurementResult referenceMeasurementResult, bool triplebeamSwitch = false)
        {
            if (referenceMeasurementResult.RawData == null)
            {
                return;
            }

            foreach (var spectrumSourceCompensationData in referenceMeasurementResult.RawData )
            {
                int index1 = 1;
                int index2 = 2;
                if (triplebeamSwitch)
                {
                    index1 = 3;
                    index2 = 4;
                }

                var max = spectrumSourceCompensationData[index1];
                var min = spectrumSourceCompensationData[index2];
                var diff = max - min;
                // The indexed spectra are read before this check, so every RawData entry must
                // contain those indices, even entries that end up skipped.
                if (max.ExtendedInfo.SourceType != targetType || max.SpectralRange != spectralRange)
                {
                    continue;
                }

                // A trend is identified by the combination of spectral range, channel type and
                // trend type; the name and Guid are only set when it is created.
                var maxTrend = _energyTrends.FirstOrDefault(t =>
                    t.SpectralRange == max.SpectralRange && t.ChannelType == max.ExtendedInfo.SourceType && t.TrendType == TrendCurveType.Max);
                if (maxTrend == null)
                {
                    maxTrend = new EnergyTrend($"TREND_{TrendCurveType.Max}_{max.ExtendedInfo.SourceType}_{max.SpectralRange}", Guid.NewGuid(), TrendCurveType.Max, Enumerable.Empty<EnergyTrendPoint>(), max.ExtendedInfo.OperationBehaviour, max.ExtendedInfo.SourceType, max.SpectralRange);
                    _energyTrends.Add(maxTrend);
                }
                maxTrend.Add(diff); 
                maxTrend.Save(GetEnergyTrendFileFullPath(diff, maxTrend, referenceMeasurementResult.ReferenceMeasurementType));


                var meanTrend = _energyTrends.FirstOrDefault(t =>
                    t.SpectralRange == max.SpectralRange && t.ChannelType == max.ExtendedInfo.SourceType && t.TrendType == TrendCurveType.Mean);
                if (meanTrend == null)
                {
                    meanTrend = new EnergyTrend($"TREND_{TrendCurveType.Mean}_{max.ExtendedInfo.SourceType}_{max.SpectralRange}", Guid.NewGuid(), TrendCurveType.Mean, Enumerable.Empty<EnergyTrendPoint>(), max.ExtendedInfo.OperationBehaviour, max.ExtendedInfo.SourceType, max.SpectralRange);
                    _energyTrends.Add(meanTrend);
                }
                meanTrend.Add(diff);
                meanTrend.Save(GetEnergyTrendFileFullPath(diff, meanTrend, referenceMeasurementResult.ReferenceMeasurementType));
            }
        }



        /// <summary>
        /// The path is "&lt;result name&gt;-max.etcx" or "-mean.etcx" inside SignalTrends. Results
        /// with the same name parts therefore overwrite the same trend file on each save.
        /// </summary>
        private string GetEnergyTrendFileFullPath(Spectrum spectrum, EnergyTrend trend, ReferenceMeasurementType rmt)
        {
            var name = GetReferenceResultName(rmt, spectrum.ExtendedInfo.OperationBehaviour,
                spectrum.ExtendedInfo.SourceType, spectrum.SpectralRange);
            return Path.Combine(GetTrendDirectory(), $"{name}-{trend.TrendType.ToString().ToLower()}.etcx");
        }

        /// <summary>
        /// Uses the same flag rules as GetSubDirectory, so the queue entry and the folder it points
        /// to agree. Returns null for results without those flags, and AddToQueue then skips them.
        /// </summary>
        private Queue<ReferenceInfo> GetQueue(ReferenceMeasurementResultBase referenceMeasurementResult)
        {
            if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax)
                || referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
            {
                return !referenceMeasurementResult.Used ? _rejectedExternalReferences : _validExternalReferences;
            }

            if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
            {
                return !referenceMeasurementResult.Used ? _rejectedInternalReferences : _validInternalReferences;
            }

            return null;
        }

        /// <summary>
        /// The folder name is the result timestamp formatted by GetFileTimestampString; the name
        /// sorting in PrepareDirectory relies on these names. Returns null when the type carries
        /// none of the checked flags.
        /// </summary>
        private string GetSubDirectory(ReferenceMeasurementResultBase referenceMeasurementResult)
        {
            var subDirName = referenceMeasurementResult.Timestamp.GetFileTimestampString();
            if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax)
                || referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
            {
                return Path.Combine(referenceMeasurementResult.Used ? AcceptedExternalDirectory : RejectedExternalDirectory, subDirName);
            }

            if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
            {
                return Path.Combine(referenceMeasurementResult.Used ? AcceptedInternalDirectory : RejectedInternalDirectory, subDirName);
            }

            return null;
        }

        /// <summary>
        /// Writes the quick info file before enqueuing, then trims from the head. For example, with
        /// MaxItems 20, a queue of 20 grows to 21 and loses its oldest entry; a queue loaded with
        /// 25 at startup loses six. A directory that cannot be deleted is still removed from the
        /// queue but stays on disk, so it is reloaded at the next startup.
        /// </summary>
        private void AddToQueue(Queue<ReferenceInfo> queue, ReferenceMeasurementResultBase rm, string directory)
        {
            if (queue == null)
            {
                return;
            }
            lock (queue)
            {
                var info = new ReferenceInfo {FullDirectoryName = directory, QuickInfo = CreateAndSaveQuickInfo(directory,rm)};
                queue.Enqueue(info);
                while (queue.Count > MaxItems)
                {
                    var cfi = queue.Dequeue();
                    try
                    {
                        System.IO.Directory.Delete(cfi.FullDirectoryName, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(nameof(ReferenceMeasurementRepository), $"Error while removing old directory: {ex.GetWellFormatedExceptionTree()}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the repository's own list, not a copy, so callers also see trends added later.
        /// </summary>
        public IEnumerable<EnergyTrend> GetEnergyTrends()
        {
            lock (_energyTrends)
            {
                return _energyTrends;
            }
        }

        /// <summary>
        /// Iterates lazily. Files that cannot be read are skipped. Names are made relative to
        /// ReferencesDirectory (the +1 removes the separator), so
        /// "…\References\&lt;base&gt;\Accepted\Ext\&lt;stamp&gt;\reference.srm" becomes
        /// "&lt;base&gt;\Accepted\Ext\&lt;stamp&gt;\reference.srm".
        /// </summary>
        public IEnumerable<NamedByteData> GetSnapshot()
        {
            foreach (var fileName in Directory.EnumerateFiles(BaseDirectory, "*.*", SearchOption.AllDirectories))
            {
                byte[] buffer;
                try
                {
                    buffer = CalrefenFile.ReadAllBytes(fileName);
                }
                catch
                {
                    continue;
                }
                yield return new NamedByteData(fileName.Substring(ReferencesDirectory.Length + 1), buffer);
            }
        }
    }
}
