/*
 * Stores reference measurements for one device serial and profile on disk, in four folders
 * (accepted or rejected, external or internal), and mirrors each folder in memory as a queue of
 * entries, each holding a folder path and a small quick-info summary. The constructor first moves
 * older folder layouts to the current names. It then fills the queues from disk in name order and
 * loads the saved energy trend files. Add writes a measurement into a timestamp folder and
 * enqueues it, and deletes the oldest folders beyond MaxItems; for external results it then
 * extends the Max and Mean energy trends under SignalTrends. Lookups read the queues under a lock
 * on each queue and load the full measurement file only on request, and GetSnapshot streams every
 * stored file as a relative name plus its bytes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Serialization;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Toolkit.Process.Referencing
{
  /// <summary>
  /// Each of the four queues is locked around every read or change of it, so a queue object is its
  /// own guard; the trend list is guarded by locking _energyTrends.
  /// </summary>
  public class ReferenceMeasurementRepository
  {
    #region fields

    /// <summary>
    /// Summary file written next to reference.srm in each timestamp folder, so the constructor can
    /// fill the queues without deserializing full measurement files.
    /// </summary>
    private const string QuickInfoFileName = "reference.qi";

    /// <summary>
    /// Entries run oldest first: PrepareDirectory enqueues folders sorted by name and AddToQueue
    /// appends at the tail, so the last element is taken as the newest and Dequeue removes the
    /// oldest.
    /// </summary>
    private readonly Queue<ReferenceInfo> _validExternalReferences = new Queue<ReferenceInfo>();
    private readonly Queue<ReferenceInfo> _validInternalReferences = new Queue<ReferenceInfo>();
    /// <summary>
    /// Results whose Used flag is false are routed to the rejected queues and folders by GetQueue
    /// and GetSubDirectory.
    /// </summary>
    private readonly Queue<ReferenceInfo> _rejectedExternalReferences = new Queue<ReferenceInfo>();
    private readonly Queue<ReferenceInfo> _rejectedInternalReferences = new Queue<ReferenceInfo>();

    /// <summary>
    /// Each trend is found by spectral range, channel type and trend type (Max or Mean); trends are
    /// loaded from .etcx files at construction and extended by CollectTrends.
    /// </summary>
    private readonly List<EnergyTrend> _energyTrends = new List<EnergyTrend>();

    #endregion

    #region properties

    /// <summary>
    /// QuickInfo is null when neither the summary nor the full file could be loaded; GetQuickInfos
    /// drops such entries and timestamp lookups never match them.
    /// </summary>
    private class ReferenceInfo
    {
      public string FullDirectoryName { get; set; }
      public ReferenceMeasurementQuickInfo QuickInfo { get; set; }
    }

    /// <summary>
    ///   Maximum of references per Level (Internal/External, Accepted/Rejected)
    /// </summary>
    public int MaxItems { get; }

    /// <summary>
    /// Ends with the encoded profile folder; for example base "C:\Data", serial "S1" and profile
    /// "P" give "C:\Data\References\S1\P" if the encoding leaves those names unchanged.
    /// </summary>
    public string BaseDirectory { get; }

    public IMeasurementUnit MeasurementUnit { get; }
    public string RejectedExternalDirectory { get;  set; }
    public string RejectedInternalDirectory { get;  set; }
    public string AcceptedExternalDirectory { get;  set; }
    public string AcceptedInternalDirectory { get;  set; }

    #endregion

    public IEnumerable<ReferenceMeasurementResultBase> GetReferences()
    {
      return null;
    }

    /// <summary>
    /// Keeps at most 20 folders per queue.
    /// </summary>
    public ReferenceMeasurementRepository(string baseDirectory, IMeasurementUnit measurementUnit)
        : this(baseDirectory, measurementUnit, 20)
    {

    }


    #region constructor

    /// <summary>
    /// Errors while preparing folders or loading trends are logged and swallowed, so the instance
    /// is still built but may hold fewer entries. For example, if the accepted internal folder
    /// cannot be read, the two rejected queues also stay empty, because the remaining
    /// PrepareDirectory calls are skipped.
    /// </summary>
    public ReferenceMeasurementRepository(string baseDirectory, IMeasurementUnit measurementUnit, int maxItems)
    {
      // Null when the unit is not spectral; the last folder level is then the encoded empty
      // string.
      var profile = (measurementUnit as ISpectralMeasurementUnit)?.ProfileName;
      var deviceSerial = measurementUnit.GetUnitParameter().ToSpectralUnitParameter()?.DeviceSerial ?? "";

      // Check legacy base directory, rename if needed
      var legacyBaseDirectory = Path.Combine(baseDirectory, "References\\" + FileSystemUtility.EncodeFilename(measurementUnit.Name) + " " + FileSystemUtility.EncodeFilename(deviceSerial));
      // The older layout named the device folder "<unit name> <serial>"; it is moved only when the
      // new serial-only folder does not exist yet, so data already in the new place is left
      // untouched.
      BaseDirectory = Path.Combine(baseDirectory, "References\\" + FileSystemUtility.EncodeFilename(deviceSerial));
      if (Directory.Exists(legacyBaseDirectory) && !Directory.Exists(BaseDirectory))
      {
        try
        {
          Directory.Move(legacyBaseDirectory, BaseDirectory);
        }
        catch (Exception e)
        {
          Logger.Error("Unable to rename reference measurements directory \"" + legacyBaseDirectory + "\": " + e.Message);
        }
      }
      // The profile level is appended after the move, so the migration above moves the whole
      // device folder with all of its profiles.
      BaseDirectory = Path.Combine(BaseDirectory, FileSystemUtility.EncodeFilename(profile ?? ""));
      // An old "Valid" folder is renamed to "Accepted"; if "Accepted" already exists the move
      // throws, the error is only logged, and both folders remain.
      if (Directory.Exists(BaseDirectory + "\\Valid"))
      {
        try
        {
          Directory.Move(BaseDirectory + "\\Valid", BaseDirectory + "\\Accepted");
        }
        catch (Exception e)
        {
          Logger.Error("Unable to rename reference measurements directory \"" + BaseDirectory + "\\Valid\": " + e.Message);
        }
      }


      // These paths must be set before PrepareDirectory and GetSubDirectory use them.
      AcceptedExternalDirectory = Path.Combine(BaseDirectory, "Accepted\\Ext");
      AcceptedInternalDirectory = Path.Combine(BaseDirectory, "Accepted\\Int");
      RejectedExternalDirectory = Path.Combine(BaseDirectory, "Rejected\\Ext");
      RejectedInternalDirectory = Path.Combine(BaseDirectory, "Rejected\\Int");

      MaxItems = maxItems;
      MeasurementUnit = measurementUnit;

      try
      {
        // The first exception aborts the remaining calls in this block.
        PrepareDirectory(AcceptedExternalDirectory, _validExternalReferences);
        PrepareDirectory(AcceptedInternalDirectory, _validInternalReferences);

        PrepareDirectory(RejectedExternalDirectory, _rejectedExternalReferences);
        PrepareDirectory(RejectedInternalDirectory, _rejectedInternalReferences);

      }
      catch (Exception exception)
      {
        Logger.Error(nameof(ReferenceMeasurementRepository), "Could not initialize repository: " + exception.GetWellFormatedExceptionTree());
      }

      try
      {
        // Reads through GetTrendDirectory, which creates SignalTrends if it is missing.
        LoadEnergyTrends();
      }
      catch (Exception exception)
      {
        Logger.Error(nameof(ReferenceMeasurementRepository), "Could not load energy trend from repository: " + exception.GetWellFormatedExceptionTree());
      }
    }

    #endregion


    #region init

    /// <summary>
    ///   Prepare a directory with sub-directories as queue
    /// </summary>
    /// <param name="directory">Directory that should be prepared</param>
    /// <param name="directoryQueue">The directory queue the directory should be added to</param>
    private static void PrepareDirectory(string directory, Queue<ReferenceInfo> directoryQueue)
    {
      // CreateDirectory also creates the missing Accepted or Rejected parent and the profile
      // folders.
      if (!Directory.Exists(directory))
      {
        Directory.CreateDirectory(directory);
      }

      var directoryInfo = new DirectoryInfo(directory);
      // Sorting by name puts timestamp-named folders oldest first, which the newest-at-tail rule
      // of the queues relies on.
      var orderedDirectoryInfos = directoryInfo.EnumerateDirectories().OrderBy(d => d.Name).ToList();
      lock (directoryQueue)
      {
        foreach (var subDirectory in orderedDirectoryInfos)
        {
          // The quick info may be rebuilt from reference.srm here when reference.qi is missing.
          directoryQueue.Enqueue(new ReferenceInfo { FullDirectoryName = subDirectory.FullName, QuickInfo = TryLoadOrCreateQuickInfoFile(subDirectory.FullName) });
        }
      }
    }

    #endregion

    /// <summary>
    /// External is tested before Internal, so a type with both flags returns the newest accepted
    /// external reference if any exists. If that newest external entry cannot be loaded, the method
    /// returns null without trying internal. Only the accepted queues are searched.
    /// </summary>
    public ReferenceMeasurementResultBase GetLastValidReference(ReferenceMeasurementType referenceMeasurementType,
                                                                string profileName)
    {
      // Load from filesystem

      // Load valid external reference measurement
      if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.External))
      {
        lock (_validExternalReferences)
        {
          var lastExtReferences = _validExternalReferences.LastOrDefault(); // Contains the newest reference measurement at the end of the queue
          if (lastExtReferences != null)
          {
            // The full file is loaded while the queue lock is held, so an Add to the same queue
            // waits until the load finishes.
            return TryLoadOrRenameReferenceFile(lastExtReferences.FullDirectoryName);
          }
        }
      }

      // Load valid internal reference measurement
      if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
      {
        lock (_validInternalReferences)
        {
          var lastIntReferences = _validInternalReferences.LastOrDefault(); // Contains the newest reference measurement at the end of the queue
          if (lastIntReferences != null)
          {
            return TryLoadOrRenameReferenceFile(lastIntReferences.FullDirectoryName);
          }
        }
      }

      // If nothing could be found or loaded, return null
      return null;
    }


    #region TryLoadQuickInfo

    /// <summary>
    /// Returns null without renaming when reference.srm is absent. An unloadable file is renamed
    /// with an "_unloadable" suffix, so later calls see it as absent and do not retry. A failed
    /// rename is only logged as a warning.
    /// </summary>
    private static ReferenceMeasurementResultBase TryLoadOrRenameReferenceFile(string fullDirectoryName)
    {
      /* Try loading full info */
      string fullReferenceFileName = "?";
      try
      {
        fullReferenceFileName = Path.Combine(fullDirectoryName, "reference.srm");
        if (File.Exists(fullReferenceFileName))
        {
          return (BinarySerializableObjectBase<SpectralReferenceMeasurementsFile>.Load(fullReferenceFileName)).ReferenceMeasurement;
        }
      }
      catch (Exception e)
      {
        Logger.Warning(nameof(ReferenceMeasurementRepository), "Unable to load file " + fullReferenceFileName + ", trying renaming of the file: " + e.GetWellFormatedExceptionTree());
        try
        {
          File.Move(fullReferenceFileName, fullReferenceFileName + "_unloadable");
        }
        catch (Exception fileRenamingException)
        {
          Logger.Warning(nameof(ReferenceMeasurementRepository), "Unable to rename file " + fullReferenceFileName + ": " + fileRenamingException.GetWellFormatedExceptionTree());
        }
      }
      return null;
    }

    /// <summary>
    /// A missing reference.qi is rebuilt from reference.srm and written back, so a folder with
    /// neither file yields null. An existing but unreadable summary is renamed with "_unloadable"
    /// and null is returned; on a later construction it is then rebuilt from reference.srm.
    /// </summary>
    private static ReferenceMeasurementQuickInfo TryLoadOrCreateQuickInfoFile(string fullDirectoryName)
    {
      //Try loading quick info
      string fullQiFileName = "?";
      try
      {
        fullQiFileName = Path.Combine(fullDirectoryName, QuickInfoFileName);
        if (!File.Exists(fullQiFileName))
        {
          var rmr = TryLoadOrRenameReferenceFile(fullDirectoryName);
          if (rmr == null) { return null; }
          // Also writes the new summary to disk before returning it.
          return CreateAndSaveQuickInfo(fullDirectoryName, rmr);
        }
        else
        {
          var serializer = new DataContractSerializer(typeof(ReferenceMeasurementQuickInfo));
          using (var fs = new FileStream(fullQiFileName, FileMode.Open))
          {
            return (ReferenceMeasurementQuickInfo)serializer.ReadObject(fs);
          }
        }
      }
      catch (Exception e)
      {
        Logger.Warning(nameof(ReferenceMeasurementRepository), "Unable to load quick info file " + fullQiFileName + ", trying renaming of the file: " + e.GetWellFormatedExceptionTree());
        try
        {
          File.Move(fullQiFileName, fullQiFileName + "_unloadable");
        }
        catch (Exception fileRenamingException)
        {
          Logger.Warning(nameof(ReferenceMeasurementRepository), "Unable to rename quick info file " + fullQiFileName + ": " + fileRenamingException.GetWellFormatedExceptionTree());
        }
      }
      return null;
    }

    /// <summary>
    /// Rejected is the inverse of Used, matching the accepted or rejected folder that
    /// GetSubDirectory picks. A failed write is only logged and the in-memory summary is still
    /// returned, so the queue entry stays usable; if no file was left behind, it is rebuilt from
    /// reference.srm on a later start.
    /// </summary>
    private static ReferenceMeasurementQuickInfo CreateAndSaveQuickInfo(string fullDirectoryName, ReferenceMeasurementResultBase rm)
    {
      var qi =
          new ReferenceMeasurementQuickInfo
          {
            ReferenceMeasurementType = rm.ReferenceMeasurementType,
            Timestamp = rm.Timestamp,
            MeasurementUnitName = rm.MeasurementUnitName,
            ToleranceLevel = rm.ToleranceLevel,
            ProcessControllerName = rm.ProcessControllerName,
            Rejected = !rm.Used
          };

      string fullQiFileName = "?";
      try
      {
        fullQiFileName = Path.Combine(fullDirectoryName, QuickInfoFileName);
        var serializer = new DataContractSerializer(typeof(ReferenceMeasurementQuickInfo));
        // FileMode.Create replaces any existing summary in the folder.
        using (var fs = new FileStream(fullQiFileName, FileMode.Create))
        {
          serializer.WriteObject(fs, qi);
        }
      }
      catch (Exception exception)
      {
        Logger.Warning(nameof(ReferenceMeasurementRepository), "Unable to save quick info file " + fullQiFileName + ": " + exception.GetWellFormatedExceptionTree());
      }

      return qi;
    }

    #endregion



    #region add, remove

    /// <summary>
    ///   Adds a complete reference measurement to the repository
    /// </summary>
    /// <param name="referenceMeasurementResult">Completed result</param>
    public void Add(ReferenceMeasurementResultBase referenceMeasurementResult)
    {
      // Only spectral results are stored; any other result type is ignored without a log entry.
      var srmr = referenceMeasurementResult as SpectralReferenceMeasurementResult;
      if (srmr == null)
      {
        return;
      }

      // Null for a type with none of the ExternalMax, ExternalMin or Internal flags;
      // CreateDirectory then throws and the catch below logs it, and the rollback delete fails and
      // is logged too. Two results with the same timestamp string share one folder: the files are
      // overwritten and the queue gets a second entry for it.
      string subDirectory = GetSubDirectory(referenceMeasurementResult);
      // On any failure the whole timestamp folder is deleted as rollback. A failure in
      // UpdateEnergyTrends is only logged, so the queued entry keeps its folder.
      try
      {
        Directory.CreateDirectory(subDirectory);
        // Both files are saved before the queue entry is added, so a failed save never leaves an
        // entry in memory.
        SaveReferencesAsAspectFiles(subDirectory, srmr);
        var spectralReferenceMeasurementsFile = new SpectralReferenceMeasurementsFile(srmr);

        string fullDirectoryName = Path.Combine(subDirectory, "reference.srm");
        spectralReferenceMeasurementsFile.Save(fullDirectoryName);

        // Also writes reference.qi and may delete the oldest folders beyond MaxItems; when
        // GetQueue returns null nothing is queued and no error is raised.
        AddToQueue(GetQueue(referenceMeasurementResult), srmr, subDirectory);

        try
        {
          // Runs only after the measurement is stored and queued.
          UpdateEnergyTrends(srmr);
        }
        catch (Exception te)
        {
          Logger.Error(nameof(ReferenceMeasurementRepository), "Error while updating energy trends: " + te.GetWellFormatedExceptionTree());
        }
      }
      catch (Exception e)
      {
        Logger.Error(nameof(ReferenceMeasurementRepository), "Error while saving reference measurement in the repository: " + e.GetWellFormatedExceptionTree());
        try
        {
          Directory.Delete(subDirectory, true);
        }
        catch (Exception de)
        {
          Logger.Error(nameof(ReferenceMeasurementRepository), "Error while rolling back directory: " + de.GetWellFormatedExceptionTree());
        }
      }

    }

    /// <summary>
    /// Writes one .dat file per source, named by module serial and the source type of its first
    /// spectrum, or Unspecified if there is none. Null RawData writes nothing. Two sources with the
    /// same serial and type map to one name, and the later one replaces the earlier.
    /// </summary>
    public static void SaveReferencesAsAspectFiles(string directory, SpectralReferenceMeasurementResult srmr)
    {
      foreach (var ssc in srmr.RawData ?? new List<SpectrumSourceCompensationData>())
      {
        var serial = ssc.ModuleSerial;
        var sourceType = ssc.FirstOrDefault()?.ExtendedInfo?.SourceType ?? SpectralMeasurementChannelType.Unspecified;
        SpectrumSourceCompensation.SaveReferencesInternal(Path.Combine(directory, $"{serial}_{sourceType}_reference.dat"), serial, ssc);
      }
    }

    /// <summary>
    /// Each queue is copied under its own lock in turn, so the result is not one atomic view across
    /// all four. The order is accepted external, rejected external, accepted internal, rejected
    /// internal, each oldest first, with null summaries dropped.
    /// </summary>
    public ReferenceMeasurementQuickInfo[] GetQuickInfos()
    {
      // Read only access for GUI
      var all = new List<ReferenceInfo>();
      lock (_validExternalReferences)
      {
        all.AddRange(_validExternalReferences);
      }
      lock (_rejectedExternalReferences)
      {
        all.AddRange(_rejectedExternalReferences);
      }
      lock (_validInternalReferences)
      {
        all.AddRange(_validInternalReferences);
      }
      lock (_rejectedInternalReferences)
      {
        all.AddRange(_rejectedInternalReferences);
      }

      return
          all
              .Select(x => x.QuickInfo)
              .Where(x => x != null)
              .ToArray();
    }

    /// <summary>
    /// Matches the exact timestamp stored in each quick info, searching accepted before rejected,
    /// and the first match wins. A value equal to none of the listed cases, including a flag
    /// combination that is not itself one of them, returns null.
    /// </summary>
    public ReferenceMeasurementResultBase GetReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType, DateTime timestamp)
    {
      switch (referenceMeasurementType)
      {
        //There is no such string as "External" in the directory names
        //That means, External and ExternalMax, ExternalMin are Synonyms
        case ReferenceMeasurementType.ExternalMax:
        case ReferenceMeasurementType.ExternalMin:
        case ReferenceMeasurementType.External:
          // Both locks of a kind are taken in the order accepted then rejected.
          lock (_validExternalReferences)
          lock (_rejectedExternalReferences)
          {
            var fRef = _validExternalReferences.Concat(_rejectedExternalReferences).FirstOrDefault(x => x.QuickInfo?.Timestamp == timestamp);
            return fRef != null ? TryLoadOrRenameReferenceFile(fRef.FullDirectoryName) : null;
          }
        case ReferenceMeasurementType.Internal:
          lock (_validInternalReferences)
          lock (_rejectedInternalReferences)
          {
            var fRef = _validInternalReferences.Concat(_rejectedInternalReferences).FirstOrDefault(x => x.QuickInfo?.Timestamp == timestamp);
            return fRef != null ? TryLoadOrRenameReferenceFile(fRef.FullDirectoryName) : null;
          }
        case ReferenceMeasurementType.None:
        case ReferenceMeasurementType.Invalid:
        default:
          return null;
      }
    }

    /// <summary>
    /// Searches SignalTrends and its subfolders. Each unreadable file is renamed with
    /// "_unloadable_" plus the current timestamp, so it no longer matches *.etcx and is skipped on
    /// later starts. Files describing the same trend all load, and CollectTrends later extends
    /// whichever comes first in the list.
    /// </summary>
    private void LoadEnergyTrends()
    {
      lock (_energyTrends)
      {
        foreach (var trendFiles in Directory.GetFiles(GetTrendDirectory(), "*.etcx", SearchOption.AllDirectories))
        {
          try
          {
            var et = SerializableObjectBase<EnergyTrend>.Load(trendFiles);
            // Monitor locks are re-entrant, so taking this lock again on the same thread does not
            // block.
            lock (_energyTrends)
            {
              _energyTrends.Add(et);
            }
          }
          catch (Exception e)
          {
            Logger.Error(nameof(ReferenceMeasurementRepository), "Unable to load trend \"" + trendFiles + "\", file will be renamend. Error was: " + e.Message);

            try
            {
              File.Move(trendFiles, trendFiles + "_unloadable_" + FileSystemUtility.GetFileTimestampString(DateTime.Now));
            }
            catch (Exception fileRenameException)
            {
              Logger.Error(nameof(ReferenceMeasurementRepository), "Unable to rename file \"" + trendFiles + "\". Error was: " + fileRenameException.Message);
            }
          }
        }
      }
    }

    /// <summary>
    /// Creates the folder on every call where it is missing, so callers can write into it at once.
    /// </summary>
    private string GetTrendDirectory()
    {
      string trendDirectory = Path.Combine(BaseDirectory, "SignalTrends");
      if (!Directory.Exists(trendDirectory))
      {
        Directory.CreateDirectory(trendDirectory);
      }
      return trendDirectory;
    }

    /// <summary>
    /// Builds the trend file name as behaviour, " External" or " Internal", channel description,
    /// type suffix and range. For example, Dark behaviour, Bypass channel, type Internal and range
    /// Uniform give "Dark Internal (Updated)": Bypass switches to " Internal" and drops the channel
    /// part, Internal adds " (Updated)", and Uniform adds no range. ExternalMin appends its
    /// description in parentheses, and ranges other than Uniform appear in square brackets.
    /// </summary>
    static string GetReferenceResultName(ReferenceMeasurementType referenceMeasurementType,
                                                 SpectralOperationBehavior spectralOperationBehavior,
                                                 SpectralMeasurementChannelType spectralMeasurementChannelType,
                                                 SpectralRange spectralRange
      )
    {
      string meas = " " + spectralMeasurementChannelType.GetDescription();
      string smr = " [" + spectralRange.GetDescription() + "]";
      if (spectralRange == SpectralRange.Uniform)
      {
        smr = "";
      }
      string rm = " " + "External";

      string behav = string.Format("{0}", GetBehaviorString(spectralOperationBehavior));
      if (spectralMeasurementChannelType == SpectralMeasurementChannelType.Bypass)
      {
        rm = " " + "Internal";
        meas = "";
      }

      string rmTypes = "";
      if (referenceMeasurementType == ReferenceMeasurementType.ExternalMin)
      {
        rmTypes = " " + "(" + referenceMeasurementType.GetDescription() + ")";
      }

      if (referenceMeasurementType == ReferenceMeasurementType.Internal)
      {
        rmTypes = " (Updated)";
      }
      return behav + rm + meas + rmTypes + smr;
    }

    /// <summary>
    /// Both maximum behaviours map to "White"; any unlisted value falls back to its enum name.
    /// </summary>
    static object GetBehaviorString(SpectralOperationBehavior spectralOperationBehavior)
    {
      switch (spectralOperationBehavior)
      {
        case SpectralOperationBehavior.DarkMeasurementBehaviour:
          return "Dark";
        case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
        case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
          return "White";
        case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
          return "Black";
        case SpectralOperationBehavior.SampleMeasurementBehaviour:
          return "Sample";
        default:
          return spectralOperationBehavior.ToString();
      }
    }

    /// <summary>
    /// Only external results feed trends: a type carrying the Internal flag returns early, even if
    /// it also has external flags. The whole update runs under the trend list lock.
    /// </summary>
    private void UpdateEnergyTrends(SpectralReferenceMeasurementResult referenceMeasurementResult)
    {
      lock (_energyTrends)
      {
        var unitParameter = MeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();
        if (unitParameter == null)
        {
          return;
        }

        //No trends for internal reference measurement
        if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
        {
          return;
        }

        // For ExternalMax the target starts as Unspecified, becomes Reflection for reflection
        // units, and becomes Transmission for transmission units that are not
        // reflection-transmission units; the later check wins when both apply. Only channels and
        // sources of exactly that type are collected.
        foreach (var chanel in unitParameter.SpectralChannelParameters)
        {
          if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax))
          {
            var targetType = SpectralMeasurementChannelType.Unspecified;
            if (unitParameter.IsReflectionUnit())
            {
              targetType = SpectralMeasurementChannelType.Reflection;
            }

            if (unitParameter.IsTransmissionUnit() && !unitParameter.IsReflectionTransmissionUnit())
            {
              targetType = SpectralMeasurementChannelType.Transmission;
            }

            if (chanel.SpectralChannelType == targetType)
            {
              foreach (var sourceParams in chanel.SpectrumSourceParameters.Where(ssp => ssp.ModuleType == targetType))
              {
                CollectTrends(targetType, sourceParams.SpectralRange, referenceMeasurementResult);
              }
            }
          }

          //Im Triple-Beam Modus muss auch der Transmission-Beam mit der Reflection-Beam freigemessen werden
          if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin)
              && unitParameter.IsReflectionTransmissionUnit() && chanel.SpectralChannelType == SpectralMeasurementChannelType.Unspecified)
          {
            // For ExternalMin on a reflection-transmission unit, the transmission sources of the
            // Unspecified channel are collected with the triple-beam spectrum indices.
            foreach (var sourceParams in chanel.SpectrumSourceParameters.Where(ssp => ssp.ModuleType == SpectralMeasurementChannelType.Transmission))
            {
              CollectTrends(SpectralMeasurementChannelType.Transmission, sourceParams.SpectralRange, referenceMeasurementResult, true);
            }
          }
        }
      }
    }

    /// <summary>
    /// For each source, subtracts the dark spectrum from the full one. When the full spectrum
    /// matches the requested source type and range, the difference is appended to that range's Max
    /// and Mean trends, creating either trend if missing, and each trend file is saved at once.
    /// Null RawData adds nothing.
    /// </summary>
    private void CollectTrends(SpectralMeasurementChannelType targetType,
                                SpectralRange spectralRange,
                                SpectralReferenceMeasurementResult referenceMeasurementResult,
                                bool triplebeamSwitch = false)
    {
      if (referenceMeasurementResult.RawData == null)
      {
        return;
      }
      //Loop over all source; Source can have the requested type and spectral range
      foreach (var sourceCompenstationData in referenceMeasurementResult.RawData)
      {
        // Indices select spectra within one source: 1 is full and 2 is dark for the normal beam, 3
        // and 4 for the triple-beam transmission beam. Each source must contain at least that many
        // spectra or the indexer fails and Add logs the trend error.
        int iMax = 1;
        int iMin = 2;

        if (triplebeamSwitch)
        {
          iMax = 3;
          iMin = 4;
        }

        var fullspectrum = sourceCompenstationData[iMax]; //Full spectrum
        var darkSpectrum = sourceCompenstationData[iMin]; //Dark spectrum

        var result = fullspectrum - darkSpectrum;
        if (fullspectrum.ExtendedInfo.SourceType == targetType && fullspectrum.SpectralRange == spectralRange)
        {
          // Trends are found by range, channel type and trend type; the "TREND_..." name is used
          // only when a trend is created.
          var maxInfo = _energyTrends.FirstOrDefault(t => t.SpectralRange == fullspectrum.SpectralRange && t.ChannelType == fullspectrum.ExtendedInfo.SourceType && t.TrendType == TrendCurveType.Max);
          if (maxInfo == null)
          {
            maxInfo = new EnergyTrend($"TREND_{TrendCurveType.Max}_{fullspectrum.ExtendedInfo.SourceType}_{fullspectrum.SpectralRange}", Guid.NewGuid(), TrendCurveType.Max, Enumerable.Empty<EnergyTrendPoint>(), fullspectrum.ExtendedInfo.OperationBehaviour, fullspectrum.ExtendedInfo.SourceType, fullspectrum.SpectralRange);
            _energyTrends.Add(maxInfo);
          }

          maxInfo.Add(result);
          // Each call rewrites the whole trend file, so the saved file reflects every point added
          // so far.
          maxInfo.Save(GetEnergyTrendFileFullPath(result, maxInfo, referenceMeasurementResult.ReferenceMeasurementType));

          var meanInfo =
              _energyTrends.FirstOrDefault(t => t.SpectralRange == fullspectrum.SpectralRange && t.ChannelType == fullspectrum.ExtendedInfo.SourceType && t.TrendType == TrendCurveType.Mean);
          if (meanInfo == null)
          {
            meanInfo = new EnergyTrend($"TREND_{TrendCurveType.Mean}_{fullspectrum.ExtendedInfo.SourceType}_{fullspectrum.SpectralRange}", Guid.NewGuid(), TrendCurveType.Mean, Enumerable.Empty<EnergyTrendPoint>(), fullspectrum.ExtendedInfo.OperationBehaviour, fullspectrum.ExtendedInfo.SourceType, fullspectrum.SpectralRange);
            _energyTrends.Add(meanInfo);
          }

          meanInfo.Add(result);
          meanInfo.Save(GetEnergyTrendFileFullPath(result, meanInfo, referenceMeasurementResult.ReferenceMeasurementType));
        }
      }
    }

    /// <summary>
    /// Resolves to "SignalTrends\&lt;result name&gt;-max.etcx" or "-mean.etcx", where the result
    /// name comes from GetReferenceResultName with the spectrum's behaviour, source type and range.
    /// </summary>
    private string GetEnergyTrendFileFullPath(Spectrum spectrum, EnergyTrend trend, ReferenceMeasurementType rmt)
    {
      string name = GetReferenceResultName(rmt, spectrum.ExtendedInfo.OperationBehaviour, spectrum.ExtendedInfo.SourceType, spectrum.SpectralRange);
      return Path.Combine(GetTrendDirectory(), name + "-" + trend.TrendType.ToString().ToLower() + ".etcx");
    }

    /// <summary>
    /// Uses the same flag order and Used rule as GetSubDirectory, so a result's queue always
    /// matches its folder; null means the result is not queued.
    /// </summary>
    private Queue<ReferenceInfo> GetQueue(ReferenceMeasurementResultBase referenceMeasurementResult)
    {
      if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax) ||
          referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
      {
        return referenceMeasurementResult.Used ? _validExternalReferences : _rejectedExternalReferences;
      }
      if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
      {
        return referenceMeasurementResult.Used ? _validInternalReferences : _rejectedInternalReferences;
      }
      return null;
    }

    /// <summary>
    /// The folder is named by the timestamp string of the result, inside the accepted or rejected
    /// folder chosen by Used.
    /// </summary>
    private string GetSubDirectory(ReferenceMeasurementResultBase referenceMeasurementResult)
    {
      var dirName = FileSystemUtility.GetFileTimestampString(referenceMeasurementResult.Timestamp);
      if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax) ||
          referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
      {
        return Path.Combine(referenceMeasurementResult.Used ? AcceptedExternalDirectory : RejectedExternalDirectory, dirName);
      }
      if (referenceMeasurementResult.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal))
      {
        return Path.Combine(referenceMeasurementResult.Used ? AcceptedInternalDirectory : RejectedInternalDirectory, dirName);
      }
      return null;
    }

    /// <summary>
    /// With MaxItems 20 and 20 entries, adding a 21st dequeues the oldest and deletes its folder. A
    /// failed delete is logged, but the entry still leaves the queue, so the folder stays on disk
    /// and is loaded again at the next construction. With MaxItems 0, the new entry itself is
    /// dequeued and its folder deleted.
    /// </summary>
    private void AddToQueue(Queue<ReferenceInfo> queue, ReferenceMeasurementResultBase rm, string directory)
    {
      if (queue == null)
        return;

      lock (queue)
      {
        var newRi =
            new ReferenceInfo
            {
              FullDirectoryName = directory,
              QuickInfo = CreateAndSaveQuickInfo(directory, rm)
            };

        queue.Enqueue(newRi);
        while (queue.Count > MaxItems)
        {
          var ri = queue.Dequeue();

          try
          {
            Directory.Delete(ri.FullDirectoryName, true);
          }
          catch (Exception e)
          {
            Logger.Error(nameof(ReferenceMeasurementRepository), "Error while removing old directory: " + e.GetWellFormatedExceptionTree());
          }
        }
      }
    }

    /// <summary>
    /// Returns the list instance that CollectTrends keeps adding to; the lock covers only the
    /// return.
    /// </summary>
    public IEnumerable<EnergyTrend> GetEnergyTrends()
    {
      lock (_energyTrends)
      {
        return _energyTrends;
      }
    }

    #endregion

    /// <summary>
    /// Runs lazily: files are listed and read as the caller iterates, and a file that cannot be
    /// read is skipped. Names are relative to BaseDirectory; for example,
    /// "&lt;base&gt;\Accepted\Ext\&lt;stamp&gt;\reference.srm" is yielded as
    /// "Accepted\Ext\&lt;stamp&gt;\reference.srm".
    /// </summary>
    public IEnumerable<NamedByteData> GetSnapshot()
    {
      foreach (var file in Directory.EnumerateFiles(BaseDirectory, "*.*", SearchOption.AllDirectories))
      {
        byte[] buffer;
        try
        {
          buffer = File.ReadAllBytes(file);
        }
        catch
        {
          // Ignore if file is used by someone else
          continue;
        }
        yield return (new NamedByteData(file.Substring(BaseDirectory.Length+1), buffer));
      }
    }
  }
}
