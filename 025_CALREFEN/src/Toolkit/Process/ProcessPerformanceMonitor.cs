/*
 * Samples the current process's memory and CPU use on a timer and turns each sample into evaluated
 * results that go to the result processing service's input queue. When MonitorServicesEnabled is
 * set, that service's queue and dispatcher counts go out as well. When usage stays at or above the
 * configured limits for several checks in a row, it fires a system event. When logging is on, it
 * writes each sample into a fixed-size SQLite table used as a ring buffer. PostSubcomponentsInit
 * must run first: it builds the output definitions, prepares the database and the baseline
 * counters, and then starts the interval helper that calls OnCheck. PreSubcomponentsDeInit stops
 * that helper. OnCheck keeps the "_last" fields as baselines, so each logged value is a delta
 * since the previous accepted check.
 */
namespace CALREFEN.Toolkit.Process {
  using System;
  using System.Collections.Generic;
  using System.Data.SQLite;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using CALREFEN.Babel;
  using CALREFEN.Common;
  using CALREFEN.Common.Data;
  using CALREFEN.Common.Extensions;
  using CALREFEN.Common.Logging;
  using CALREFEN.Common.Utility;
  using CALREFEN.Composables;
  using CALREFEN.Math.Calculation;
  using CALREFEN.Toolkit.Calculation;
  using CALREFEN.Toolkit.Storage;

  [ComposableType(ComposableKind.General | ComposableKind.Monitoring, "Process Performance Monitor", "Process Performance Monitor")]
  public class ProcessPerformanceMonitor : InitializableComposableBase, IProcessPerformanceMonitor {
    /// <summary>
    /// Category labels that InitOutputs uses to group the application outputs apart from the result
    /// processing service outputs.
    /// </summary>
    private static class OutputCategoryNames {
      public const string Application = "Application";
      public const string ResultProcessingService = "Result processing";
    }

    /// <summary>
    /// Keys into _outputs used by CreateResult; each must equal the display name given to the
    /// matching ResultDescription in InitOutputs, or the indexer lookup in CreateResult will not
    /// find the definition.
    /// </summary>
    private static class OutputNames {
      public const string MemoryUsage = "Memory usage";
      public const string CpuUsage = "Cpu usage";
      public const string InputQueueItemsCount = "Input queue items count";
      public const string UncalculatedCyclesCount = "Uncalculated cycles count";
      public const string GetDataDispatcherItemsCount = "Get data dispatcher items count";
      public const string CalculateDispatcherItemsCount = "Calculate dispatcher items count";
      public const string OpenCalculateRequestsCount = "Open calculate requests count";
      public const string OutputQueueItemsCount = "Output queue items count";
    }

    /// <summary>
    /// Built in PostSubcomponentsInit and cleared in PreSubcomponentsDeInit; while it is null,
    /// AddOutputs contributes nothing.
    /// </summary>
    private OutputResultDefinitionCollection _outputs;
    /// <summary>
    /// Number of successive checks at or above the memory limit; it resets to zero on the first
    /// check below the limit.
    /// </summary>
    private int _numCriticalMemoryUsageDetections;
    /// <summary>
    /// UTC time of the last memory notification; MinValue lets the very first notification pass the
    /// minimum-interval test.
    /// </summary>
    private DateTime _criticalMemoryUsageNotificationSentTime;
    private int _numCriticalCpuUsageDetections;
    private DateTime _criticalCpuUsageNotificationSentTime;
    /// <summary>
    /// Id of the ring-buffer row that the next logged sample overwrites, always kept in the range 0
    /// to MaxNumLogEntries minus one.
    /// </summary>
    private int _nextEntryId;
    /// <summary>
    /// UTC time of the previous accepted check; the elapsed span since then is the denominator of
    /// both CPU percentages.
    /// </summary>
    private DateTime _lastTime;
    /// <summary>
    /// Counter baselines from the previous sample; OnCheck subtracts them from the current readings
    /// to get per-interval deltas, then replaces them.
    /// </summary>
    private TimeSpan _lastTotalProcessorTime;
    private TimeSpan _lastUserProcessorTime;
    private long _lastNumRawResultsAdded;
    private long _lastNumEvaluatedResultsPublished;
    private long _lastNumErrorsLogged;
    private long _lastNumWarningsLogged;
    private long _lastNumInformationsLogged;
    private string _dbPath;
    /// <summary>
    /// Makes the row update in OnCheck and the whole-file read in GetLogAsNamedByteData take turns
    /// on the database file.
    /// </summary>
    private readonly object _dbFileAccessLock = new object();
    private IApplicationController _applicationController;
    private IntervalActionHelper _intervalHelper;

    /// <summary>
    /// Seconds between checks, 60 by default; OnCheck also uses half of this value as the minimum
    /// spacing between accepted checks.
    /// </summary>
    [Property("CheckIntervalSeconds", "CheckIntervalSecondsProperty_Name", "General", "CheckIntervalSecondsProperty_Description", 60d, 0.1, 86400d, SortOrder = 5)]
    public double CheckIntervalSeconds { get; set; }
    /// <summary>
    /// Compared with private memory in whole Mb; the memory result's warning limit is 80 percent of
    /// this value.
    /// </summary>
    [Property("CriticalMemoryUsageMb", "CriticalMemoryUsageMbProperty_Name", "General", "CriticalMemoryUsageMbProperty_Description", 1200, SortOrder = 6)]
    public int CriticalMemoryUsageMb { get; set; }
    /// <summary>
    /// Measured against the capacity of all processors together, because OnCheck divides processor
    /// time by ProcessorCount.
    /// </summary>
    [Property("CriticalCpuUsagePercent", "CriticalCpuUsagePercentProperty_Name", "General", "CriticalCpuUsagePercentProperty_Description", 80, SortOrder = 7)]
    public double CriticalCpuUsagePercent { get; set; }
    [Property("MonitorServices", "MonitorServicesEnabledProperty_Name", "General", "MonitorServicesEnabledProperty_Description", true, SortOrder = 8)]
    public bool MonitorServicesEnabled { get; set; }

    [Property("NotificationsEnabled", "NotificationsEnabledProperty_Name", "Notifications", "NotificationsEnabledProperty_Description", true, SortOrder = 11)]
    public bool NotificationsEnabled { get; set; }
    /// <summary>
    /// With the default of 3 and a 60 second interval, usage must stay critical for three checks in
    /// a row, about three minutes, before the first event fires.
    /// </summary>
    [Property("SuccessiveCriticalEventsRequiredForNotification", "SuccessiveCriticalEventsRequiredForNotificationProperty_Name", "Notifications", "SuccessiveCriticalEventsRequiredForNotificationProperty_Description", 3, SortOrder = 12)]
    public int SuccessiveCriticalEventsRequiredForNotification { get; set; }
    /// <summary>
    /// Memory and CPU each keep their own last-sent time, so this spacing applies to each kind
    /// separately.
    /// </summary>
    [Property("MinimumTimeBetweenNotificationsMinutes", "MinimumTimeBetweenNotificationsMinutesProperty_Name", "Notifications", "MinimumTimeBetweenNotificationsMinutesProperty_Description", 15d, SortOrder = 13)]
    public double MinimumTimeBetweenNotificationsMinutes { get; set; }
    [Property("DisplayBannerDialog", "DisplayBannerDialogProperty_Name", "Notifications", "DisplayBannerDialogProperty_Description", SortOrder = 14)]
    public bool DisplayBannerDialog { get; set; }
    /// <summary>
    /// The exact text "GC.Collect()" forces a garbage collection; any other non-empty text goes to
    /// Process.Start; an empty value runs nothing.
    /// </summary>
    [Property("AutomaticCommandOnCriticalMemoryUsageNotification", "AutomaticCommandOnCriticalMemoryUsageNotification_Name", "General", "AutomaticCommandOnCriticalMemoryUsageNotification_Description", "", SortOrder = 15)]
    public string AutomaticCommandOnCriticalMemoryUsageNotification { get; set; }

    [Property("LoggingEnabled", "LoggingEnabledProperty_Name", "Logging", "LoggingEnabledProperty_Description", SortOrder = 21)]
    public bool LoggingEnabled { get; set; }
    /// <summary>
    /// Base of the database file name; the component Name is used when this is empty.
    /// </summary>
    [Property("LogFilename", "LogFilenameProperty_Name", "Logging", "LogFilenameProperty_Description", SortOrder = 22)]
    public string LogFilename { get; set; }
    /// <summary>
    /// Number of rows preallocated in the ring buffer; a value that differs from the existing
    /// file's row count recreates the database and discards the old samples.
    /// </summary>
    [Property("MaxNumLogEntries", "MaxNumLogEntriesProperty_Name", "Logging", "MaxNumLogEntriesProperty_Description", 86400, 1, 1000000, SortOrder = 23)]
    public int MaxNumLogEntries { get; set; }

    public override void PreSubcomponentsInit() { }

    public override bool PostSubcomponentsInit() {
      this.DiagnosticCaseProvider = new ProcessPerformanceMonitorDiagnosticCaseProvider(this);
      this.InitOutputs();
      // Takes the first parent component that implements IApplicationController; the logging
      // branch below and OnCheck's product lookup both read it.
      this._applicationController = this.ParentComponents.Select(x => x.Value).OfType<IApplicationController>().FirstOrDefault();
      this._dbPath = null;
      if (this.LoggingEnabled) {
        var appRepo = this._applicationController.ApplicationRepository;
        // For example, an empty LogFilename and a Name of Monitor give the encoded form of Monitor
        // followed by "_perflog_v1.sqlite".
        var filename = FileSystemUtility.EncodeFilename(!string.IsNullOrEmpty(this.LogFilename) ? this.LogFilename : this.Name) + "_perflog_v1.sqlite";
        var perfRepo = appRepo.CreateRepository("Logs");
        this._dbPath = Path.Combine(perfRepo.GetPath(), filename);
        // The ring indexing assumes exactly MaxNumLogEntries rows with Ids from 0 upward, so a
        // missing file or a different row count forces a fresh database.
        if (!File.Exists(this._dbPath) || this.GetDbEntryCapacity() != this.MaxNumLogEntries)
          this.CreateDb();
        var p = System.Diagnostics.Process.GetCurrentProcess();
        // Resumes after the newest written row: an empty log returns -1 and starts at slot 0, and
        // with 86400 entries a latest Id of 86399 wraps to 0.
        this._nextEntryId = (this.GetLatestEntryIdFromDb() + 1) % this.MaxNumLogEntries;
        // Baselines taken now make the first OnCheck measure deltas since initialization rather
        // than since the process or counters started.
        this._lastTime = DateTime.UtcNow;
        this._lastTotalProcessorTime = p.TotalProcessorTime;
        this._lastUserProcessorTime = p.UserProcessorTime;
        this._lastNumRawResultsAdded = XResultProcessingServiceInputQueue.NumRawResultsAdded;
        this._lastNumEvaluatedResultsPublished = XResultProcessingServiceOutputQueue.NumEvaluatedResultsPublished;
        this._lastNumErrorsLogged = Logger.NumErrorsLogged;
        this._lastNumWarningsLogged = Logger.NumWarningsLogged;
        this._lastNumInformationsLogged = Logger.NumInformationsLogged;
      }
      // Resets detection state so that a repeated initialization starts counting and timing
      // notifications from scratch.
      this.LastCpuUsagePercent = null;
      this.LastMemoryUsage = null;
      this._numCriticalMemoryUsageDetections = 0;
      this._criticalMemoryUsageNotificationSentTime = DateTime.MinValue;
      this._numCriticalCpuUsageDetections = 0;
      this._criticalCpuUsageNotificationSentTime = DateTime.MinValue;
      // From here on OnCheck runs at each interval, so every field it reads must already be set
      // above.
      this._intervalHelper = new IntervalActionHelper(TimeSpan.FromSeconds(this.CheckIntervalSeconds), this.OnCheck) {
        IsEnabled = true
      };
      return true;
    }

    public override void PreSubcomponentsDeInit() {
      if (this._intervalHelper != null) {
        // Stops the periodic checks before the fields that OnCheck depends on are cleared below.
        this._intervalHelper.Finish(forced: false);
        this._intervalHelper = null;
      }
      this._outputs = null;
      this._dbPath = null;
      this._applicationController = null;
    }

    public IDiagnosticCaseProvider DiagnosticCaseProvider { get; private set; }
    public double? LastCpuUsagePercent { get; private set; }
    public long? LastMemoryUsage { get; private set; }
    /// <summary>
    /// Returns null when logging is off, because _dbPath is then null, and also when reading the
    /// file throws; the failure is logged.
    /// </summary>
    public NamedByteData GetLogAsNamedByteData() {
      if (this._dbPath == null)
        return null;
      try {
        lock (this._dbFileAccessLock) {
          return new NamedByteData(Path.GetFileName(this._dbPath), File.ReadAllBytes(this._dbPath));
        }
      } catch (Exception ex) {
        Logger.Error(this.Name, "Unable to export log '" + this._dbPath + "': " + ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Adds clones, so the caller's collection never shares this monitor's definition objects.
    /// </summary>
    public void AddOutputs(OutputResultDefinitionCollection outputs) {
      if (this._outputs != null)
        foreach (var o in this._outputs)
          outputs.Add(o.Clone());
    }

    /// <summary>
    /// The memory and CPU outputs are always present, and the six service outputs only with
    /// MonitorServicesEnabled, matching the results that CreateAndSendResults builds; each id is a
    /// hash of the component Name plus the output name.
    /// </summary>
    private void InitOutputs() {
      this._outputs = new OutputResultDefinitionCollection {
        new OutputResultDefinition(ResultType.Cyclic, true, new ResultDescription((this.Name + "_Cpu usage").ToGuidHash(), "Cpu usage", OutputCategoryNames.Application, this.Name) {
          ResultSourceType = ResultSourceType.PLC,
          UnitLabel = "%",
        }),
        new OutputResultDefinition(ResultType.Cyclic, true, new ResultDescription((this.Name + "_Memory usage").ToGuidHash(), "Memory usage", OutputCategoryNames.Application, this.Name) {
          ResultSourceType = ResultSourceType.PLC,
          UnitLabel = "Mb"
        }),
      };
      if (this.MonitorServicesEnabled) {
        this._outputs.Add(new OutputResultDefinition(ResultType.Cyclic, false, new ResultDescription((this.Name + "_Input queue items count").ToGuidHash(), "Input queue items count", OutputCategoryNames.ResultProcessingService, this.Name) {
          ResultSourceType = ResultSourceType.PLC
        }));
        this._outputs.Add(new OutputResultDefinition(ResultType.Cyclic, false, new ResultDescription((this.Name + "_Uncalculated cycles count").ToGuidHash(), "Uncalculated cycles count", OutputCategoryNames.ResultProcessingService, this.Name) {
          ResultSourceType = ResultSourceType.PLC
        }));
        this._outputs.Add(new OutputResultDefinition(ResultType.Cyclic, false, new ResultDescription((this.Name + "_Get data dispatcher items count").ToGuidHash(), "Get data dispatcher items count", OutputCategoryNames.ResultProcessingService, this.Name) {
          ResultSourceType = ResultSourceType.PLC
        }));
        this._outputs.Add(new OutputResultDefinition(ResultType.Cyclic, false, new ResultDescription((this.Name + "_Calculate dispatcher items count").ToGuidHash(), "Calculate dispatcher items count", OutputCategoryNames.ResultProcessingService, this.Name) {
          ResultSourceType = ResultSourceType.PLC
        }));
        this._outputs.Add(new OutputResultDefinition(ResultType.Cyclic, false, new ResultDescription((this.Name + "_Open calculate requests count").ToGuidHash(), "Open calculate requests count", OutputCategoryNames.ResultProcessingService, this.Name) {
          ResultSourceType = ResultSourceType.PLC
        }));
        this._outputs.Add(new OutputResultDefinition(ResultType.Cyclic, false, new ResultDescription((this.Name + "_Output queue items count").ToGuidHash(), "Output queue items count", OutputCategoryNames.ResultProcessingService, this.Name) {
          ResultSourceType = ResultSourceType.PLC
        }));
      }
    }

    private void CreateAndSendResults() {
      // If no result processing service is registered, nothing is sent for this check, but the
      // notifications in OnCheck have already run.
      var rps = ServiceLocator.TryGet<XResultProcessingService>();
      if (rps != null) {
        var results = new List<IResult> {this.CreateMemoryUsageResult(), this.CreateCpuUsageResult()};
        if (this.MonitorServicesEnabled) {
          results.Add(this.CreateInputQueueItemsCountResult(rps));
          results.Add(this.CreateUncalculatedCyclesCountResult(rps));
          // The get-data count is sent only when that dispatcher exists; the calculate dispatcher
          // and both queues are used without a null check.
          if (rps.GetDataDispatcher != null)
            results.Add(this.CreateGetDataDispatcherItemsCountResult(rps));
          results.Add(this.CreateCalculateDispatcherItemsCountResult(rps));
          results.Add(this.CreateOpenCalculateRequestsCountResult(rps));
          results.Add(this.CreateOutputQueueItemsCountResult(rps));
        }
        rps.InputQueue.OnSignalResultsAvailable(results);
      }
    }

    private IResult CreateMemoryUsageResult() {
      // Converts bytes to Mb; a null LastMemoryUsage stays null here and becomes NaN in
      // CreateResult. With a limit of 1200, the warning limit is 960 and the error limit is 1200.
      return this.CreateResult(OutputNames.MemoryUsage, this.LastMemoryUsage / 1024d / 1024d, new NumericalEvaluationDescription {
        MaxWarningValue = this.CriticalMemoryUsageMb * 0.8,
        MaxErrorValue = this.CriticalMemoryUsageMb,
        MinErrorValue = 0
      });
    }

    private IResult CreateCpuUsageResult() {
      // With the default 80 percent limit, the warning limit is 64 and the error limit is 80.
      return this.CreateResult(OutputNames.CpuUsage, this.LastCpuUsagePercent, new NumericalEvaluationDescription {
        MaxWarningValue = this.CriticalCpuUsagePercent * 0.8,
        MaxErrorValue = this.CriticalCpuUsagePercent,
        MinErrorValue = 0
      });
    }

    private IResult CreateInputQueueItemsCountResult(XResultProcessingService rps) {
      // Limits scale with queue capacity: a MaxLength of 1000 gives a warning limit of 800 and an
      // error limit of 950.
      return this.CreateResult(OutputNames.InputQueueItemsCount, rps.InputQueue.CurrentLength, new NumericalEvaluationDescription {
        MaxWarningValue = rps.InputQueue.MaxLength * 0.8,
        MaxErrorValue = rps.InputQueue.MaxLength * 0.95,
        MinErrorValue = 0
      });
    }

    private IResult CreateUncalculatedCyclesCountResult(XResultProcessingService rps) {
      // Only a lower error bound is set, so no upper count counts as a warning or error here.
      return this.CreateResult(OutputNames.UncalculatedCyclesCount, rps.CurrentUncalculatedCyclesCount, new NumericalEvaluationDescription {
        MinErrorValue = 0
      });
    }

    private IResult CreateGetDataDispatcherItemsCountResult(XResultProcessingService rps) {
      return this.CreateResult(OutputNames.GetDataDispatcherItemsCount, rps.GetDataDispatcher.CurrentItemCount, new NumericalEvaluationDescription {
        MaxWarningValue = rps.GetDataDispatcher.MaxItemCount * 0.8,
        MaxErrorValue = rps.GetDataDispatcher.MaxItemCount * 0.95,
        MinErrorValue = 0
      });
    }

    private IResult CreateCalculateDispatcherItemsCountResult(XResultProcessingService rps) {
      return this.CreateResult(OutputNames.CalculateDispatcherItemsCount, rps.CalculateDispatcher.CurrentItemCount, new NumericalEvaluationDescription {
        MaxWarningValue = rps.CalculateDispatcher.MaxItemCount * 0.8,
        MaxErrorValue = rps.CalculateDispatcher.MaxItemCount * 0.95,
        MinErrorValue = 0
      });
    }

    private IResult CreateOpenCalculateRequestsCountResult(XResultProcessingService rps) {
      // Like the uncalculated cycles count, only the lower bound is evaluated.
      return this.CreateResult(OutputNames.OpenCalculateRequestsCount, rps.CalculateDispatcher.OpenCalculateRequestsCount, new NumericalEvaluationDescription {
        MinErrorValue = 0
      });
    }

    private IResult CreateOutputQueueItemsCountResult(XResultProcessingService rps) {
      return this.CreateResult(OutputNames.OutputQueueItemsCount, rps.OutputQueue.CurrentLength, new NumericalEvaluationDescription {
        MaxWarningValue = rps.OutputQueue.MaxLength * 0.8,
        MaxErrorValue = rps.OutputQueue.MaxLength * 0.95,
        MinErrorValue = 0
      });
    }

    private IResult CreateResult(string resultName, double? value, NumericalEvaluationDescription evalDesc) {
      // A null value becomes NaN both in the stored value and in the evaluation, and the result is
      // attached to the output definition looked up by its display name.
      var result = new DoubleResult(value ?? double.NaN, this._outputs[resultName].Output) {
        EvaluationData = evalDesc,
        Error = evalDesc.Evaluate(value ?? double.NaN)
      };
      return result;
    }

    private SQLiteConnection CreateConnection() {
      return new SQLiteConnection("Data Source=" + this._dbPath + "; Version=3;");
    }

    /// <summary>
    /// Deletes any old file, creates the table, then inserts MaxNumLogEntries rows in which every
    /// column except Id is NULL, all in one transaction; OnCheck only updates these rows, so the
    /// table size never changes.
    /// </summary>
    private void CreateDb() {
      if (File.Exists(this._dbPath))
        File.Delete(this._dbPath);
      SQLiteConnection.CreateFile(this._dbPath);
      using (var connection = this.CreateConnection()) {
        connection.Open();
        using (var command = new SQLiteCommand(connection)) {
          command.CommandText =
            "CREATE TABLE PerfData (Id INT PRIMARY KEY, Time TEXT, StartTime TEXT, PrivateBytes INT, CpuTotal REAL, CpuUser REAL, Threads INT, RawResultsAdded INT, EvaluatedResultsPublished INT, Errors INT, Warnings INT, Informations INT, Product TEXT)";
          command.ExecuteNonQuery();
        }
        using (var command = new SQLiteCommand(connection))
        using (var transaction = connection.BeginTransaction()) {
          for (var i = 0; i < this.MaxNumLogEntries; i += 1) {
            command.CommandText =
              "INSERT INTO PerfData (Id, Time, StartTime, PrivateBytes, CpuTotal, CpuUser, Threads, RawResultsAdded, EvaluatedResultsPublished, Errors, Warnings, Informations, Product) VALUES (" + i.ToString(CultureInfo.InvariantCulture) + ", NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL)";
            command.ExecuteNonQuery();
          }

          transaction.Commit();
        }
      }
    }

    /// <summary>
    /// The row count equals the capacity because rows are only ever inserted by CreateDb.
    /// </summary>
    private int GetDbEntryCapacity() {
      using (var connection = this.CreateConnection()) {
        connection.Open();
        using (var command = new SQLiteCommand(connection)) {
          command.CommandText = "SELECT COUNT(*) FROM PerfData";
          using (var reader = command.ExecuteReader()) {
            reader.Read();
            return reader.GetInt32(0);
          }
        }
      }
    }

    /// <summary>
    /// Rows with a NULL Time were never written; Time is stored as "yyyy-MM-dd HH:mm:ss" text, so
    /// descending text order is newest first. Returns -1 when no row has been written.
    /// </summary>
    private int GetLatestEntryIdFromDb() {
      using (var connection = this.CreateConnection()) {
        connection.Open();
        using (var command = new SQLiteCommand(connection)) {
          command.CommandText = "SELECT Id FROM PerfData WHERE Time NOT NULL ORDER BY Time DESC LIMIT 1";
          var reader = command.ExecuteReader();
          if (!reader.HasRows)
            return -1;
          reader.Read();
          return reader.GetInt32(0);
        }
      }
    }

    private void OnCheck() {
      var p = System.Diagnostics.Process.GetCurrentProcess();
      var now = DateTime.UtcNow;
      var span = now - this._lastTime;
      // A call less than half an interval after the last accepted check returns early and leaves
      // every baseline, including _lastTime, unchanged.
      if (span < TimeSpan.FromSeconds(this.CheckIntervalSeconds / 2))
        return;
      this._lastTime = now;
      var memoryBytes = p.PrivateMemorySize64;
      // Long integer division truncates: 1,300,000,000 bytes gives 1239 Mb, and this truncated
      // figure is what the limit and the event text use.
      var memoryMb = memoryBytes / 1024 / 1024;
      var totalProcessorTime = p.TotalProcessorTime;
      var totalProcessorTimeSpan = totalProcessorTime - this._lastTotalProcessorTime;
      var fraction = 100.0 / Environment.ProcessorCount;
      // Example: with 4 processors, a 60000 ms span and 120000 ms of processor time, the result is
      // 120000 / 60000 * 25 = 50 percent.
      var cpuPercent = totalProcessorTimeSpan.TotalMilliseconds / span.TotalMilliseconds * fraction;
      this._lastTotalProcessorTime = totalProcessorTime;
      this.LastCpuUsagePercent = cpuPercent;
      this.LastMemoryUsage = memoryBytes;
      if (this.NotificationsEnabled) {
        // Any single check below the limit resets the count, so only successive critical checks
        // can lead to a notification.
        if (memoryMb >= this.CriticalMemoryUsageMb)
          this._numCriticalMemoryUsageDetections += 1;
        else
          this._numCriticalMemoryUsageDetections = 0;
        // The counter is not reset after firing, so sustained critical usage fires again each time
        // MinimumTimeBetweenNotificationsMinutes has passed.
        if (this._numCriticalMemoryUsageDetections >= this.SuccessiveCriticalEventsRequiredForNotification && now - this._criticalMemoryUsageNotificationSentTime >= TimeSpan.FromMinutes(this.MinimumTimeBetweenNotificationsMinutes)) {
          this._criticalMemoryUsageNotificationSentTime = now;
          SystemEvent.Fire(this, (string) new LocalizableText("Memory usage critical (is: {0} Mb, critical limit is: {1} Mb)", new object[] {memoryMb, this.CriticalMemoryUsageMb}), LogLevel.Error, true, title: (string) "Memory usage critical".ToLocalizableText(), showBannerDialog: this.DisplayBannerDialog);
          if (!string.IsNullOrEmpty(this.AutomaticCommandOnCriticalMemoryUsageNotification)) {
            // Only an exact, case-sensitive match triggers the collection; anything else is handed
            // to Process.Start.
            if (this.AutomaticCommandOnCriticalMemoryUsageNotification == "GC.Collect()") {
              System.GC.Collect();
            } else {
              try {
                System.Diagnostics.Process.Start(this.AutomaticCommandOnCriticalMemoryUsageNotification);
              } catch (Exception ex) {
                // A failing command is logged as a warning and does not stop the check.
                Logger.Warning(string.Format("Excecution of automatic command on critical memory notification failed: {0}.", ex));
              }
            }
          }
        }
        // Same detection and spacing scheme as for memory, with its own counter and last-sent
        // time.
        if (cpuPercent >= this.CriticalCpuUsagePercent)
          this._numCriticalCpuUsageDetections += 1;
        else
          this._numCriticalCpuUsageDetections = 0;
        if (this._numCriticalCpuUsageDetections >= this.SuccessiveCriticalEventsRequiredForNotification && now - this._criticalCpuUsageNotificationSentTime >= TimeSpan.FromMinutes(this.MinimumTimeBetweenNotificationsMinutes)) {
          this._criticalCpuUsageNotificationSentTime = now;
          // The P1 format expects a fraction, so 50 percent is passed as 0.5.
          SystemEvent.Fire(this, (string) new LocalizableText("Cpu usage critical (is: {0:P1}, critical limit is: {1:P1})", new object[] {cpuPercent / 100.0, this.CriticalCpuUsagePercent / 100.0}), LogLevel.Error, true, title: (string) "Cpu usage critical".ToLocalizableText(), showBannerDialog: this.DisplayBannerDialog);
        }
      }
      // Results are sent on every accepted check, whether or not notifications are enabled;
      // everything after this is logging only.
      this.CreateAndSendResults();
      if (!this.LoggingEnabled)
        return;
      var startTime = p.StartTime.ToUniversalTime();
      var userProcessorTime = p.UserProcessorTime;
      var userProcessorTimeSpan = userProcessorTime - this._lastUserProcessorTime;
      // Computed the same way as the total CPU percentage, but from user-mode processor time only.
      var userCpuPercent = userProcessorTimeSpan.TotalMilliseconds / span.TotalMilliseconds * fraction;
      this._lastUserProcessorTime = userProcessorTime;
      var numThreads = p.Threads.Count;
      var numRawResultsAdded = XResultProcessingServiceInputQueue.NumRawResultsAdded;
      // Each counter below is read once, stored as a delta against the previous accepted check,
      // and then becomes the new baseline.
      var numRawResultsAddedDelta = numRawResultsAdded - this._lastNumRawResultsAdded;
      this._lastNumRawResultsAdded = numRawResultsAdded;
      var numEvaluatedResultsPublished = XResultProcessingServiceOutputQueue.NumEvaluatedResultsPublished;
      var numEvaluatedResultsPublishedDelta = numEvaluatedResultsPublished - this._lastNumEvaluatedResultsPublished;
      this._lastNumEvaluatedResultsPublished = numEvaluatedResultsPublished;
      var numErrorsLogged = Logger.NumErrorsLogged;
      var numErrorsLoggedDelta = numErrorsLogged - this._lastNumErrorsLogged;
      this._lastNumErrorsLogged = numErrorsLogged;
      var numWarningsLogged = Logger.NumWarningsLogged;
      var numWarningsLoggedDelta = numWarningsLogged - this._lastNumWarningsLogged;
      this._lastNumWarningsLogged = numWarningsLogged;
      var numInformationsLogged = Logger.NumInformationsLogged;
      var numInformationsLoggedDelta = numInformationsLogged - this._lastNumInformationsLogged;
      this._lastNumInformationsLogged = numInformationsLogged;
      // Collects the product descriptions of running process controllers; distinct names are
      // joined with "; ", and an empty list gives null, which is stored as NULL.
      var processes = this._applicationController.ProcessControllers.Where(x => x.IsRunning).ToList().Select(x => x.ProductDescription).Where(x => x != null).ToList();
      var productsString = processes.Any() ? string.Join("; ", processes.Select(x => x.Name).Distinct()) : null;
      lock (this._dbFileAccessLock)
      using (var connection = this.CreateConnection())
      using (var command = new SQLiteCommand(connection)) {
        connection.Open();
        // Overwrites the preallocated row at _nextEntryId; numbers are written with invariant
        // culture so decimal points stay periods, and the product text goes in as a parameter.
        command.CommandText = "UPDATE PerfData SET Time = '" + now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "', StartTime = '" + startTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "', PrivateBytes = " + memoryBytes.ToString(CultureInfo.InvariantCulture) + ", CpuTotal = " + cpuPercent.ToString("F2", CultureInfo.InvariantCulture) + ", CpuUser = " + userCpuPercent.ToString("F2", CultureInfo.InvariantCulture) + ", Threads = " + numThreads.ToString(CultureInfo.InvariantCulture) + ", RawResultsAdded = " + numRawResultsAddedDelta.ToString(CultureInfo.InvariantCulture) + ", EvaluatedResultsPublished = " + numEvaluatedResultsPublishedDelta.ToString(CultureInfo.InvariantCulture) + ", Errors = " + numErrorsLoggedDelta.ToString(CultureInfo.InvariantCulture) + ", Warnings = " + numWarningsLoggedDelta.ToString(CultureInfo.InvariantCulture) + ", Informations = " + numInformationsLoggedDelta.ToString(CultureInfo.InvariantCulture) + ", Product = @product WHERE Id = " + this._nextEntryId.ToString(CultureInfo.InvariantCulture);
        command.Parameters.AddWithValue("@product", (object) productsString ?? DBNull.Value);
        command.ExecuteNonQuery();
      }
      // Advances the slot modulo the capacity, so with 86400 entries slot 86399 wraps to 0 and the
      // oldest sample is overwritten next.
      this._nextEntryId = (this._nextEntryId + 1) % this.MaxNumLogEntries;
    }
  }

}
