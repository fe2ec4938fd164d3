using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
#region

using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Data;
using CALREFEN.IO.Database;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Providers;
using CALREFEN.Toolkit.Services.Queue;

#endregion

namespace CALREFEN.Toolkit.Services.DataHistory
{
    /// <summary>
    /// The DataHistory Service is responsible for storing data to a SQL Server.
    /// This service should not be used as long as no DB connection can be guaranteed, because events generated will not be forwarded.
    /// </summary>
    public abstract class DataHistoryServiceBase : QueueServiceBase
    {
        #region fields

        /// <summary>
        /// Holds references for all faulted items that can't be dequeued and therefore are kept in queue until they either can be written to database or
        /// their <see cref="DataHistoryServiceBase.RetryAttempts" /> is used up.
        /// </summary>
        protected readonly Queue<QueueItem> FaultedItems = new Queue<QueueItem>();

        /// <summary>
        /// Timer that periodically checks for bulk copy jobs that are ready to be enqueued to save their data.
        /// </summary>
        private IntervalActionHelper _bulkCopyJobTimer;

        /// <summary>
        /// Cached value of <see cref="CostLimitInBytes" />.
        /// </summary>
        private long? _costLimitInBytes;

        private readonly object _costLimitReachedSyncRoot = new object();

        private Task _costLimitReachedHandlerTask;

        /// <summary>
        /// Timer for periodically check size of database.
        /// </summary>
        private IntervalActionHelper _sizeManagerTimer;

        #endregion

        #region abstract methods

        protected abstract DatabaseBulkCopyJobBase GetOrCreateBulkCopyJobForResult(IResult result);

        protected abstract IEnumerable<DatabaseBulkCopyJobBase> GetBulkCopyJobs();

        protected abstract bool BulkCopyJobWillBeEnqueued(DatabaseBulkCopyJobBase dataBaseBulkCopyJob);

        /// <summary>
        /// Gets a <see cref="IProductDefinition"/> definition based on the unique Id.
        /// This method is invoked by product manager and therefore needs to find an approperiate mapping.
        /// </summary>
        /// <param name="productId">The unique identifier.</param>
        /// <returns></returns>
        protected abstract IProductDefinition GetProductDefinition(Guid productId);

        protected abstract void DeleteDataOlderThanDays(int deleteAfterDays);

        protected abstract void DeleteOldDataUpToSpaceUsageLevel(double desiredSpaceUsageLevel);

        #endregion

        #region constructor

        protected DataHistoryServiceBase()
        {
            // The default interval for checking whether buffered bulk copy jobs are ready is one
            // second.
            BulkJobCheckInterval = TimeSpan.FromSeconds(1d);
        }

        #endregion

        /// <summary>
        /// Lock on adding a new results and flushing data.
        /// </summary>
        protected ReaderWriterLockSlim AddResultLock = new ReaderWriterLockSlim();

        public IInputRequestManager InputManager { get; set; }

        /// <summary>
        /// Cost value that represents how big the currently buffered bulk copy jobs are in bytes.
        /// Every bulk copy job will have a cost value that represents it's size as approximately estimation.
        /// This value is the sum of all buffered data.
        /// </summary>
        protected int Cost { get; set; }

        /// <summary>
        /// Reports if there are currently items waiting in the queue to be processed.
        /// </summary>
        public override bool HasUnprocessedItems
        {
            get
            {
                // Faulted items and jobs still buffering count as unprocessed, so a stop waits for
                // them as well as for the regular queue.
                return base.HasUnprocessedItems || FaultedItems.Any() || GetBulkCopyJobs().Any();
            }
        }

        protected bool DatabaseInitialized { get; set; }

        /// <summary>
        /// Defines the maximum amount of buffered data in mega bytes. Depending on the amount of data currently bufferd this value might be exceeded, but after limit exceed the buffer is actively flused/persisted to hard drive.
        /// </summary>
        protected long CostLimitInBytes
        {
            get
            {
                if (!_costLimitInBytes.HasValue)
                {
                    // CostLimit is given in megabytes, so 1024 * 1024 converts it to bytes; a
                    // CostLimit of 100 gives 104857600. The result is cached on first read, so
                    // changing CostLimit afterwards has no effect on this value.
                    _costLimitInBytes = CostLimit * 1024 * 1024;
                }
                return _costLimitInBytes.Value;
            }
        }

        public virtual TimeSpan BulkJobCheckInterval { get; set; }

        #region configuration properties

        /// <summary>
        ///     Sets the connection string to the database.
        /// </summary>
        [PropertyAttribute("DataHistoryConnectionString", "DataHistoryServiceBaseConnectionString",
            "DataHistoryServiceBaseCategoryGeneral", "DataHistoryServiceBaseConnectionStringDescription", SortOrder = 10)]
        public virtual string ConnectionString { get; set; }

        /// <summary>
        /// Defines the maximum amount of buffered data in mega bytes. Depending on the amount of data currently bufferd this value might be exceeded, but after limit exceed the buffer is actively flused/persisted to hard drive.
        /// </summary>
        [PropertyAttribute("DataHistoryBufferedMegaBytesLimit", "DataHistoryBufferedMegaBytesLimit", "DataHistoryServiceBaseCategoryGeneral", "DataHistoryBufferedMegaBytesLimitDescription", -1L, -1L, 3024L, IsVisible = false)]
        public virtual long CostLimit { get; set; }

        [PropertyAttribute("QueueLength", "Maximum Items in Service Queue", "General", "Defines the maximum amount of items in service queue.", 500, 500, 500000, IsVisible = false)]
        public override int MaximumQueueLength { get; set; }

        /// <summary>
        ///     Defines the number of retries before stopping the service because of repeated database errors. A reset to zero will be
        ///     performed
        ///     after any successful database write as this assumes a restored database connection.
        /// </summary>
        [PropertyAttribute("RetryAttempts", "DataHistoryServiceBaseRetryAttempts",
            "DataHistoryServiceBaseCategoryErrorHandling", "DataHistoryServiceBaseRetryAttemptsDescription", DefaultValue = 10, MinValue = 1, MaxValue = 100,
            SortOrder = 30)]
        public int RetryAttempts { get; set; }

        /// <summary>
        ///     Defines if spectra out of data results will be written to the database.
        /// </summary>
        [PropertyAttribute("WriteSpectra", "DataHistoryServiceBaseWriteSpectra",
            "DataHistoryServiceBaseCategoryOutput",
            "DataHistoryServiceBaseWriteSpectraDescription", true, SortOrder = 2001)]
        public virtual bool WriteSpectra { get; set; }

        /// <summary>
        ///     Defines if scalar out of data results will be written to the database.
        /// </summary>
        [PropertyAttribute("WriteScalar", "DataHistoryServiceBaseWriteScalar",
            "DataHistoryServiceBaseCategoryOutput",
            "DataHistoryServiceBaseWriteScalarDescription", true, SortOrder = 2001)]
        public virtual bool WriteScalar { get; set; }

        /// <summary>
        ///     Defines if complex out of data results will be written to the database.
        /// </summary>
        [PropertyAttribute("WriteComplex", "DataHistoryServiceBaseWriteComplex",
            "DataHistoryServiceBaseCategoryOutput",
            "DataHistoryServiceBaseWriteComplexDescription", true, SortOrder = 2001)]
        public virtual bool WriteComplex { get; set; }

        /// <summary>
        ///     Defines if statistical out of data results will be written to the database.
        /// </summary>
        [PropertyAttribute("WriteStatistics", "DataHistoryServiceBaseWriteStatistics",
            "DataHistoryServiceBaseCategoryOutput",
            "DataHistoryServiceBaseWriteStatisticsDescription", true, SortOrder = 2002)]
        public virtual bool WriteStatistics { get; set; }

        [PropertyAttribute("AutoDeleteBehavior", "DataHistoryAutoDeleteBehavior",
            "DataHistoryServiceBaseCategoryAutoDelete", "DataHistoryAutoDeleteBehaviorDescription", AutoDeleteBehavior.DeleteWhenSpaceShortAutomatically, SortOrder = 3001, MayAffectOtherProperties = true)]
        public virtual AutoDeleteBehavior AutoDeleteBehavior { get; set; }

        [PropertyAttribute("DeleteAfterDays", "DataHistoryDeleteAfterDays", "DataHistoryServiceBaseCategoryAutoDelete", "DataHistoryDeleteAfterDaysDescription", 30, 1, 365, SortOrder = 3002, MayAffectOtherProperties = true)]
        public virtual int DeleteAfterDays { get; set; }

        /// <summary>
        ///     Gets or sets the space usage level, that if reached and <see cref="AutoDeleteBehavior" /> is set to
        ///     <see cref="AutoDeleteBehavior.DeleteWhenSpaceShortAutomatically" />
        ///     an automated deletion is performed. Default is 85%.
        /// </summary>
        /// <value>
        ///     The space usage level.
        /// </value>
        [PropertyAttribute("SpaceUsageLevelPercent", "DataHistorySpaceUsageLevelPercent", "DataHistoryServiceBaseCategoryAutoDelete", "SpaceUsageLevelPercentDescription", 85, 30, 95, SortOrder = 3003, MayAffectOtherProperties = true, IsVisible = false)]
        public virtual double SpaceUsageLevelPercent { get; set; }

        /// <summary>
        /// Gets or sets the space to free up in percent if deletion is performed. Default is 10%.
        /// </summary>
        /// <value>
        /// The space to free up on delete.
        /// </value>
        [PropertyAttribute("SpaceToFreeUpOnDelete", "DataHistorySpaceToFreeUpOnDelete", "DataHistoryServiceBaseCategoryAutoDelete", "SpaceToFreeUpOnDeleteDescription", 10, 5, 85, SortOrder = 3004, MayAffectOtherProperties = true, IsVisible = false)]
        public virtual double SpaceToFreeUpOnDelete { get; set; }

        #endregion

        #region override methods

        /// <summary>
        /// Attaches the specific service to the event manager.
        /// </summary>
        /// <param name="eventManager">The event manager.</param>
        protected override void OnAttachToEventManager(IEventManager eventManager)
        {
            EventManager.ProductChangeRequest += OnProductChangeRequest;
            base.OnAttachToEventManager(eventManager);
        }

        /// <summary>
        /// Detaches the specific service to the event manager.
        /// </summary>
        /// <param name="eventManager">The event manager.</param>
        protected override void OnDetachFromEventManager(IEventManager eventManager)
        {
            EventManager.ProductChangeRequest -= OnProductChangeRequest;
            base.OnDetachFromEventManager(eventManager);
        }

        /// <summary>
        /// OnStarting will set stopping flag to false and resolve the input manager.
        /// </summary>
        protected override bool OnStarting()
        {
            IsStopping = false;
            InputManager = ServiceLocator.TryGet<IInputRequestManager>();
            // The task field is cleared so that a cost limit reached after a restart can start the
            // stop handler again.
            _costLimitReachedHandlerTask = null;
            return base.OnStarting();
        }

        /// <summary>
        /// OnStarted the bulk copy and database size timers will be started.
        /// </summary>
        protected override void OnStarted()
        {
            // Activate a timer that periodically checks if the bulk job can be enqueued and therefore persisted into database.
            _bulkCopyJobTimer = new IntervalActionHelper(BulkJobCheckInterval, CheckBulkCopyJobCanBeEnqueued) { IsEnabled = true };

            // Activate a timer that periodically checks the size of the database.
            var intervalMinutes = 5;
            _sizeManagerTimer = new IntervalActionHelper(TimeSpan.FromMinutes(intervalMinutes), CheckDatabaseSize) { IsEnabled = true };
            base.OnStarted();
        }

        /// <summary>
        /// Here you need to check if the database is ready to receive data. This will notify the <see cref="DatabaseInitialized" /> and assume that this service will work.
        /// </summary>
        protected virtual void EnsureDataBaseReady()
        {
            // mark database as initialized, because there are no checks for something like verison or other connectivity tests.
            DatabaseInitialized = true;
        }

        protected void CheckDatabaseSize()
        {
            // This flag stops overlapping size checks when one check runs longer than the timer
            // interval. It is a plain bool, not a lock.
            if (_checkingDatabaseSize)
            {
                // Don't run this part in parallell.
                return;
            }

            _checkingDatabaseSize = true;

            try
            {
                // The space checks and deletions are skipped until EnsureDataBaseReady has marked
                // the database as initialized.
                if (!DatabaseInitialized)
                {
                    return;
                }

                double currentUsagePercent = GetDataBaseSpaceUsagePercent();
                if (AutoDeleteBehavior == AutoDeleteBehavior.JustWarn)
                {
                    // In JustWarn mode, above 95 percent the service stops, from 75 up to 95
                    // percent it only warns, and below that nothing happens.
                    if (currentUsagePercent > 95)
                    {
                        InvokeSystemEvent(LogLevel.Warning, "ERR_DATABASE_FULL_STOP {0}", currentUsagePercent);
                        // Stop runs on another task, and this timer callback waits for it to
                        // finish.
                        Task.Factory.StartNew(Stop).Wait();
                    }
                    else if (currentUsagePercent >= 75)
                    {
                        InvokeSystemEvent(LogLevel.Warning, "WRN_DATABASE_FULL {0}", currentUsagePercent);
                    }
                }
                else if (AutoDeleteBehavior == AutoDeleteBehavior.DeleteIfOlderThanDeleteAfterDays)
                {
                    DeleteDataOlderThanDays(DeleteAfterDays);
                }
                else if (AutoDeleteBehavior == AutoDeleteBehavior.DeleteWhenSpaceShortAutomatically)
                {
                    if (currentUsagePercent > SpaceUsageLevelPercent)
                    {
                        // Example: at 90 percent usage with SpaceToFreeUpOnDelete set to 10, old
                        // data is deleted down to a target of 80 percent.
                        DeleteOldDataUpToSpaceUsageLevel(currentUsagePercent - SpaceToFreeUpOnDelete);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Name, @"Error while checking database size: " + ex);
                InvokeSystemEvent(LogLevel.Error, "ERR_DELETE_DATA {0}", ex.GetBaseException().GetLocalizableMessage());
            }
            finally
            {
                _checkingDatabaseSize = false;
            }
        }

        protected void OnSpaceUsageExceed()
        {
            LocalizableText stopMessage = CreateUserFriendlyServiceStopCauseMessage(ServiceStopMessages.ErrDatabaseFullStop);
            InvokeSystemEvent(LogLevel.Error, stopMessage);
            StopService(stopMessage, true);
        }

        protected double GetDataBaseSpaceUsagePercent()
        {
            var tools = new SqlServerTools(BuildConnectionString());
            // Usage is measured against the MaxSizeMb of the first data file. First throws if no
            // database info is returned, and FirstOrDefault returning null would throw on the
            // MaxSizeMb access.
            long maxSizeMb = tools.GetDatabaseInfos(tools.DatabaseName).First().Value.Files.FirstOrDefault((f) => f.Type == DbFileType.Data).MaxSizeMb;
            // Example: 850 MB used of a 1000 MB maximum gives 85.0. The cast to double keeps the
            // division from being integer division.
            return (double)tools.SizeInfo.TotalUsedMb / maxSizeMb * 100;
        }

        /// <summary>
        /// Checks if a bulk copy job can be enqueded into the queue. This will be performed when a job is ready.
        /// </summary>
        protected void CheckBulkCopyJobCanBeEnqueued()
        {
            foreach (DatabaseBulkCopyJobBase job in GetBulkCopyJobs())
            {
                if (job.IsReadyForPersistance)
                {
                    if (BulkCopyJobWillBeEnqueued(job))
                    {
                        var item = new QueueItem(job);
                        EnqueItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// Performs a flush/persitance of the currently buffer bulk jobs.
        /// </summary>
        public void Flush()
        {
            foreach (DatabaseBulkCopyJobBase job in GetBulkCopyJobs())
            {
                if (BulkCopyJobWillBeEnqueued(job))
                {
                    var item = new QueueItem(job);
                    EnqueItem(item);
                }
            }
        }

        /// <summary>
        /// OnStopped will stop the bulk copy and database size timers.
        /// </summary>
        protected override void OnStopped()
        {
            // The timers are created only in OnStarted, so this assumes OnStarted has run before a
            // stop.
            _bulkCopyJobTimer.Finish(false);
            _sizeManagerTimer.Finish(false);

            base.OnStopped();
        }
        
        /// <summary>
        ///     Indicates if the service is still processing bulk copy jobs and queue items. This can be caluclated and verified by
        ///     <see cref="DataHistoryServiceBase.HasUnprocessedItems" />.
        /// </summary>
        /// <param name="shutDownTimeMs">The shut down time ms.</param>
        /// <param name="force">if set to <c>true</c> [force] not waiting.</param>
        protected override void OnStopping(int shutDownTimeMs, bool force)
        {
            try
            {
                if (force)
                {
                    return;
                }

                // Wait until all still unqueued bulk copy jobs are processed
                const int checkCancelDelay = 100;
                bool waitCanceled = false;
                var watch = Stopwatch.StartNew();
                DialogRequest request = null;
                if (InputManager != null)
                {
                    request = new DialogRequest(string.Empty, new LocalizableText("MSG_TITLE_SERVICE_STILL_PROCESSING {0}", Name),
                        new LocalizableText("MSG_SERVICE_STILL_PROCESSING {0}", Name))
                    {
                        ShowOkButton = false
                    };
                    // This handler stays attached after the wait is over, and it matches only the
                    // response to this dialog request.
                    InputManager.ResponseReceived += (s, a) =>
                    {
                        if (a.Response.UniqueID == request.UniqueID)
                        {
                            waitCanceled = true;
                        }
                    };
                    InputManager.AddRequest(request);
                    InputManager.EnableRequest(request.UniqueID);
                }
                else
                {
                    // Notify that the service is still working.
                    InvokeSystemEvent(new SystemEventArgs(new SystemEvent(new LocalizableText("MSG_SERVICE_STILL_PROCESSING {0}", Name))
                    {
                        Category = Name,
                        NeedsAcknowledge = true,
                        ShowMessageBox = true
                    }));
                }

                // When the process is interactive, only the completion of the work or the dialog
                // response ends this wait. The timeout applies only when the process is not
                // interactive.
                while (HasUnprocessedItems && !waitCanceled)
                {
                    if (!Environment.UserInteractive && watch.ElapsedMilliseconds > shutDownTimeMs)
                    {
                        Logger.Warning(Name, string.Format("Forcing stop after {0}ms timeout while waiting for {1} unprocessed items to complete", shutDownTimeMs, Items.Count));
                        // On a timeout the dialog request is left as it is, because this return
                        // skips the cleanup below, while the finally block still calls the base
                        // stop.
                        return;
                    }

                    Thread.Sleep(checkCancelDelay);
                }

                if (request != null)
                {
                    InputManager.DisableRequest(request.UniqueID);
                    InputManager.DeleteRequest(request.UniqueID);
                }
            }
            finally
            {
                base.OnStopping(shutDownTimeMs, force);
            }
        }

        protected override LocalizableText BuildUserfriendlyErrorMessageFromError(QueueItem item)
        {
            return base.BuildUserfriendlyErrorMessageFromError(item);
        }

        /// <summary>
        /// Processes the write queue item. This item is a <see cref="DatabaseBulkCopyJobBase" />.
        /// This will try to save the bulk copy job to the sql database.
        /// </summary>
        /// <param name="queueItem">The message.</param>
        protected override void ProcessQueueItem(QueueItem queueItem)
        {
            var bulkCopyJob = queueItem.QueueObject as DatabaseBulkCopyJobBase;

            if (bulkCopyJob != null)
            {
                bulkCopyJob.SaveToDatabase();
                // Cost is only reduced after SaveToDatabase returns, so a failed save leaves the
                // job's cost counted while it is retried.
                Cost -= bulkCopyJob.Cost;
            }
        }

        /// <summary>
        /// Here all results are splitted into <see cref="IBulkCopyJob" /> based on their data type (<see cref="IDoubleResult" />, <see cref="ISpectrumResult" />, <see cref="IComplexResult" />).
        /// Please see also the overrides for the specific services.
        /// </summary>
        /// <param name="data">Payload data. Well be checked for occurence of <see cref="IResult" />, <see cref="IResult" />, or <see cref="ISpectrumResult" />.</param>
        protected override void OnWriteData(object data)
        {
            bool isItemResult = data is IResult;
            bool isItemListResult = data is IEnumerable<IResult>;
            // Incoming data is dropped without buffering once the buffer limit is reached or a
            // stop has begun.
            if (CheckCostLimitExceeded() || IsStopping)
            {
                // exceeded the size of maximum buffer size.
                return;
            }

            // Writers share the read lock so they can add results concurrently, while a holder of
            // the write lock gets exclusive access against every writer.
            AddResultLock.EnterReadLock();

            try
            {
                if (isItemResult)
                {
                    SplitResultsByType((IResult)data);
                }
                else if (isItemListResult)
                {
                    // this is an list of data
                    SplitResultsByType((IEnumerable<IResult>)data);
                }
                else
                {
                    OnWriteNonResultData(data);
                }

                // do the queue stuff
                base.OnWriteData(data);
            }
            finally
            {
                AddResultLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Overwrite this method in order to gain access on to non result data that is written to <see cref="OnWriteData"/>. Keep in mind that the AddResultLock is locked here, so do here only fast,
        /// async safe operations by copy data.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnWriteNonResultData(object data)
        {
        }

        /// <summary>
        /// Splits the results by its type.
        /// </summary>
        /// <param name="results">The results.</param>
        protected virtual void SplitResultsByType(IEnumerable<IResult> results)
        {
            // this is an list of data
            foreach (IResult result in results)
            {
                SplitResultsByType(result);
            }
        }

        /// <summary>
        /// Splits the results by its type.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <enum cref="CALREFEN.Math.Calculation.IComplexResult" />
        protected virtual void SplitResultsByType(IResult result)
        {
            var spectrumResult = result as ISpectrumResult;
            var mappedDoubleResult = result as IDoubleResult;
            var mappedComplexResult = result as IComplexResult;
            var mappedStaticResultDouble = result as IDoubleStatisticResult;
            // A result implementing several of these interfaces is added to each matching job, and
            // its cost is counted once for each.
            if (WriteSpectra && spectrumResult != null)
            {
                GetOrCreateBulkCopyJobForResult(spectrumResult).AddResult(spectrumResult);
                Cost += GetCost(spectrumResult);
            }
            // Statistic results also implement IDoubleResult, so they are kept out of the scalar
            // path and buffered once, by the statistics branch only.
            if (WriteScalar && mappedDoubleResult != null && mappedStaticResultDouble == null)
            {
                GetOrCreateBulkCopyJobForResult(mappedDoubleResult).AddResult(mappedDoubleResult);
                Cost += GetCost(mappedDoubleResult);
            }
            if (WriteComplex && mappedComplexResult != null)
            {
                GetOrCreateBulkCopyJobForResult(mappedComplexResult).AddResult(mappedComplexResult);
                Cost += GetCost(mappedComplexResult);
            }
            if (WriteStatistics && mappedStaticResultDouble != null)
            {
                GetOrCreateBulkCopyJobForResult(mappedStaticResultDouble).AddResult(mappedStaticResultDouble);
                Cost += GetCost(mappedStaticResultDouble);
            }
        }

        /// <summary>
        /// Checks of the size of data buffer is exceeded.
        /// </summary>
        /// <returns></returns>
        protected bool CheckCostLimitExceeded()
        {
            if (CostLimit < 0)
            {
                return false;
            }

            // Cost is an int compared against a long limit; the check is only reached when
            // CostLimit is zero or more, because a negative CostLimit turns the limit off.
            if (Cost >= CostLimitInBytes)
            {
                // This will prevent stucked service
                if (_costLimitReachedHandlerTask == null)
                {
                    lock (_costLimitReachedSyncRoot)
                    {
                        if (_costLimitReachedHandlerTask == null)
                        {
                            _costLimitReachedHandlerTask = Task.Factory.StartNew(OnCostLimitExceed);
                        }
                    }
                }

                // Data is dropped while the limit is reached, and the stop runs on its own task so
                // the writing thread is not blocked by it.
                return true;
            }

            return false;
        }

        private void OnCostLimitExceed()
        {
            LocalizableText stopMessage = CreateUserFriendlyServiceStopCauseMessage(ServiceStopMessages.ErrCostLimitExceeded);
            InvokeSystemEvent(LogLevel.Error, stopMessage);
            StopService(stopMessage, true);
        }

        /// <summary>
        /// Gets the cost (or size in byte) of an double double result mapping.
        /// </summary>
        /// <returns></returns>
        protected virtual int GetCost(IDoubleResult mappedDoubleResult)
        {
            return 100;
        }

        /// <summary>
        /// Gets the cost (or size in byte) of an double complex result mapping.
        /// </summary>
        /// <param name="mappedComplexResult">The result.</param>
        /// <returns></returns>
        protected virtual int GetCost(IComplexResult mappedComplexResult)
        {
            return 200;
        }

        protected virtual int GetCost(ISpectrumResult spectrumResult)
        {
            // Example: a spectrum of 1000 values costs 1000 * 16 + 100 = 16100 bytes.
            return spectrumResult.Value.Length * 16 + 100;
        }

        /// <summary>
        /// Protects the data written into database by waiting until the process was successful. If some error occure the job can't be
        /// written in database because no valid connection is
        /// available, then it will wait for a valid connection, You can set the time between each persistence tries be setting
        /// RetryWaitTime.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="optionalTemporaryUnavailableMessage"></param>
        protected override bool OnError(QueueItem item, out LocalizableText optionalTemporaryUnavailableMessage)
        {
            optionalTemporaryUnavailableMessage = null;

            // Retries continue while ErrorCount is at most RetryAttempts. With RetryAttempts = 10,
            // the eleventh consecutive error stops the service, and the message reports 10 failed
            // retries through ErrorCount - 1.
            if (item.ErrorCount <= RetryAttempts)
            {
                string lastException = item.LastException != null ? item.LastException.ToString() : @"??";
                string eventSessageShortException = item.LastException != null ? item.LastException.GetBaseException().Message : @"??";
                // A period is appended only to a real message, so the "??" placeholder stays
                // unchanged. An empty message would throw here, because Substring gets a negative
                // start index.
                if (eventSessageShortException != @"??" && eventSessageShortException.Substring(eventSessageShortException.Length - 1) != @".")
                {
                    eventSessageShortException += @".";
                }

                InvokeSystemEventWithCategory(
                    LogLevel.Error,
                    Name,
                    new LocalizableText("WRN_SAVE_TO_DATABASE {0}", eventSessageShortException));
                Logger.Error(
                    Name,
                    string.Format("The service \"{0}\" of encountered an error while saving to the database. The action will be performed again until the limit of retries has been reached. Error Count {1}/{2}, Message:\r\n{3}", Name, item.ErrorCount, RetryAttempts, lastException));

                // Try it again
                // put item as last item in behind other faulted items
                if (!FaultedItems.Contains(item))
                {
                    FaultedItems.Enqueue(item);
                }

                return false;
            }

            var lastError = item.LastException != null ? item.LastException.ToString() : "??";
            string eventMessageShortError = item.LastException != null ? item.LastException.GetBaseException().Message : "??";
            if (eventMessageShortError != @"??" && eventMessageShortError.Substring(eventMessageShortError.Length - 1) != @".")
            {
                eventMessageShortError += @".";
            }

            // Max error reached, so stop service
            LocalizableText stopMessage = CreateUserFriendlyServiceStopCauseMessage(new LocalizableText("ERR_SAVE_TO_DATABASE {0}{1}", item.ErrorCount - 1, eventMessageShortError));
            InvokeSystemEventWithCategory(LogLevel.Error, Name, stopMessage);
            Logger.Error(
                Name,
                string.Format("The service \"{0}\" will be stopped because of too many consecutive errors while saving to the database: {1}", Name, lastError));
            optionalTemporaryUnavailableMessage = stopMessage;
            return true;
        }

        /// <summary>
        /// Performs faulted item dequeuing and processing by trying to process them first until the exception rate is exceeded.
        /// </summary>
        /// <returns></returns>
        protected override bool CanTakeNextItem(CancellationToken cancellationToken)
        {
            // Faulted items are retried before any new item is taken, so older data gets written
            // first. An item that fails again is enqueued once more by OnError, so this loop keeps
            // going until every faulted item is written or the retry limit stops the service.
            while (FaultedItems.Count > 0)
            {
                QueueItem item = FaultedItems.Dequeue();

                try
                {
                    ProcessQueueItem(item);
                    OnItemProcessedAndDequeued(item);
                }
                catch (Exception ex)
                {
                    // If the service is dequeueing one item after the other in its own thread,
                    // this process might be terminated by a cancel request. This should be
                    // propagated as OperationCanceledException
                    if (CurrentCancellationTokenSource.IsCancellationRequested)
                    {
                        throw new TaskCanceledException();
                    }

                    // an error occured while trying to write a queueitem:
                    // increasing the error count of this item
                    // and allowing the service to stop on error if the count exeeds the maximum error count
                    item.ErrorCount++;
                    item.LastException = ex;
                    LocalizableText optionalTempUnavailablityMessage;
                    bool forceStop = OnError(item, out optionalTempUnavailablityMessage);
                    if (forceStop)
                    {
                        // The stop runs on another task and is waited for here, then false keeps
                        // any further item from being taken.
                        Task.Factory.StartNew(() => StopService(optionalTempUnavailablityMessage, true)).Wait();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets executed when the result mapping changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args">The <see cref="ProductChangeEventArgs" /> instance containing the event data.</param>
        protected virtual void OnProductChangeRequest(object sender, ProductChangeEventArgs args)
        {
        }

        protected static string ToSecondPrecisionToString(ref DateTime d)
        {
            // The DateTime passed in is also truncated to whole seconds, so the caller's variable
            // matches the formatted text. Example: 12:30:45.678 becomes '…12:30:45'.
            d = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second, d.Kind);
            return string.Format(
                "'{0:yyyy}-{0:MM}-{0:dd} {0:HH}:{0:mm}:{0:ss}'", d);
        }

        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();

            // AutoDeleteBehavior
            List<PropertyAttribute> properties = ((IComposable)this).ComposableProperties;
            // Only the settings that apply to the selected delete behavior are shown. The last
            // argument of ChangeConfigurationProperty switches visibility.
            switch (AutoDeleteBehavior)
            {
                case AutoDeleteBehavior.DeleteWhenSpaceShortAutomatically:
                    ChangeConfigurationProperty(properties.FirstOrDefault((p) => p.Name == nameof(DeleteAfterDays)), false, false);
                    ChangeConfigurationProperty(properties.FirstOrDefault((p) => p.Name == nameof(SpaceUsageLevelPercent)), false, true);
                    ChangeConfigurationProperty(properties.FirstOrDefault((p) => p.Name == nameof(SpaceToFreeUpOnDelete)), false, true);
                    break;
                case AutoDeleteBehavior.DeleteIfOlderThanDeleteAfterDays:
                    ChangeConfigurationProperty(properties.FirstOrDefault((p) => p.Name == nameof(SpaceUsageLevelPercent)), false, false);
                    ChangeConfigurationProperty(properties.FirstOrDefault((p) => p.Name == nameof(SpaceToFreeUpOnDelete)), false, false);
                    ChangeConfigurationProperty(properties.FirstOrDefault((p) => p.Name == nameof(DeleteAfterDays)), false, true);
                    break;
                default:
                    ChangeConfigurationProperty(properties.FirstOrDefault((p) => p.Name == nameof(SpaceUsageLevelPercent)), false, false);
                    ChangeConfigurationProperty(properties.FirstOrDefault((p) => p.Name == nameof(SpaceToFreeUpOnDelete)), false, false);
                    ChangeConfigurationProperty(properties.FirstOrDefault((p) => p.Name == nameof(DeleteAfterDays)), false, false);
                    break;
            }

            return true;
        }

        public string BuildConnectionString()
        {
            return BuildConnectionString(ConnectionString);
        }

        public virtual string BuildConnectionString(string inputConnectionString)
        {
            // The first connection string that is built is cached, so later calls with a different
            // input or a changed ConnectionString return the cached value.
            if (ConnectionStringCached != null)
            {
                return ConnectionStringCached;
            }

            IPAddress address;
            // An input that is an IP address is used as the server, and an empty input falls back
            // to the local named instance.
            if (IPAddress.TryParse(inputConnectionString, out address))
            {
                ConnectionStringCached = String.Format("Data Source={0}; Initial Catalog=PelbeVel; User Id=sa; Password=YOUR_PASSWORD", address);
            }
            else if (string.IsNullOrWhiteSpace(inputConnectionString))
            {
                ConnectionStringCached = "Data Source=.\\ZEISSSQL; Initial Catalog=PelbeVel; User Id=sa; Password=YOUR_PASSWORD";
            }
            else
            {
                try
                {
                    // does the sql server know such an instance name?
                    new SqlConnectionStringBuilder(inputConnectionString);
                    ConnectionStringCached = inputConnectionString;
                }
                catch (Exception)
                {
                    // if not, assume that it is a database name
                    ConnectionStringCached = String.Format("Data Source=.\\ZEISSSQL;Initial Catalog={0}; User Id=sa; Password=YOUR_PASSWORD", inputConnectionString);
                }
            }

            return ConnectionStringCached;
        }

        protected string ConnectionStringCached;
        private bool _checkingDatabaseSize ;

        #endregion
    }
}
