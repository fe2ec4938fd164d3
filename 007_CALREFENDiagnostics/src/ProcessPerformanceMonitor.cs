/*
 * Samples the host process's CPU and private memory at a fixed interval and publishes them as
 * evaluated numerical results. When MonitorServicesEnabled is set, it also publishes the queue and
 * dispatcher fill levels of the result processing service. It raises throttled warnings when a
 * limit is exceeded for several checks in a row, and it can log each sample to a fixed-size SQLite
 * ring buffer. PostSubcomponentsInit builds the output definitions, finds the parent application
 * controller, prepares the database, takes baselines and starts the timer that calls OnCheck;
 * PreSubcomponentsDeInit stops the timer and clears that state. Each OnCheck works from
 * differences against the _last* fields left by the previous sample, and log writes and log export
 * share one lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Interface;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Repository;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Process;

namespace CALREFEN.Diagnostics
{
    [ComposableType(ComposableKind.ProcessTool, "Process Performance Monitor", "Process Performance Monitor")]
    public class ProcessPerformanceMonitor : InitializableComposableBase, IProcessPerformanceMonitor
    {
       
        
        /// <summary>
        /// Category labels passed into each ResultDescription: the CPU and memory outputs use
        /// Application, and the service fill-level outputs use the other one.
        /// </summary>
        private static class OutputCategoryNames
        {
            public const string Application = "Application";
            public const string ResultProcessingService = "Result processing";
        }

        /// <summary>
        /// Output display names that also act as keys: InitOutputs hashes Name plus one of these
        /// into each result ID, and CreateResult indexes _outputs with the same strings, so
        /// renaming one affects both.
        /// </summary>
        private static class OutputNames
        {
            public const string MemoryUsage = "Memory usage";
            public const string CpuUsage = "Cpu usage";
            public const string InputQueueItemsCount = "Input queue items count";
            public const string UncalculatedCyclesCount = "Uncalculated cycles count";
            public const string GetDataDispatcherItemsCount = "Get data dispatcher items count";
            public const string CalculateDispatcherItemsCount = "Calculate dispatcher items count";
            public const string OpenCalculateRequestsCount = "Open calculate requests count";
            public const string OutputQueueItemsCount = "Output queue items count";
        }

        #region Fields

        /// <summary>
        /// Serialises access to the SQLite file between the UPDATE in OnCheck and the byte export
        /// in GetLogAsNamedByteData.
        /// </summary>
        private readonly object _dbFileAccessLock = new object();
        private OutputResultDefinitionCollection _outputs;
        /// <summary>
        /// Counts consecutive checks at or above the memory limit; the first check below the limit
        /// resets it to zero, so one dip restarts the count.
        /// </summary>
        private int _numCriticalMemoryUsageDetections;
        /// <summary>
        /// Time the last memory notification was issued; it is DateTime.MinValue after init, so the
        /// first qualifying check always passes the minimum-gap test.
        /// </summary>
        private DateTime _criticalMemoryUsageNotificationSentTime;
        /// <summary>
        /// Same consecutive-check counter as for memory, but for CPU usage against
        /// CriticalCpuUsagePercent.
        /// </summary>
        private int _numCriticalCpuUsageDetections;
        /// <summary>
        /// CPU counterpart of the memory notification timestamp; the two kinds are throttled
        /// independently.
        /// </summary>
        private DateTime _criticalCpuUsageNotificationSentTime;
        /// <summary>
        /// Row Id that the next log write overwrites; it cycles through 0 to MaxNumLogEntries-1.
        /// </summary>
        private int _nextEntryId;
        /// <summary>
        /// UTC time of the previous accepted check; processor-time deltas are divided by the time
        /// elapsed since this value.
        /// </summary>
        private DateTime _lastTime;
        /// <summary>
        /// Cumulative processor time at the previous sample; subtracting it yields the processor
        /// time used during one interval.
        /// </summary>
        private TimeSpan _lastTotalProcessorTime;
        private TimeSpan _lastUserProcessorTime;
        /// <summary>
        /// Counter values at the previous logged sample; the log stores the differences to these,
        /// not the running totals.
        /// </summary>
        private long _lastNumRawResultsAdded;
        private long _lastNumEvaluatedResultsPublished;
        private long _lastNumErrorsLogged;
        private long _lastNumWarningsLogged;
        private long _lastNumInformationsLogged;
        /// <summary>
        /// Full path of the log database, or null when logging is off or no application controller
        /// was found. When null, OnCheck skips logging and GetLogAsNamedByteData returns null.
        /// </summary>
        private string _dbPath;
        private IApplicationController _applicationController;
        /// <summary>
        /// Timer that calls OnCheck; it is created with CheckIntervalSeconds and replaced on each
        /// init.
        /// </summary>
        private IntervalActionHelper _intervalHelper;
        private string _criticalCpuUsageMessageEvent;
        private string _criticalMemoryUsageMessageEvent;

        #endregion

        #region Properties

        /// <summary>
        /// Check period. It is read when the interval helper is created and again in OnCheck's
        /// half-interval guard.
        /// </summary>
        [Property("CheckIntervalSeconds", "CheckIntervalSecondsProperty_Name", "General",
            "CheckIntervalSecondsProperty_Description", 60.0, 0.1, 86400d, SortOrder = 5)]
        public double CheckIntervalSeconds { get; set; }

        /// <summary>
        /// Limit in whole megabytes, compared with private bytes divided by 1024*1024 using integer
        /// division. 80 % of it becomes the warning bound of the memory result.
        /// </summary>
        [Property("CriticalMemoryUsageMb", "CriticalMemoryUsageMbProperty_Name", "General",
            "CriticalMemoryUsageMbProperty_Description", 1200, SortOrder = 6)]
        public int CriticalMemoryUsageMb { get; set; }

        /// <summary>
        /// Percentage of total machine CPU, where all cores fully busy equals 100. 80 % of it
        /// becomes the warning bound of the CPU result.
        /// </summary>
        [Property("CriticalCpuUsagePercent", "CriticalCpuUsagePercentProperty_Name", "General",
            "CriticalCpuUsagePercentProperty_Description", 80, SortOrder = 7)]
        public double CriticalCpuUsagePercent { get; set; }

        /// <summary>
        /// InitOutputs reads this once to decide which output definitions exist.
        /// CreateAndSendResults rereads it on every check to decide which results to send.
        /// </summary>
        [Property("MonitorServices", "MonitorServicesEnabledProperty_Name",
            "General", "MonitorServicesEnabledProperty_Description", true, SortOrder = 8)]
        public bool MonitorServicesEnabled { get; set; }

        /// <summary>
        /// Gates only SystemEvent.Fire. The message event properties, the throttle timestamps and
        /// the automatic memory command are still updated when this is false.
        /// </summary>
        [Property("NotificationsEnabled", "NotificationsEnabledProperty_Name", "Notifications",
            "NotificationsEnabledProperty_Description", true, SortOrder = 11)]
        public bool NotificationsEnabled { get; set; }

        /// <summary>
        /// Number of consecutive over-limit checks before a notification is due. For example, with
        /// 60 s checks and a value of 3, the earliest notification comes at the third check, about
        /// two minutes after the first.
        /// </summary>
        [Property("SuccessiveCriticalEventsRequiredForNotification",
            "SuccessiveCriticalEventsRequiredForNotificationProperty_Name", "Notifications",
            "SuccessiveCriticalEventsRequiredForNotificationProperty_Description", 3, SortOrder = 12)]
        public int SuccessiveCriticalEventsRequiredForNotification { get; set; }

        /// <summary>
        /// Minimum gap between two notifications of the same kind. For example, with 15 minutes and
        /// checks every 60 s under constant overload, a notification comes on the first qualifying
        /// check and then about every fifteenth check.
        /// </summary>
        [Property("MinimumTimeBetweenNotificationsMinutes",
            "MinimumTimeBetweenNotificationsMinutesProperty_Name", "Notifications",
            "MinimumTimeBetweenNotificationsMinutesProperty_Description", 15.0,  SortOrder = 13)]
        public double MinimumTimeBetweenNotificationsMinutes { get; set; }

        [Property("DisplayBannerDialog", "DisplayBannerDialogProperty_Name", "Notifications",
            "DisplayBannerDialogProperty_Description",  SortOrder = 14)]
        public bool DisplayBannerDialog { get; set; }
        
        /// <summary>
        /// Runs whenever a memory notification is due, independent of NotificationsEnabled. The
        /// exact text "GC.Collect()" triggers an in-process garbage collection; any other non-empty
        /// text is passed to Process.Start.
        /// </summary>
        [Property("AutomaticCommandOnCriticalMemoryUsageNotification", "AutomaticCommandOnCriticalMemoryUsageNotification_Name", "General",
            "AutomaticCommandOnCriticalMemoryUsageNotification_Description", "", SortOrder = 15)]
        public string AutomaticCommandOnCriticalMemoryUsageNotification { get; set; }

        /// <summary>
        /// Takes effect only if a parent IApplicationController exists. PostSubcomponentsInit reads
        /// it to choose the database path, and OnCheck reads it before writing a row.
        /// </summary>
        [Property("LoggingEnabled", "LoggingEnabledProperty_Name", "Logging",
            "LoggingEnabledProperty_Description",  SortOrder = 21)]
        public bool LoggingEnabled { get; set; }

        /// <summary>
        /// Base name of the database file. When it is empty, the component Name is used instead;
        /// EncodeFilename and the "_perflog_v1.sqlite" suffix are then applied.
        /// </summary>
        [Property("LogFilename", "LogFilenameProperty_Name", "Logging",
            "LogFilenameProperty_Description", SortOrder = 22)]
        public string LogFilename { get; set; }

        /// <summary>
        /// Number of rows in the ring buffer. 24*60*60 = 86400 rows hold one day at one sample per
        /// second. At init, a database whose row count differs is rebuilt, which discards its
        /// contents.
        /// </summary>
        [Property("MaxNumLogEntries", "MaxNumLogEntriesProperty_Name", "Logging",
            "MaxNumLogEntriesProperty_Description", 24*60*60, 1, 1000000, SortOrder = 23)]
        public int MaxNumLogEntries { get; set; }

        /// <summary>
        /// Created in PostSubcomponentsInit with this instance as its argument.
        /// </summary>
        public IDiagnosticCaseProvider DiagnosticCaseProvider { get; private set; }

        /// <summary>
        /// Whole-machine CPU percentage from the latest accepted check; it is null until the first
        /// check after init.
        /// </summary>
        [StatusValueProperty("CPU_Usage", StatusValueClass.Value, DisplayName = "Application CPU Usage")]
        public double? LastCpuUsagePercent { get; private set; }

        [StatusValueProperty("Critical_Cpu_Usage_Message_Event", StatusValueClass.Value, DisplayName = "Critical CPU Message Event")]
        public string CriticalCpuUsageMessageEvent
        {
            get { return _criticalCpuUsageMessageEvent; }
            private set
            {
                // Raises the status change only when the text actually changes, so the repeated ""
                // resets below the limit do not notify on every check.
                if (_criticalCpuUsageMessageEvent == value) return;
                _criticalCpuUsageMessageEvent = value;
                OnStatusValuePropertyChanged(_criticalCpuUsageMessageEvent);
            }
        }

        /// <summary>
        /// Private bytes from the latest check, not megabytes; CreateMemoryUsageResult converts the
        /// value to MB.
        /// </summary>
        [StatusValueProperty("Memory_Usage", StatusValueClass.Value,
            DisplayName = "Application Memory Usage", Unit = EngineeringUnitCode.byte_ )]
        public long? LastMemoryUsage { get; private set; }

        [StatusValueProperty("Critical_Memory_Usage_Message_Event", StatusValueClass.Value, DisplayName = "Critical Memory Usage Message Event")]
        public string CriticalMemoryUsageMessageEvent
        {
            get { return _criticalMemoryUsageMessageEvent; }
            private set
            {
                if (_criticalMemoryUsageMessageEvent == value) return;
                _criticalMemoryUsageMessageEvent = value;
                OnStatusValuePropertyChanged(_criticalMemoryUsageMessageEvent);
            }
        }

        #endregion
        
        #region Public methods

        public override void PreSubcomponentsInit()
        {
        }

        /// <summary>
        /// Resets all sampling and notification state so that a re-init starts fresh, and always
        /// returns true. Outputs are built first because every result later looks up its definition
        /// in _outputs.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            DiagnosticCaseProvider = new ProcessPerformanceMonitorDiagnosticCaseProvider(this);
            InitOutputs();

            // The first parent implementing IApplicationController provides both the log
            // repository and the running process controllers. Without such a parent, _dbPath stays
            // null and logging is off.
            _applicationController =  ParentComponents
                .Select(x => x.Value)
                .OfType<IApplicationController>()
                .FirstOrDefault();

            _dbPath = null;
            if (LoggingEnabled && _applicationController != null)
            {
                // For example, with an empty LogFilename and Name "Monitor", the file name is the
                // encoded "Monitor" followed by "_perflog_v1.sqlite", placed in the "Logs"
                // repository directory.
                var filename = (!string.IsNullOrEmpty(LogFilename) ? LogFilename : Name).EncodeFilename() + "_perflog_v1.sqlite";
                IDirectoryRepository directoryRepository = _applicationController.ApplicationRepository.CreateRepository("Logs");
                _dbPath = Path.Combine(directoryRepository.GetPath(), filename);

                // A missing file, or a row count other than MaxNumLogEntries, leads to CreateDb.
                // CreateDb replaces the file with a blank table of exactly MaxNumLogEntries rows.
                if (!_applicationController.ApplicationRepository.ExistsFile(filename) || GetDbEntryCapacity() != MaxNumLogEntries)
                {
                    CreateDb();
                }

                var process = System.Diagnostics.Process.GetCurrentProcess();
                // Continues after the newest logged row. If row 41 has the latest Time, the next
                // write goes to 42; with 86400 rows, 86399 wraps to 0. A table with no written
                // rows yields -1, so writing starts at 0.
                _nextEntryId = (GetLatestEntryIdFromDb() + 1) % MaxNumLogEntries;
                // Baselines for the first OnCheck. These are taken only when logging is enabled;
                // otherwise the _last* fields keep their earlier values until OnCheck updates
                // them.
                _lastTime = CalrefenDateTime.UtcNow;
                _lastTotalProcessorTime = process.TotalProcessorTime;
                _lastUserProcessorTime = process.UserProcessorTime;
                _lastNumRawResultsAdded = XResultProcessingServiceInputQueue.NumRawResultsAdded;
                _lastNumEvaluatedResultsPublished = XResultProcessingServiceOutputQueue.NumEvaluatedResultsPublished;
                _lastNumErrorsLogged = Logger.NumErrorsLogged;
                _lastNumWarningsLogged = Logger.NumWarningsLogged;
                _lastNumInformationsLogged = Logger.NumInformationsLogged;
            }
            // Cleared so that status values and detection counters do not carry over from a
            // previous init.
            LastCpuUsagePercent = null;
            LastMemoryUsage = null;
            _numCriticalMemoryUsageDetections = 0;
            _criticalMemoryUsageNotificationSentTime = DateTime.MinValue;
            _numCriticalCpuUsageDetections = 0;
            _criticalCpuUsageNotificationSentTime = DateTime.MinValue;
            // Created after all the state above is reset, because OnCheck reads that state.
            _intervalHelper = new IntervalActionHelper(TimeSpan.FromSeconds(CheckIntervalSeconds), OnCheck) { IsEnabled = true };
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            // Stops the periodic checks before the references OnCheck uses are cleared below.
            if (_intervalHelper != null)
            {
                _intervalHelper.Finish(false);
                _intervalHelper = null;
            }
            // From here until the next init, AddOutputs adds nothing and GetLogAsNamedByteData
            // returns null.
            _outputs = null;
            _dbPath = null;
            _applicationController = null;
        }

        /// <summary>
        /// This method can be called to export the current process performance log data.
        /// </summary>
        /// <returns>The exported data from the performance monitor.</returns>
        public NamedByteData GetLogAsNamedByteData()
        {
            // Null when logging is disabled, no application controller was found, or the component
            // has been de-initialised.
            if (_dbPath == null)
            {
                return null;
            }
            try
            {
                // Takes the same lock as OnCheck's UPDATE, so the file is not read in the middle
                // of a write made by this class.
                lock (_dbFileAccessLock)
                {
                    // Returns the whole SQLite file, named by its file name without the directory.
                    return new NamedByteData(Path.GetFileName(_dbPath), CalrefenFile.ReadAllBytes(_dbPath));
                }
            }
            catch (Exception e)
            {
                // Read errors are logged and become null, the same result a caller gets when
                // logging is off.
                Logger.Error(Name, "Unable to export log '" + _dbPath + "': " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Adds the outputs to be calculated to the given outputs collection.
        /// </summary>
        /// <param name="outputs">The collection to add the outputs to.</param>
        public void AddOutputs(OutputResultDefinitionCollection outputs)
        {
            // _outputs is null before PostSubcomponentsInit and after PreSubcomponentsDeInit; in
            // both cases nothing is added.
            if (_outputs != null)
            {
                foreach (var output in _outputs)
                {
                    outputs.Add(output.Clone());
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Always defines the CPU and memory outputs, and adds six service outputs when
        /// MonitorServicesEnabled. Each result ID is the ToGuidHash of Name, "_" and the output
        /// name.
        /// </summary>
        private void InitOutputs()
        {
            _outputs = new OutputResultDefinitionCollection
            {
                new OutputResultDefinition(ResultType.NumericalResult, true, new ResultDescription(
                    (Name + "_" + OutputNames.CpuUsage).ToGuidHash(), 
                    OutputNames.CpuUsage, OutputCategoryNames.Application, Name) {ResultSourceType = ResultSourceType.Calculation, UnitLabel = "%"}),
                new OutputResultDefinition(ResultType.NumericalResult, true, new ResultDescription(
                    (Name + "_" + OutputNames.MemoryUsage).ToGuidHash(), 
                    OutputNames.MemoryUsage, OutputCategoryNames.Application, Name) {ResultSourceType = ResultSourceType.Calculation, UnitLabel = "Mb"}),
            };
            if (MonitorServicesEnabled)
            {
                // The get-data dispatcher definition is created here even though
                // CreateAndSendResults skips that result when the service has no get-data
                // dispatcher.
                _outputs.Add(new OutputResultDefinition(ResultType.NumericalResult, false, new ResultDescription(
                    (Name + "_" + OutputNames.InputQueueItemsCount).ToGuidHash(), 
                    OutputNames.InputQueueItemsCount, OutputCategoryNames.ResultProcessingService, Name) {ResultSourceType = ResultSourceType.Calculation}));
                _outputs.Add(new OutputResultDefinition(ResultType.NumericalResult, false, new ResultDescription(
                    (Name + "_" + OutputNames.UncalculatedCyclesCount).ToGuidHash(), 
                    OutputNames.UncalculatedCyclesCount, OutputCategoryNames.ResultProcessingService, Name) {ResultSourceType = ResultSourceType.Calculation}));
                _outputs.Add(new OutputResultDefinition(ResultType.NumericalResult, false, new ResultDescription(
                    (Name + "_" + OutputNames.GetDataDispatcherItemsCount).ToGuidHash(), 
                    OutputNames.GetDataDispatcherItemsCount, OutputCategoryNames.ResultProcessingService, Name) {ResultSourceType = ResultSourceType.Calculation}));
                _outputs.Add(new OutputResultDefinition(ResultType.NumericalResult, false, new ResultDescription(
                    (Name + "_" + OutputNames.CalculateDispatcherItemsCount).ToGuidHash(), 
                    OutputNames.CalculateDispatcherItemsCount, OutputCategoryNames.ResultProcessingService, Name) {ResultSourceType = ResultSourceType.Calculation}));
                _outputs.Add(new OutputResultDefinition(ResultType.NumericalResult, false, new ResultDescription(
                    (Name + "_" + OutputNames.OpenCalculateRequestsCount).ToGuidHash(), 
                    OutputNames.OpenCalculateRequestsCount, OutputCategoryNames.ResultProcessingService, Name) {ResultSourceType = ResultSourceType.Calculation}));
                _outputs.Add(new OutputResultDefinition(ResultType.NumericalResult, false, new ResultDescription(
                    (Name + "_" + OutputNames.OutputQueueItemsCount).ToGuidHash(), 
                    OutputNames.OutputQueueItemsCount, OutputCategoryNames.ResultProcessingService, Name) {ResultSourceType = ResultSourceType.Calculation}));
            }
        }

        private void CreateAndSendResults()
        {
            // Without a registered XResultProcessingService nothing is sent. Sampling,
            // notifications and logging in OnCheck still run.
            var rps = ServiceLocator.TryGet<XResultProcessingService>();
            if (rps != null)
            {
                // Memory and CPU results come first; the service-level results follow only when
                // MonitorServicesEnabled.
                var results = new List<IResult>
                {
                    CreateMemoryUsageResult(),
                    CreateCpuUsageResult()
                };
                if (MonitorServicesEnabled)
                {
                    results.Add(CreateInputQueueItemsCountResult(rps));
                    results.Add(CreateUncalculatedCyclesCountResult(rps));
                    // Skipped when the service has no get-data dispatcher, because the result
                    // reads that dispatcher's counts.
                    if (rps.GetDataDispatcher != null)
                    {
                        results.Add(CreateGetDataDispatcherItemsCountResult(rps));
                    }
                    results.Add(CreateCalculateDispatcherItemsCountResult(rps));
                    results.Add(CreateOpenCalculateRequestsCountResult(rps));
                    results.Add(CreateOutputQueueItemsCountResult(rps));
                }
                // Results enter the service through its input queue, the same way as other raw
                // results.
                rps.InputQueue.OnSignalResultsAvailable(results);
            }
        }
        
        private IResult CreateMemoryUsageResult()
        {
            // Converts bytes to MB as a double: 1,258,291,200 bytes gives 1200.0. With a limit of
            // 1200, the warning bound is 960 and the error bound is 1200. A null LastMemoryUsage
            // stays null through the division and becomes NaN in CreateResult.
            return CreateResult(OutputNames.MemoryUsage,
                LastMemoryUsage/ (1024.0 * 1024.0),
                new NumericalEvaluationDescription
                {
                    MaxWarningValue = CriticalMemoryUsageMb*0.8,
                    MaxErrorValue = CriticalMemoryUsageMb,
                    MinErrorValue = 0.0,
                });
        }
        
        private IResult CreateCpuUsageResult()
        {
            // With CriticalCpuUsagePercent 80, the warning bound is 64 and the error bound is 80,
            // in the same percent unit as LastCpuUsagePercent.
            return CreateResult(OutputNames.CpuUsage,
                LastCpuUsagePercent,
                new NumericalEvaluationDescription
                {
                    MaxWarningValue = CriticalCpuUsagePercent * 0.8,
                    MaxErrorValue = CriticalCpuUsagePercent,
                    MinErrorValue = 0.0,
                });
        }
        
        private IResult CreateInputQueueItemsCountResult(XResultProcessingService rps)
        {
            // A MaxLength of 1000 gives a warning bound of 800 and an error bound of 950; the
            // trailing * 1.0 does not change the value.
            return CreateResult(OutputNames.InputQueueItemsCount,
                rps.InputQueue.CurrentLength,
                new NumericalEvaluationDescription
                {
                    MaxWarningValue = (rps.InputQueue.MaxLength * 0.8)*1.0,
                    MaxErrorValue = (rps.InputQueue.MaxLength * 0.95)*1.0,
                    MinErrorValue = 0.0,
                });
        }
        
        private IResult CreateUncalculatedCyclesCountResult(XResultProcessingService rps)
        {
            // No upper bounds are set for this count; only MinErrorValue 0.
            return CreateResult(OutputNames.UncalculatedCyclesCount,
                rps.CurrentUncalculatedCyclesCount,
                new NumericalEvaluationDescription
                {
                    MinErrorValue = 0.0,
                });
        }
        
        private IResult CreateGetDataDispatcherItemsCountResult(XResultProcessingService rps)
        {
            // Called only when GetDataDispatcher is not null. A MaxItemCount of 200 gives bounds
            // of 160 and 190.
            return CreateResult(OutputNames.GetDataDispatcherItemsCount,
                rps.GetDataDispatcher.CurrentItemCount,
                new NumericalEvaluationDescription
                {
                    MaxWarningValue = rps.GetDataDispatcher.MaxItemCount * 0.8,
                    MaxErrorValue = rps.GetDataDispatcher.MaxItemCount * 0.95,
                    MinErrorValue = 0.0,
                });
        }
        
        private IResult CreateCalculateDispatcherItemsCountResult(XResultProcessingService rps)
        {
            return CreateResult(OutputNames.CalculateDispatcherItemsCount,
                rps.CalculateDispatcher.CurrentItemCount,
                new NumericalEvaluationDescription
                {
                    MaxWarningValue = rps.CalculateDispatcher.MaxItemCount * 0.8,
                    MaxErrorValue = rps.CalculateDispatcher.MaxItemCount * 0.95,
                    MinErrorValue = 0.0,
                });
        }

        private IResult CreateOpenCalculateRequestsCountResult(XResultProcessingService rps)
        {
            // Read from the calculate dispatcher; like the uncalculated cycles count, it has only
            // the lower bound 0.
            return CreateResult(OutputNames.OpenCalculateRequestsCount,
                rps.CalculateDispatcher.OpenCalculateRequestsCount,
                new NumericalEvaluationDescription
                {
                    MinErrorValue = 0.0,
                });
        }
        
        private IResult CreateOutputQueueItemsCountResult(XResultProcessingService rps)
        {
            // Same 80 % and 95 % bounds as the input queue, but based on the output queue's
            // MaxLength.
            return CreateResult(OutputNames.OutputQueueItemsCount,
                rps.OutputQueue.CurrentLength,
                new NumericalEvaluationDescription
                {
                    MaxWarningValue = (rps.OutputQueue.MaxLength * 0.8) * 1.0,
                    MaxErrorValue = (rps.OutputQueue.MaxLength * 0.95) * 1.0,
                    MinErrorValue = 0.0,
                });
        }

        private IResult CreateResult(string resultName, double? value, NumericalEvaluationDescription evalDesc)
        {
            // A null value becomes NaN, both as the stored result value and as the input to
            // Evaluate. The output definition is found by its OutputNames string.
            var result = new DoubleResult((value ?? double.NaN), _outputs[resultName].Output)
            {
                EvaluationData = evalDesc,
            };
            // Error holds the verdict of evalDesc on this value, and the same evalDesc is attached
            // as EvaluationData.
            result.Error = evalDesc.Evaluate((value ?? double.NaN));
            return result;
        }

        private SQLiteConnection CreateConnection()
        {
            // Each call creates a new connection to _dbPath; every caller opens and disposes it
            // within a using block.
            return new SQLiteConnection("Data Source=" + _dbPath + "; Version=3;");
        }
        
        private void CreateDb()
        {
            // Deletes any existing file first, so a database with a different row count is
            // discarded completely.
            if (CalrefenFile.Exists(_dbPath))
            {
                CalrefenFile.Delete(_dbPath);
            }
            SQLiteConnection.CreateFile(_dbPath);
            using (SQLiteConnection dbConnection = CreateConnection())
            {
                dbConnection.Open();
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    // Time and StartTime are stored as text; the remaining columns hold the
                    // per-sample numbers written by OnCheck.
                    command.CommandText = "CREATE TABLE PerfData (Id INT PRIMARY KEY, Time TEXT, StartTime TEXT, PrivateBytes INT, CpuTotal REAL, CpuUser REAL, Threads INT, RawResultsAdded INT, EvaluatedResultsPublished INT, Errors INT, Warnings INT, Informations INT, Product TEXT)";
                    command.ExecuteNonQuery();
                }
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    using (var transaction = dbConnection .BeginTransaction())
                    {
                        // Pre-fills every Id from 0 to MaxNumLogEntries-1 with NULL columns, so
                        // OnCheck only ever UPDATEs existing rows and the row count stays fixed.
                        // All inserts commit in one transaction, and rows with a NULL Time are
                        // unused slots.
                        for (int i = 0; i < MaxNumLogEntries; i++)
                        {
                            command.CommandText = "INSERT INTO PerfData (Id, Time, StartTime, PrivateBytes, CpuTotal, CpuUser, Threads, RawResultsAdded, EvaluatedResultsPublished, Errors, Warnings, Informations, Product) " +
                                                  "VALUES (" + i.ToString(CultureInfo.InvariantCulture) + ", NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL)";
                            command.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }
        
        private int GetDbEntryCapacity()
        {
            using (SQLiteConnection dbConnection = CreateConnection())
            {
                dbConnection.Open();
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    // The row count equals the capacity, because rows are inserted only by
                    // CreateDb.
                    command.CommandText = "SELECT COUNT(*) FROM PerfData";
                    using (var reader = command.ExecuteReader())
                    {
                        reader.Read();
                        return reader.GetInt32(0);
                    }
                }
            }
        }
        
        private int GetLatestEntryIdFromDb()
        {
            using (SQLiteConnection dbConnection = CreateConnection())
            {
                dbConnection.Open();
                using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                {
                    // Time text in "yyyy-MM-dd HH:mm:ss" sorts chronologically as a string, so
                    // DESC puts the newest written row first; slots never written have a NULL Time
                    // and are excluded.
                    command.CommandText = "SELECT Id FROM PerfData WHERE Time NOT NULL ORDER BY Time DESC LIMIT 1";
                    var reader = command.ExecuteReader();
                    if (!reader.HasRows)
                    {
                        // Returning -1 makes the caller's +1 start writing at row 0.
                        return -1;
                    }
                    reader.Read();
                    return reader.GetInt32(0);
                }
            }
        }
        
        /// <summary>
        /// Each accepted check runs in this order: sample the process, publish status values,
        /// evaluate memory, evaluate CPU, send results, then write a log row if logging is active.
        /// </summary>
        private void OnCheck()
        {
            var process = System.Diagnostics.Process.GetCurrentProcess();

            var time = CalrefenDateTime.UtcNow;
            var dTime = time - _lastTime;
            // Drops calls that arrive less than half an interval after the previous accepted one;
            // with 60 s, a call after 20 s returns without touching any baseline. This also keeps
            // dTime well above zero for the divisions below.
            if (dTime < TimeSpan.FromSeconds(CheckIntervalSeconds / 2.0))
            {
                return;
            }
            _lastTime = time;
            var privateBytes = process.PrivateMemorySize64;
            // Integer division drops the fraction before the limit comparison: 1,300,000,000 bytes
            // gives 1239 MB.
            var privateMegaBytes = privateBytes / (1024L * 1024L);
            var totalProcessorTime = process.TotalProcessorTime;
            var dTotalProcessorTime = totalProcessorTime - _lastTotalProcessorTime;
            // Scales processor time to a share of the whole machine. With 4 processors, 30,000 ms
            // of processor time in a 60,000 ms interval gives 0.5 × 25 = 12.5, and all four cores
            // busy for the whole interval gives 100.
            var maxCpuUsage = 100.0 / Environment.ProcessorCount;
            var cpuTotal = (dTotalProcessorTime.TotalMilliseconds / dTime.TotalMilliseconds) * maxCpuUsage;
            _lastTotalProcessorTime = totalProcessorTime;

            LastCpuUsagePercent = cpuTotal;
            LastMemoryUsage = privateBytes;
            // The private setters of these two properties raise nothing, so the status changes are
            // signalled explicitly here.
            OnStatusValuePropertyChanged(LastCpuUsagePercent, nameof(LastCpuUsagePercent));
            OnStatusValuePropertyChanged(LastMemoryUsage, nameof(LastMemoryUsage));

            if (privateMegaBytes >= CriticalMemoryUsageMb)
            {
                _numCriticalMemoryUsageDetections++;
            }
            else
            {
                _numCriticalMemoryUsageDetections = 0;
                // Dropping below the limit clears the event text, so the status shows a message
                // only while memory stays critical.
                CriticalMemoryUsageMessageEvent = "";
            }
            // With 3 required, the first two over-limit checks only count. At the third, and at
            // every later over-limit check, the time throttle below is consulted.
            if (_numCriticalMemoryUsageDetections >= SuccessiveCriticalEventsRequiredForNotification)
            {
                // The message event and the timestamp change only when a notification is actually
                // due, not on every over-limit check.
                if (time - _criticalMemoryUsageNotificationSentTime >= TimeSpan.FromMinutes(MinimumTimeBetweenNotificationsMinutes))
                {
                    _criticalMemoryUsageNotificationSentTime = time;
                    var message = new LocalizableText("Memory usage critical (is: {0} Mb, critical limit is: {1} Mb)", privateMegaBytes, CriticalMemoryUsageMb);
                    // The status value receives the invariant-localised text, while SystemEvent
                    // receives the localizable message itself.
                    CriticalMemoryUsageMessageEvent = message.LocalizeInvariant();
                    if (NotificationsEnabled)
                    {
                        SystemEvent.Fire(this, message, LogLevel.Warning, DisplayBannerDialog: DisplayBannerDialog, Header: "Memory usage critical".ToLocalizableText());
                    }
                    // send command to local process
                    if (!string.IsNullOrEmpty(AutomaticCommandOnCriticalMemoryUsageNotification))
                    {
                        // The comparison is an exact, case-sensitive match on the whole setting.
                        if (AutomaticCommandOnCriticalMemoryUsageNotification == "GC.Collect()")
                        {
                            GC.Collect();
                        }
                        else
                        {
                            try
                            {
                                // The whole string is passed to Process.Start as a single
                                // argument. Any exception is caught and logged as a warning, so
                                // the CPU evaluation and logging below still run.
                                System.Diagnostics.Process.Start(AutomaticCommandOnCriticalMemoryUsageNotification);
                            }
                            catch (Exception e)
                            {
                                Logger.Warning($"Execution of automatic command on critical memory notification failed: {e}.");
                            }
                        }
                    }
                }
            }
            // Same consecutive-detection and throttle logic as for memory, but there is no
            // automatic command for CPU.
            if (cpuTotal >= CriticalCpuUsagePercent)
            {
                _numCriticalCpuUsageDetections++;
            }
            else
            {
                _numCriticalCpuUsageDetections = 0;
                CriticalCpuUsageMessageEvent = "";
            }
            if (_numCriticalCpuUsageDetections >= SuccessiveCriticalEventsRequiredForNotification)
            {
                if (time - _criticalCpuUsageNotificationSentTime >= TimeSpan.FromMinutes(MinimumTimeBetweenNotificationsMinutes))
                {
                    _criticalCpuUsageNotificationSentTime = time;
                    // The P1 format expects fractions, so both percentages are divided by 100:
                    // 92.345 becomes 0.92345 and is shown as 92.3 with a percent sign.
                    var message = new LocalizableText("Cpu usage critical (is: {0:P1}, critical limit is: {1:P1})", cpuTotal/100.0, CriticalCpuUsagePercent/100.0);
                    CriticalCpuUsageMessageEvent = message.LocalizeInvariant();
                    if (NotificationsEnabled)
                    {
                        SystemEvent.Fire(this, message, LogLevel.Warning, DisplayBannerDialog: DisplayBannerDialog, Header: "Cpu usage critical".ToLocalizableText());
                    }
                }
            }

            // Results are sent whether or not logging is enabled.
            CreateAndSendResults();

            if (!LoggingEnabled || _dbPath == null)
            {
                return;
            }
            
            var startTime = process.StartTime.ToUniversalTime();
            var userProcessorTime = process.UserProcessorTime;
            var dUserProcessorTime = userProcessorTime - _lastUserProcessorTime;
            // Same scaling as cpuTotal, but using user-mode processor time only; its baseline
            // advances only on logged checks.
            var cpuUser = (dUserProcessorTime.TotalMilliseconds / dTime.TotalMilliseconds) * maxCpuUsage;
            _lastUserProcessorTime = userProcessorTime;
            var numThreads = process.Threads.Count;
            var numRawResultsAdded = XResultProcessingServiceInputQueue.NumRawResultsAdded;
            // Logs the increments since the previous logged sample. The first increment is
            // measured from the baselines taken in PostSubcomponentsInit.
            var dNumRawResultsAdded = numRawResultsAdded - _lastNumRawResultsAdded;
            _lastNumRawResultsAdded = numRawResultsAdded;
            var numEvaluatedResultsPublished = XResultProcessingServiceOutputQueue.NumEvaluatedResultsPublished;
            var dNumEvaluatedResultsPublished = numEvaluatedResultsPublished - _lastNumEvaluatedResultsPublished;
            _lastNumEvaluatedResultsPublished = numEvaluatedResultsPublished;
            var numErrorsLogged = Logger.NumErrorsLogged;
            var dNumErrorsLogged = numErrorsLogged - _lastNumErrorsLogged;
            _lastNumErrorsLogged = numErrorsLogged;
            var numWarningsLogged = Logger.NumWarningsLogged;
            var dNumWarningsLogged = numWarningsLogged - _lastNumWarningsLogged;
            _lastNumWarningsLogged = numWarningsLogged;
            var numInformationsLogged = Logger.NumInformationsLogged;
            var dNumInformationsLogged = numInformationsLogged - _lastNumInformationsLogged;
            _lastNumInformationsLogged = numInformationsLogged;

            // Product descriptions of the running process controllers, with null descriptions
            // skipped.
            var products = _applicationController.ProcessControllers
                .Where(x => x.IsRunning)
                .Select(x => x.ProductDescription)
                .Where(x => x != null)
                .ToList();
            // Distinct names are joined by "; ": two controllers running "A" and one running "B"
            // give "A; B". With no products the value is null.
            var productName = products.Any() ? string.Join("; ", products.Select(x => x.Name).Distinct()) : null;
            
            lock (_dbFileAccessLock)
            {
                using (var dbConnection = CreateConnection())
                using (var command = new SQLiteCommand(dbConnection))
                {
                    dbConnection.Open();
                    // Numbers are formatted with InvariantCulture, so decimals use '.' whatever
                    // the system culture; the CPU values keep two decimals.
                    command.CommandText = $"UPDATE PerfData SET " +
                                          $"Time = '{time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}', " +
                                          $"StartTime = '{startTime.ToString("yyyy-MM-dd HH:mm:ss",CultureInfo.InvariantCulture)}', " +
                                          $"PrivateBytes = {privateBytes.ToString(CultureInfo.InvariantCulture)}, " +
                                          $"CpuTotal = {cpuTotal.ToString("F2", CultureInfo.InvariantCulture)}, " +
                                          $"CpuUser = {cpuUser.ToString("F2", CultureInfo.InvariantCulture)}, " +
                                          $"Threads = {numThreads.ToString(CultureInfo.InvariantCulture)}, " +
                                          $"RawResultsAdded = {dNumRawResultsAdded.ToString(CultureInfo.InvariantCulture)}, " +
                                          $"EvaluatedResultsPublished = {dNumEvaluatedResultsPublished.ToString(CultureInfo.InvariantCulture)}, " +
                                          $"Errors = {dNumErrorsLogged.ToString(CultureInfo.InvariantCulture)}, " +
                                          $"Warnings = {dNumWarningsLogged.ToString(CultureInfo.InvariantCulture)}, " +
                                          $"Informations = {dNumInformationsLogged.ToString(CultureInfo.InvariantCulture)}, " +
                                          "Product = @product " +
                                          $"WHERE Id = {_nextEntryId.ToString(CultureInfo.InvariantCulture)}";
                    // A null product name is mapped to DBNull.Value, so the Product column stores
                    // NULL.
                    command.Parameters.AddWithValue("@product", (object)productName ?? DBNull.Value);
                    command.ExecuteNonQuery();
                }
            }

            // Advanced only after the UPDATE returns. After the last row it wraps to 0, so the
            // oldest slot is overwritten next: with 86400 rows, 86399 is followed by 0.
            _nextEntryId = (_nextEntryId + 1) % MaxNumLogEntries;
        }
        
        #endregion
    }
}
