/*
 * Keeps a history of spectral reference measurements in a LiteDB file below the base path. Each
 * measurement's serialized data is stored as a file in LiteDB file storage, and an entry in the
 * "infos" collection points to that file. Entries are grouped by a unit key built from a
 * configured, initialized spectral unit, and listings and lookups by unit go through that key.
 * Adding writes the data first, then inserts the entry in a transaction, then passes the unit's
 * matching entries to a thinning strategy that deletes through the public delete method. Most
 * public methods serialize on a lock over the database object, and a separate import moves older
 * .srm files from the folder tree into the database and removes their folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using LiteDB;
using System.IO;
using CALREFEN.Common.Serialization;
using CALREFEN.Common.Constants;
using ReferenceHistory = CALREFEN.Referencing.DatabaseReferenceHistoryService;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Note: Since this class may be used in a concurrent way, each public method needs to be thread-safe. Lock on <see cref="_db"/> before doing anything.
    /// </summary>
    public sealed class DatabaseReferenceHistoryService : IReferenceHistoryServiceV2, IDisposable
    {
        /// <summary>
        /// Root folder: the database sits at References/References.db below it, and the import
        /// scans the same References folder for older .srm files.
        /// </summary>
        private readonly string _basePath;
        /// <summary>
        /// Configured units paired with their process controller name; only initialized spectral
        /// units among them produce a unit key.
        /// </summary>
        private readonly IEnumerable<(string ProcessControllerName, IMeasurementUnit MeasurementUnit)> _measurementUnits;

        private readonly LiteDatabase _db;
        /// <summary>
        /// One entry per stored measurement; its ReferenceDataFileId points to the serialized data
        /// in file storage.
        /// </summary>
        private readonly ILiteCollection<DatabaseReferenceHistoryInfoEntry> _infosCollection;
        /// <summary>
        /// Set to true by the private AddToHistory only after the entry is committed. That method
        /// logs and swallows its errors, so ImportOldReferences reads this flag to learn whether
        /// the store worked.
        /// </summary>
        private bool _lastAddStored;

        private const string InfosCollectionName = "infos";

        public DatabaseReferenceHistoryService(string basePath, IEnumerable<(string ProcessControllerName, IMeasurementUnit MeasurementUnit)> measurementUnits)
        {
            _basePath = basePath;
            _measurementUnits = measurementUnits;

            // Creates the References folder so LiteDB can create the database file on first use.
            if (!Directory.Exists(Path.GetDirectoryName(DbPath)))
                Directory.CreateDirectory(Path.GetDirectoryName(DbPath));

            // Shared mode lets other LiteDB instances open the same file rather than one instance
            // holding it exclusively.
            var connectionString = new ConnectionString(DbPath)
            {
                Connection = ConnectionType.Shared,
            };

            _db = new LiteDatabase(connectionString)
            {
                UtcDate = true,
            };
            _db.Mapper.TrimWhitespace = false;
            // Enum fields such as ToleranceLevel are stored as their numeric values.
            _db.Mapper.EnumAsInteger = true;
            // DateTime is stored as UTC ticks in an Int64 rather than as a BSON date, which keeps
            // full tick precision. The import's exact Timestamp comparison depends on that
            // precision, and values are read back with DateTimeKind.Utc.
            _db.Mapper.RegisterType(value => value.ToUniversalTime().Ticks, bson => new DateTime(bson.AsInt64, DateTimeKind.Utc));

            _infosCollection = _db.GetCollection<DatabaseReferenceHistoryInfoEntry>(InfosCollectionName);
            // Non-unique index, because many entries share one unit key and most queries filter on
            // it.
            _infosCollection.EnsureIndex(x => x.UnitKey, false);

            Logger.Trace(nameof(ReferenceHistory), $"Initialized reference history. Database contains {_infosCollection.Count()} measurements.");
        }

        public void Dispose() => _db.Dispose();

        public void AddToHistory(ReferenceMeasurementResultBase referenceMeasurementResult)
        {
            lock (_db)
            {
                // The cast throws for any result that is not a spectral one.
                var spectralResult = (SpectralReferenceMeasurementResult)referenceMeasurementResult;

                if (!_measurementUnits.Any())
                    throw new ArgumentException("No configured units in reference history.");

                // A unit matches only if it is configured, spectral and initialized, with the same
                // controller name and unit name.
                if (!TryGetUnitKey(spectralResult.ProcessControllerName, spectralResult.MeasurementUnitName, out var unitKey, out var unit))
                    throw new ArgumentException($"Tried to add reference measurement for unknown or uninitialized unit '{spectralResult.MeasurementUnitName}'.");

                // Results taken under another profile than the unit's current one are refused,
                // since the profile is part of the unit key.
                if (unit.ProfileName != spectralResult.ProfileName)
                    throw new ArgumentException($"Tried to add reference measurement for different profile than unit's profile ('{unit.ProfileName}' != '{spectralResult.ProfileName}').");

                AddToHistory(spectralResult, unitKey, unit);
            }
        }
        /// <summary>
        /// Stores without locking or validating, so callers must hold the lock. The unit may be
        /// null when the import falls back to a folder name; the entry then records "???" and
        /// Guid.Empty. Errors are logged, not thrown.
        /// </summary>
        private void AddToHistory(SpectralReferenceMeasurementResult result, string unitKey, ISpectralMeasurementUnit unit)
        {
            _lastAddStored = false;
            try
            {
                // The data file gets its own id, which the entry keeps so it can load or delete
                // the data later.
                var objectId = ObjectId.NewObjectId();
                try
                {
                    using (var writer = _db.GetStorage<ObjectId>().OpenWrite(objectId, "reference.srm"))
                    {
                        var srmFile = new SpectralReferenceMeasurementsFile(result);
                        srmFile.Save(writer);
                    }
                }
                catch
                {
                    // Removes any partly written data file, then rethrows so the outer catch logs
                    // the error and no entry is inserted.
                    _db.GetStorage<ObjectId>().Delete(objectId);
                    throw;
                }

                // The entry copies every field used for listing and filtering, so overviews never
                // load data files. A result that was not used is recorded as rejected.
                var info = new DatabaseReferenceHistoryInfoEntry
                {
                    Id = ObjectId.NewObjectId(),

                    ReferenceDataFileId = objectId,

                    DeviceSerial = unit?.DeviceSerial ?? "???",
                    MeasurementUnitId = unit?.UniqueID ?? Guid.Empty,
                    MeasurementUnitName = result.MeasurementUnitName,
                    ProcessControllerName = result.ProcessControllerName,
                    ProfileName = result.ProfileName,
                    ReferenceMeasurementType = result.ReferenceMeasurementType,
                    Rejected = !result.Used,
                    Timestamp = result.Timestamp,
                    ToleranceLevel = result.ToleranceLevel,
                    UnitKey = unitKey,
                };

                // Only the entry insert runs inside the transaction; the data file was written
                // before it.
                _db.BeginTrans();

                _infosCollection.Insert(info);

                _db.Commit();
                _lastAddStored = true;

                Logger.Trace(nameof(ReferenceHistory), $"Added reference measurement to history: {info}.");

                // Entries of the same unit, measurement type and tolerance level, newest first,
                // reduced to (id, timestamp) pairs for thinning.
                var cleanupEntries = _infosCollection.FindAll()
                    .Where(x => x.UnitKey == unitKey && x.ReferenceMeasurementType == result.ReferenceMeasurementType && x.ToleranceLevel == result.ToleranceLevel)
                    .OrderByDescending(x => x.Timestamp)
                    .Select(x => (Id: x.Id.ToString(), x.Timestamp))
                    .ToList();
                // Deletions go through DeleteReferenceMeasurementFromHistory, which locks _db
                // again; C# locks are reentrant on the same thread, so this does not block.
                DatabaseReferenceHistoryThinningStrategy.Apply(cleanupEntries, DeleteReferenceMeasurementFromHistory);
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(ReferenceHistory), $"Error while adding reference measurement: {ex.GetWellFormatedExceptionTree()}");
            }
        }

        /// <summary>
        /// Returns null for an unknown or uninitialized unit; otherwise up to two results. Example:
        /// Internal accepted at 10:00, ExternalMin rejected at 11:00, ExternalMax accepted at 09:00
        /// gives ExternalMax 09:00 then Internal 10:00. A data file that fails to load adds null to
        /// the list.
        /// </summary>
        public IEnumerable<ReferenceMeasurementResultBase> GetLastValidReferences(string processControllerName, string measurementUnitName)
        {
            lock (_db)
            {
                if (!TryGetUnitKey(processControllerName, measurementUnitName, out string unitKey, out _))
                    return null;

                var results = new List<ReferenceMeasurementResultBase>();

                // Skip 0 and limit int.MaxValue return every entry of the unit, and the filter and
                // ordering then run in memory.
                var latestValidExternal = _infosCollection.Find(x => x.UnitKey == unitKey, 0, int.MaxValue)
                    .Where(x => !x.Rejected && (x.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin) || x.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax)))
                    .OrderByDescending(x => x.Timestamp)
                    .FirstOrDefault();
                if (latestValidExternal != null)
                    results.Add(GetReferenceMeasurementResult(latestValidExternal));

                // HasFlag tests single flags, so an entry whose type carries both an external and
                // an internal flag can supply both results.
                var latestValidInternal = _infosCollection.Find(x => x.UnitKey == unitKey, 0, int.MaxValue)
                    .Where(x => !x.Rejected && x.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
                    .OrderByDescending(x => x.Timestamp)
                    .FirstOrDefault();
                if (latestValidInternal != null)
                    results.Add(GetReferenceMeasurementResult(latestValidInternal));

                return results;
            }
        }
        public NamedByteData GetSnapshot()
        {
            lock (_db)
            {
                // Reads the whole database file as bytes while holding the lock, so no write from
                // this instance runs at the same time.
                return NamedByteData.Load(DbPath);
            }
        }

        public ReferenceMeasurementsInfo[] GetHistoryOverview()
        {
            lock (_db)
            {
                // Maps each key of an initialized configured unit to its position in configuration
                // order. Distinct runs before numbering, so two units sharing a key get one
                // position.
                var initializedUnitKeys = _measurementUnits
                    .Select(x =>
                    {
                        return TryGetUnitKey(x.ProcessControllerName, x.MeasurementUnit.Name, out var unitKey, out var _) ? unitKey : null;
                    })
                    .Where(x => x != null).Distinct()
                    .Select((x, i) => (Key: x, Order: i))
                    .ToDictionary(x => x.Key, x => x.Order);

                // One summary per unit key, with descriptive fields taken from the group's first
                // entry. WorstLatestToleranceLevel takes the newest entry of each measurement type
                // and keeps the highest tolerance value among them. Example: newest Internal is
                // Warning and newest ExternalMin is lower, so the result is Warning.
                var infos = _infosCollection.FindAll()
                    .GroupBy(x => x.UnitKey)
                    .Select(g => new ReferenceMeasurementsInfo
                    {
                        UnitKey = g.First().UnitKey,
                        MeasurementUnitId = g.First().MeasurementUnitId,
                        ProfileName = g.First().ProfileName,
                        DeviceSerial = g.First().DeviceSerial,
                        ProcessControllerName = g.First().ProcessControllerName,
                        MeasurementUnitName = g.First().MeasurementUnitName,

                        IsInitialized = initializedUnitKeys.ContainsKey(g.First().UnitKey),

                        FirstTimestamp = g.Min(x => x.Timestamp),
                        LastTimestamp = g.Max(x => x.Timestamp),

                        Count = g.Count(),
                        WarningCount = g.Count(x => x.ToleranceLevel == ToleranceLevel.Warning),
                        ErrorCount = g.Count(x => x.ToleranceLevel == ToleranceLevel.Error),
                        RejectedCount = g.Count(x => x.Rejected),

                        WorstLatestToleranceLevel = g.GroupBy(x => x.ReferenceMeasurementType).Select(x => x.OrderByDescending(y => y.Timestamp).First()).Select(x => x.ToleranceLevel).Max()
                    })
                    .ToList();
                // Configured units come first in configuration order, and all others share
                // int.MaxValue. Example: A at 0, B at 1, and unconfigured C and D sort as A, B,
                // then C and D by last timestamp.
                infos.Sort((x, y) =>
                {
                    int xOrder = initializedUnitKeys.TryGetValue(x.UnitKey, out int xOrderTmp) ? xOrderTmp : int.MaxValue;
                    int yOrder = initializedUnitKeys.TryGetValue(y.UnitKey, out int yOrderTmp) ? yOrderTmp : int.MaxValue;
                    if (xOrder != yOrder)
                        return xOrder.CompareTo(yOrder);
                    // Negated comparison puts the newer LastTimestamp first.
                    return -x.LastTimestamp.CompareTo(y.LastTimestamp);
                });
                return infos.ToArray();
            }
        }
        /// <summary>
        /// Lists every entry of the key as a light summary without loading data files; an unknown
        /// key gives an empty array.
        /// </summary>
        public ReferenceMeasurementQuickInfo[] GetHistory(string unitKey)
        {
            ReferenceMeasurementQuickInfo ToQuickInfo(DatabaseReferenceHistoryInfoEntry info)
            {
                return new ReferenceMeasurementQuickInfo
                {
                    Id = info.Id.ToString(),
                    MeasurementUnitName = info.MeasurementUnitName,
                    ProcessControllerName = info.ProcessControllerName,
                    ReferenceMeasurementType = info.ReferenceMeasurementType,
                    Rejected = info.Rejected,
                    Timestamp = info.Timestamp,
                    ToleranceLevel = info.ToleranceLevel,
                };
            }

            lock (_db)
            {
                return _infosCollection.Find(x => x.UnitKey == unitKey, 0, int.MaxValue)
                    .Select(ToQuickInfo).ToArray();
            }
        }

        public string GetUnitKeyForInitializedMeasurementUnit(string processControllerName, string measurementUnitName)
        {
            lock (_db)
            {
                // Null when the unit is unknown, not spectral or not initialized.
                return TryGetUnitKey(processControllerName, measurementUnitName, out var unitKey, out var _) ? unitKey : null;
            }
        }

        public ReferenceMeasurementResultBase GetReferenceMeasurementFromHistory(string id)
        {
            lock (_db)
            {
                // The ObjectId constructor throws for text that is not a valid id, whereas a valid
                // but unknown id returns null.
                var objectId = new ObjectId(id);
                var info = _infosCollection.FindOne(x => x.Id == objectId);
                return info == null ? null : GetReferenceMeasurementResult(info);
            }
        }
        /// <summary>
        /// Deletes the data file first, then the entry in a transaction. An unknown id returns
        /// silently, and errors, including an unparsable id, are only logged.
        /// </summary>
        public void DeleteReferenceMeasurementFromHistory(string id)
        {
            lock (_db)
            {
                try
                {
                    var objectId = new ObjectId(id);
                    var info = _infosCollection.FindOne(x => x.Id == objectId);

                    if (info == null)
                        return;

                    _db.GetStorage<ObjectId>().Delete(info.ReferenceDataFileId);

                    _db.BeginTrans();

                    _infosCollection.Delete(info.Id);

                    _db.Commit();

                    Logger.Trace(nameof(ReferenceHistory), $"Deleted reference measurement from history: {info}.");
                }
                catch (Exception ex)
                {
                    Logger.Error(nameof(ReferenceHistory), $"Error while deleting reference measurement: {ex.GetWellFormatedExceptionTree()}");
                }
            }
        }

        private string DbPath => Path.Combine(_basePath, "References", "References.db");
        /// <summary>
        /// Resolves a configured, initialized spectral unit and derives its key; returns false with
        /// a null key and unit when none matches.
        /// </summary>
        private bool TryGetUnitKey(string processControllerName, string measurementUnitName, out string unitKey, out ISpectralMeasurementUnit unit)
        {
            // A null controller name is treated as empty, so it matches units configured with an
            // empty name.
            processControllerName = processControllerName ?? "";

            // With no match, FirstOrDefault yields the default tuple, whose MeasurementUnit is
            // null, so the cast gives null instead of throwing.
            unit = (ISpectralMeasurementUnit)_measurementUnits
                .FirstOrDefault(x => x.ProcessControllerName == processControllerName && x.MeasurementUnit is ISpectralMeasurementUnit spectralMeasurementUnit && spectralMeasurementUnit.IsInitialized && spectralMeasurementUnit.Name == measurementUnitName)
                .MeasurementUnit;

            if (unit == null)
            {
                unitKey = null;
                return false;
            }

            var profileName = unit?.ProfileName ?? measurementUnitName;
            var deviceSerial = unit.GetUnitParameter().ToSpectralUnitParameter().DeviceSerial;

            // Joins id, serial and profile with spaces, converts the text to bytes through
            // GenerateFromString and ToByteArray, and Base64-encodes them. Characters invalid in
            // paths become "_" and trailing '=' padding is trimmed, so the key can also serve as a
            // folder name.
            unitKey = FileSystemUtility.RemoveInvalidFilePathCharacters(Convert.ToBase64String($"{ unit.UniqueID } { deviceSerial } { profileName }".GenerateFromString().ToByteArray()), "_").TrimEnd('=');

            return true;

        }

        /// <summary>
        /// Logs and returns null when the data file cannot be opened or deserialized, so callers
        /// get null instead of an exception.
        /// </summary>
        private ReferenceMeasurementResultBase GetReferenceMeasurementResult(DatabaseReferenceHistoryInfoEntry info)
        {
            try
            {
                using (var stream = _db.GetStorage<ObjectId>().OpenRead(info.ReferenceDataFileId))
                {
                    return BinarySerializableObjectBase<SpectralReferenceMeasurementsFile>.Load(stream).ReferenceMeasurement;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(ReferenceHistory), $"Error while loading reference measurement: {info}\r\n{ex.GetWellFormatedExceptionTree()}");
                return null;
            }
        }

        /// <summary>
        /// Imports every .srm file below References into the database and deletes each imported
        /// file's folder. Files that fail stay on disk for a later run.
        /// </summary>
        public void ImportOldReferences()
        {
            var basePath = Path.Combine(_basePath, "References");
            // The recursive search with the .srm pattern leaves References.db itself out.
            var importedFilePaths = Directory.EnumerateFiles(basePath, "*.srm", SearchOption.AllDirectories).ToList();
            if (!importedFilePaths.Any())
            {
                Logger.Trace(nameof(ReferenceHistory), "No old references found to import.");
                return;
            }

            Logger.Trace(nameof(ReferenceHistory), $"Found {importedFilePaths.Count} old references to import.");

            var importedUnitKeys = new HashSet<string>();
            foreach (var filePath in importedFilePaths)
            {
                try
                {
                    var result = (SpectralReferenceMeasurementResult)BinarySerializableObjectBase<SpectralReferenceMeasurementsFile>.Load(filePath).ReferenceMeasurement;

                    var directory = new DirectoryInfo(Path.GetDirectoryName(filePath));
                    // Without a matching unit, the key is the name of the folder three levels
                    // above the file's folder. Example: References/K/x/y/z/reference.srm uses
                    // directory z, whose parents y, x and K give key "K".
                    if (!TryGetUnitKey(result.ProcessControllerName, result.MeasurementUnitName, out var unitKey, out var measurementUnit))
                        unitKey = directory.Parent.Parent.Parent.Name;

                    Logger.Trace(nameof(ReferenceHistory), $"Loaded old reference measurement from: '{filePath}'.");

                    // Key, timestamp and type identify an already imported measurement, so a rerun
                    // after a partial import does not add it twice.
                    if (_infosCollection.FindOne(x => x.UnitKey == unitKey && x.Timestamp == result.Timestamp && x.ReferenceMeasurementType == result.ReferenceMeasurementType) == null)
                    {
                        lock (_db)
                        {
                            AddToHistory(result, unitKey, measurementUnit);
                            // Throwing here skips the folder deletion, so the file is kept for the
                            // next import.
                            if (!_lastAddStored)
                                throw new InvalidOperationException("Reference measurement could not be stored in history.");
                        }
                    }
                    else
                    {
                        Logger.Trace(nameof(ReferenceHistory), $"Old reference measurement from '{filePath}' already existing in history.");
                    }

                    // Deletes the file's whole folder, both for newly stored measurements and for
                    // ones already in history.
                    directory.Delete(true);
                    Logger.Trace(nameof(ReferenceHistory), $"Deleted old reference measurement directory '{directory}'.");

                    importedUnitKeys.Add(unitKey);
                }
                catch (Exception ex)
                {
                    Logger.Error(nameof(ReferenceHistory), $"Error while importing old reference measurement: '{filePath}'\r\n" + ex.GetWellFormatedExceptionTree());
                }
            }
            // Afterwards each touched unit folder under References is removed once it holds no
            // .srm files.
            foreach (var unitKey in importedUnitKeys)
            {
                try
                {
                    var path = Path.Combine(basePath, unitKey);
                    if (!Directory.EnumerateFiles(path, "*.srm", SearchOption.AllDirectories).Any())
                    {
                        Directory.Delete(path, true);
                        Logger.Trace(nameof(ReferenceHistory), $"Deleted old reference measurements directory: unitKey = {unitKey}.");
                    }
                    else
                    {
                        Logger.Trace(nameof(ReferenceHistory), $"Skipped delete of old reference measurements directory (still contains measurements): unitKey = {unitKey}.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(nameof(ReferenceHistory), $"Error while deleting old reference measurements directory: unitKey = {unitKey}\r\n" + ex.GetWellFormatedExceptionTree());
                }
            }
            Logger.Trace(nameof(ReferenceHistory), $"Import of old references completed.");
        }
    }
}
