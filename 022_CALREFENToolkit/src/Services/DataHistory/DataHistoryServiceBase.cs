/*
 * Base for a queue-driven service that gathers incoming results into bulk copy jobs supplied by
 * subclasses and writes them to a SQL Server database. Data arrives through OnWriteData and is
 * sorted by result type into jobs in SplitResultsByType. A one-second timer enqueues the jobs that
 * are ready, and ProcessQueueItem saves each job and subtracts its cost. A running Cost tally
 * rises as results are buffered and falls as jobs are saved; once it reaches CostLimitInBytes the
 * service stops itself. A five-minute timer checks database space and, depending on
 * AutoDeleteBehavior, warns, stops or asks the subclass to delete old data, while failed saves are
 * parked in FaultedItems and retried from CanTakeNextItem until RetryAttempts is exceeded.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Babel.Dictionaries;
using CALREFEN.Common;
using CALREFEN.Common.Local;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Math.Calculation;
using CALREFEN.IO.Database;

namespace CALREFEN.Toolkit.Services.DataHistory
{
    public abstract class DataHistoryServiceBase : QueueServiceBase
    {
        #region fields

        /// <summary>
        /// Items whose save failed but still have retries left. OnError adds them without
        /// duplicates, CanTakeNextItem drains and reprocesses them, and HasUnprocessedItems counts
        /// them, so stopping waits for them.
        /// </summary>
        protected readonly Queue<QueueItem> FaultedItems = new Queue<QueueItem>();
        /// <summary>
        /// Guards the double-checked creation of the single cost-limit handler task in
        /// CheckCostLimitExceeded.
        /// </summary>
        private readonly object _costLimitReachedSyncRoot = new object();
        private IntervalActionHelper _bulkCopyJobTimer;
        private IntervalActionHelper _sizeManagerTimer;
        /// <summary>
        /// Lazily filled byte value of CostLimit. Once set it is not recomputed, so a later change
        /// to CostLimit does not alter the threshold.
        /// </summary>
        private long? _costLimitInBytes;
        /// <summary>
        /// Non-null once the cost-limit stop has been started. OnStarting resets it so a restarted
        /// service can trigger the stop again.
        /// </summary>
        private Task _costLimitReachedHandlerTask;
        /// <summary>
        /// Set by the first BuildConnectionString call and returned unchanged by every later call,
        /// whatever argument is passed.
        /// </summary>
        protected string ConnectionStringCached;
        /// <summary>
        /// Reentrancy flag, so a size check that overlaps a running one returns at once.
        /// </summary>
        private Boolean _checkingDatabaseSize;
        /// <summary>
        /// Counts size-check failures in a row and is reset after a successful check. From the
        /// third failure on, errors are reported at Error level instead of as warnings that need no
        /// acknowledgement.
        /// </summary>
        private Int32 _consecutiveDeletionErrors;

        /// <summary>
        /// OnWriteData holds this in read mode while results are added to jobs, so several writers
        /// can add at the same time; a holder of the write lock would block them all.
        /// </summary>
        protected ReaderWriterLockSlim AddResultLock = new ReaderWriterLockSlim();

        #endregion

        #region abstract methods

        /// <summary>
        /// Returns the job that should receive the given result. SplitResultsByType calls it once
        /// for each accepted result.
        /// </summary>
        protected abstract DatabaseBulkCopyJobBase GetOrCreateBulkCopyJobForResult(IResult result);

        /// <summary>
        /// Current jobs. The timer check, Flush and HasUnprocessedItems all enumerate them, and any
        /// job returned here counts as unprocessed work.
        /// </summary>
        protected abstract IEnumerable<DatabaseBulkCopyJobBase> GetBulkCopyJobs();

        /// <summary>
        /// Subclass decision whether a job should be queued now. Flush relies on it alone, while
        /// the timer check also requires IsReadyForPersistance.
        /// </summary>
        protected abstract Boolean BulkCopyJobWillBeEnqueued(DatabaseBulkCopyJobBase dataBaseBulkCopyJob);

        protected abstract void DeleteDataOlderThanDays(int deleteAfterDays);

        /// <summary>
        /// Receives the target usage percent, computed in CheckDatabaseSize as current usage minus
        /// SpaceToFreeUpOnDelete.
        /// </summary>
        protected abstract void DeleteOldDataUpToSpaceUsageLevel(double desiredSpaceUsageLevel);

        #endregion

        #region initialization

        protected DataHistoryServiceBase()
        {
            // Default polling period for the job timer. It is set in the constructor so it can be
            // changed before OnStarted builds the timer from it.
            this.BulkJobCheckInterval = TimeSpan.FromSeconds(1);
        }

        #endregion

        #region event attachment

        protected override void OnAttachToEventManager(IEventManager eventManager)
        {
            // Subscribes through this.EventManager rather than the parameter.
            // OnDetachFromEventManager removes the same handler.
            this.EventManager.ProductChangeRequest += this.OnProductChangeRequest;
            base.OnAttachToEventManager(eventManager);
        }

        protected override void OnDetachFromEventManager(IEventManager eventManager)
        {
            this.EventManager.ProductChangeRequest -= this.OnProductChangeRequest;
            base.OnDetachFromEventManager(eventManager);
        }

        #endregion

        #region  starting/stopping

        protected override bool OnStarting()
        {
            // Clears state left by a previous stop, so OnWriteData accepts data again.
            // InputManager may come back null, and OnStopping then falls back to a system event
            // instead of a dialog.
            IsStopping = false;
            this.InputManager = ServiceLocator.TryGet<IInputRequestManager>();
            this._costLimitReachedHandlerTask = null;
            return base.OnStarting();
        }

        protected override void OnStarted()
        {
            // Timers are created only after start and finished in OnStopped, so jobs are enqueued
            // and space is checked only while the service runs.
            this._bulkCopyJobTimer = new IntervalActionHelper(
                this.BulkJobCheckInterval,
                CheckBulkCopyJobCanBeEnqueued) { IsEnabled = true };
            // Minutes between database size checks.
            var databaseSizeManagerInterval = 5;
            this._sizeManagerTimer = new IntervalActionHelper(
                TimeSpan.FromMinutes(databaseSizeManagerInterval),
                CheckDatabaseSize)
            { IsEnabled = true }; ;
            base.OnStarted();
        }

        /// <summary>
        /// The default only marks the database ready. CheckDatabaseSize does nothing until
        /// DatabaseInitialized is true, so an override must set it itself or call this base.
        /// </summary>
        protected virtual void EnsureDataBaseReady()
        {
            this.DatabaseInitialized = true;
        }

        /// <summary>
        /// Timer callback for space management. OffNoObserve does nothing. Off only watches: above
        /// 95 percent it stops the service, and from 75 percent it warns. ByDate deletes data older
        /// than DeleteAfterDays. BySize deletes data when usage exceeds SpaceUsageLevelPercent. Any
        /// exception is reported instead of being thrown.
        /// </summary>
        protected void CheckDatabaseSize()
        {
            // This test sits before the try, so a skipped call leaves the flag that the running
            // check owns untouched.
            if (_checkingDatabaseSize || AutoDeleteBehavior == AutoDeleteBehavior.OffNoObserve)
                return;

            _checkingDatabaseSize = true;
            try {
                // Returning inside the try still clears the flag in finally but does not reset the
                // error counter.
                if (!this.DatabaseInitialized)
                    return;

                if (AutoDeleteBehavior == AutoDeleteBehavior.Off) {
                    double currentSpaceUsagePercent;
                    try {
                        currentSpaceUsagePercent = GetDataBaseSpaceUsagePercent();
                    } catch (Exception ex) {
                        // Wrapping the failure sends it to the outer catch, where it counts as a
                        // consecutive error.
                        throw new LocalizableException("ERR_DATABASE_DETERMINE_USAGE_PERCENT {0}", ex.Message);
                    }

                    if (currentSpaceUsagePercent > 95) {
                        InvokeSystemEvent(LogLevel.Warning, "ERR_DATABASE_FULL_STOP {0}", currentSpaceUsagePercent);
                        // Stop runs on a separate task, and this timer callback blocks until it
                        // has finished.
                        Task.Factory.StartNew(Stop).Wait();
                    }
                    else if (currentSpaceUsagePercent >= 75)
                        InvokeSystemEvent(LogLevel.Warning, "WRN_DATABASE_FULL {0}", currentSpaceUsagePercent);
                    // Off mode never deletes, so it leaves here without touching the consecutive
                    // error count.
                    return;
                }
                if (AutoDeleteBehavior == AutoDeleteBehavior.ByDate) {
                    DeleteDataOlderThanDays(DeleteAfterDays);
                }
                if (AutoDeleteBehavior == AutoDeleteBehavior.BySize) {
                    double currentSpaceUsagePercent;
                    try {
                        currentSpaceUsagePercent = GetDataBaseSpaceUsagePercent();
                    } catch (Exception ex) {
                        throw new LocalizableException("ERR_DATABASE_DETERMINE_USAGE_PERCENT {0}", ex.Message);
                    }
                    if (currentSpaceUsagePercent > SpaceUsageLevelPercent) {
                        // Example: 92 percent usage with a level of 85 and 10 to free gives a
                        // target of 82 percent.
                        DeleteOldDataUpToSpaceUsageLevel(currentSpaceUsagePercent - SpaceToFreeUpOnDelete);
                    }
                }
                // Reached only when the mode-specific work finished without an exception.
                _consecutiveDeletionErrors = 0;
            } catch (Exception ex) {
                // Example: the first two failures in a row raise warnings that need no
                // acknowledgement, and the third and later ones raise errors.
                _consecutiveDeletionErrors++;
                if (_consecutiveDeletionErrors >= 3)
                    InvokeSystemEvent(LogLevel.Error, "ERR_DELETE_DATA {0}", ex.GetLocalizableMessage());
                else
                    InvokeSystemEvent(new SystemEventArgs(new SystemEvent(new LocalizableText("ERR_DELETE_DATA {0}", ex.GetLocalizableMessage()), LogLevel.Warning, this.Name, ex) { NeedsAcknowledge = false }));
            } finally {
                _checkingDatabaseSize = false;
            }
        }


        /// <summary>
        /// Reports the database-full stop cause as an error, then stops the service with the same
        /// message.
        /// </summary>
        protected void OnSpaceUsageExceed()
        {
            var errMsg = CreateUserFriendlyServiceStopCauseMessage(ServiceStopMessages.ErrDatabaseFullStop);
            InvokeSystemEvent(LogLevel.Error, errMsg);
            this.StopService(errMsg, true);
        }

        /// <summary>
        /// Percent equals data plus index megabytes divided by the data file's maximum size, times
        /// 100; for example 4500 + 500 over 10000 gives 50. Only the first database entry and its
        /// first data file are used. A failing query throws, and CheckDatabaseSize turns that into
        /// a localized error.
        /// </summary>
        protected double GetDataBaseSpaceUsagePercent()
        {
            // https://technet.microsoft.com/en-us/library/ms189222(v=sql.105).aspx
            SqlServerTools sqlServerTools = new SqlServerTools(BuildConnectionString());
            var databaseInfos = sqlServerTools.GetDatabaseInfos(sqlServerTools.DatabaseName);
            var dataFile = databaseInfos.First().Value.Files.Where(f => f.Type == DbFileType.Data).FirstOrDefault();
            var maxSize = dataFile.MaxSizeMb;
            var usedSpace = sqlServerTools.SizeInfo.DataMb + sqlServerTools.SizeInfo.IndexSize; // mb
            // The cast forces floating-point division, so the result is not truncated to whole
            // megabytes.
            var currentSpaceUsagePercent = (double)usedSpace / maxSize * 100;
            Logger.Information(Name, "Computing database usage. MaxSize=" + maxSize + ", UsedSpace=" + usedSpace + ", Reserved=" + sqlServerTools.SizeInfo.ReservedMb + ".", false); ;

            return currentSpaceUsagePercent;
        }

        #endregion

        #region database helper

        /// <summary>
        /// Timer callback. A job is queued only when it reports itself ready and the subclass also
        /// agrees.
        /// </summary>
        protected void CheckBulkCopyJobCanBeEnqueued()
        {
            foreach (var dataBaseBulkCopyJob in GetBulkCopyJobs()) {
                if (dataBaseBulkCopyJob.IsReadyForPersistance &&
                    BulkCopyJobWillBeEnqueued(dataBaseBulkCopyJob)) {
                    EnqueItem(new QueueItem(dataBaseBulkCopyJob), false);
                }
            }
        }

        /// <summary>
        /// Queues every job the subclass accepts, without regard to readiness, so batches that are
        /// only partly filled get persisted too.
        /// </summary>
        public void Flush()
        {
            foreach (var dataBaseBulkCopyJob in GetBulkCopyJobs()) {
                if (BulkCopyJobWillBeEnqueued(dataBaseBulkCopyJob)) {
                    EnqueItem(new QueueItem(dataBaseBulkCopyJob), false);
                }
            }
        }

        #endregion

        #region stopping

        /// <summary>
        /// Finishing both timers first stops new jobs from being queued and size checks from
        /// running while the base finishes stopping.
        /// </summary>
        protected override void OnStopped()
        {
            this._bulkCopyJobTimer.Finish(false);
            this._sizeManagerTimer.Finish(false);
            base.OnStopped();
        }

        /// <summary>
        /// Unless force is set, blocks until the queue, FaultedItems and the existing jobs are all
        /// processed, or the user answers the dialog, or, outside an interactive session only,
        /// shutDownTimeMs has elapsed. The finally block makes base.OnStopping run on every path.
        /// </summary>
        protected override void OnStopping(
            int shutDownTimeMs,
            bool force)
        {
            try {
                if (force)
                    return;

                var waitCanceled = false;
                var timer = Stopwatch.StartNew();
                DialogRequest request = null;

                // wait until all queue items have been processed
                if (this.InputManager != null) {
                    // The dialog has no OK button. Any response carrying its unique ID sets
                    // waitCanceled, which ends the wait loop early.
                    request = new DialogRequest(string.Empty, 
                                                new LocalizableText("MSG_TITLE_SERVICE_STILL_PROCESSING {0}", this.Name),
                                                new LocalizableText("MSG_SERVICE_STILL_PROCESSING {0}", this.Name), 
                                                InputRequestScope.SystemWide) {ShowOkButton = false};
                    this.InputManager.ResponseReceived += (s, a) => {
                        if (a.Response.UniqueID == request.UniqueID)
                            waitCanceled = true;
                    };
                    this.InputManager.AddRequest(request);
                    this.InputManager.EnableRequest(request.UniqueID);
                } else
                    InvokeSystemEvent(new SystemEventArgs(new SystemEvent(new LocalizableText("MSG_SERVICE_STILL_PROCESSING {0}", this.Name), LogLevel.Information) { Category = this.Name, NeedsAcknowledge = true, ShowMessageBox = true }));
                // Polls every 100 ms. In an interactive session there is no timeout, so only
                // drained work or a dialog response ends the loop.
                while (HasUnprocessedItems && !waitCanceled) {
                    if (!Environment.UserInteractive && timer.ElapsedMilliseconds > shutDownTimeMs) {
                        Logger.Warning(this.Name,
                                       $"Forcing stop after {shutDownTimeMs}ms timeout while waiting for {this.Items.Count} unprocessed items to complete");
                        // Leaving here still runs base.OnStopping through the finally block.
                        return;
                    }
                    Thread.Sleep(100);
                }
                if (request != null) {
                    this.InputManager.DisableRequest(request.UniqueID);
                    this.InputManager.DeleteRequest(request.UniqueID);
                }
            } finally {
                base.OnStopping(shutDownTimeMs, force);
            }
        }

        #endregion

        #region queue

        protected override LocalizableText BuildUserfriendlyErrorMessageFromError(QueueItem item)
        {
            return base.BuildUserfriendlyErrorMessageFromError(item);
        }

        /// <summary>
        /// Is called whenever a queued object needs to be processed
        /// </summary>
        /// <param name="queueItem">The queue item.</param>
        /// <remarks>
        ///  The processing needs to take place in the calling thread
        /// </remarks>
        protected override void ProcessQueueItem(QueueItem queueItem)
        {
            // Queue objects that are not bulk copy jobs are ignored. Cost is reduced only after
            // SaveToDatabase returns; if it throws, the cost stays booked and the exception
            // reaches the error handling.
            var job = queueItem.QueueObject as DatabaseBulkCopyJobBase;

            if (job != null) {
                job.SaveToDatabase();
                this.Cost -= job.Cost;
            }
        }

        #endregion

        #region  output properties

        /// <summary>
        /// Data is dropped silently once the cost limit is reached or the service is stopping; this
        /// check happens before the lock is taken. The base write also runs while the read lock is
        /// held.
        /// </summary>
        protected override void OnWriteData(Object data)
        {
            // Both type tests run before dispatch, and a plain IResult takes priority over the
            // enumerable case.
            var writeResult = data is IResult;
            var writeEnumerable = data is IEnumerable<IResult>;

            if (CheckCostLimitExceeded() || IsStopping)
                return;

            this.AddResultLock.EnterReadLock();

            try {
                if (writeResult)
                    this.SplitResultsByType((IResult)data);
                else if (writeEnumerable)
                    this.SplitResultsByType((IEnumerable<IResult>)data);
                else
                    this.OnWriteNonResultData(data);
                base.OnWriteData(data);
            } finally {
                this.AddResultLock.ExitReadLock();
            }
        }

        protected virtual void OnWriteNonResultData(object data)
        {
        }

        /// <summary>
        /// Each element goes through the single-result overload, so the type filters and cost apply
        /// to every result separately.
        /// </summary>
        protected virtual void SplitResultsByType(IEnumerable<IResult> results)
        {
            foreach (var singleResult in results) {
                SplitResultsByType(singleResult);
            }
        }

        /// <summary>
        /// The checks are independent, so a result matching several interfaces is added to a job
        /// once per matching enabled branch and its cost is charged each time. Statistics results
        /// go only through the WriteStatistics branch, even though they are also IDoubleResult.
        /// </summary>
        protected virtual void SplitResultsByType(IResult result)
        {
            var isSpectrum = result is ISpectrumResult;
            var isMultiSpectrum = result is IMultiSpectrumResult;
            var isScalar = result is IDoubleResult;
            var isComplex = result is IComplexResult;
            var isStatistics = result is IDoubleStatisticResult;

            if (this.WriteSpectra && isSpectrum) {
                var toTableRowArgs = (ISpectrumResult)result;
                var dbJob = GetOrCreateBulkCopyJobForResult(toTableRowArgs);
                dbJob.AddResult(toTableRowArgs);
                this.Cost += GetCost(toTableRowArgs);
            }
            if (this.WriteScalar && isScalar && !isStatistics) {
                var toTableRowArgs = (IDoubleResult)result;
                var dbJob = GetOrCreateBulkCopyJobForResult(toTableRowArgs);
                dbJob.AddResult(toTableRowArgs);
                this.Cost += GetCost(toTableRowArgs);
            }
            if (this.WriteComplex && isComplex) {
                var toTableRowArgs = (IComplexResult)result;
                var dbJob = GetOrCreateBulkCopyJobForResult(toTableRowArgs);
                dbJob.AddResult(toTableRowArgs);
                this.Cost += GetCost(toTableRowArgs);
            }
            if (this.WriteStatistics && isStatistics) {
                var toTableRowArgs = (IDoubleResult)result;
                var dbJob = GetOrCreateBulkCopyJobForResult(toTableRowArgs);
                dbJob.AddResult(toTableRowArgs);
                // Statistics results are charged through the IDoubleResult overload, so they cost
                // 300 each by default.
                this.Cost += GetCost(toTableRowArgs);
            }
        }

        #endregion

        #region costlimit

        /// <summary>
        /// A negative CostLimit, the default -1, turns the limit off. Example: a CostLimit of 100
        /// gives 104857600 bytes. Once Cost reaches that value, every call returns true and the
        /// stop handler task is started only once.
        /// </summary>
        protected bool CheckCostLimitExceeded()
        {
            if (this.CostLimit < 0)
                return false;

            if (this.Cost >= this.CostLimitInBytes) {
                if (this._costLimitReachedHandlerTask == null) {
                    lock (this._costLimitReachedSyncRoot) {
                        if (this._costLimitReachedHandlerTask == null) {
                            this._costLimitReachedHandlerTask = Task.Factory.StartNew(this.OnCostLimitExceed);
                        }
                    }
                }

                return true;
            } else
                return false;
        }


        /// <summary>
        /// Runs on its own task, started from CheckCostLimitExceeded, so the write path returns
        /// without waiting for the stop.
        /// </summary>
        private void OnCostLimitExceed()
        {
            var errMsg = CreateUserFriendlyServiceStopCauseMessage(ServiceStopMessages.ErrCostLimitExceeded);
            InvokeSystemEvent(LogLevel.Error, errMsg);
            this.StopService(errMsg, true);
        }

        /// <summary>
        /// Fixed estimate of 300 bytes for each scalar or statistics result.
        /// </summary>
        protected virtual int GetCost(IDoubleResult mappedDoubleResult)
        {
            return 300;
        }

        protected virtual int GetCost(IComplexResult complexResult)
        {
            return 300;
        }

        protected virtual int GetCost(ISpectrumResult spectrumResult)
        {
            // Estimate of 16 bytes per value plus 300; for example, 1000 values give 16300.
            return spectrumResult.Value.Length * 16 + 300;
        }

        #endregion

        #region error handling

        /// <summary>
        /// Returns false to keep retrying while ErrorCount is at most RetryAttempts: it warns, logs
        /// and parks the item in FaultedItems. Past that limit it returns true with a stop message.
        /// Example: with RetryAttempts 10, errors 1 to 10 are retried, and the 11th reports 10
        /// failures.
        /// </summary>
        protected override bool OnError(QueueItem item, out LocalizableText optionalTemporaryUnavailableMessage)
        {
            optionalTemporaryUnavailableMessage = null;

            if (item.ErrorCount <= this.RetryAttempts) {
                var exceptionDetail = item.LastException != null ? item.LastException.ToString() : "??";
                var exceptionMessage = item.LastException != null ? item.LastException.Message : "??";
                // "??" marks a missing exception. Otherwise the message gets a trailing period if
                // it lacks one.
                if (exceptionMessage != "??" &&
                    !exceptionMessage.Substring(exceptionMessage.Length - 1).Equals(".")) {
                    exceptionMessage += ".";
                }
                // The first failure raises a warning that needs no acknowledgement; later failures
                // require acknowledgement.
                var sysEvent = new SystemEvent(new LocalizableText("WRN_SAVE_TO_DATABASE {0}", exceptionMessage), LogLevel.Warning, this.Name) { NeedsAcknowledge = item.ErrorCount > 1 };
                this.InvokeSystemEvent(new SystemEventArgs(sysEvent));
                Logger.Warning(
                               this.Name,
                               $"The service \"{this.Name}\" of encountered an error while saving to the database. The action will be performed again until the limit of retries has been reached. Error Count {item.ErrorCount}/{RetryAttempts}, Message:\r\n{exceptionDetail}");
                if (!this.FaultedItems.Contains(item)) {
                    this.FaultedItems.Enqueue(item);
                }
                return false;
            } else {
                var exceptionDetail = item.LastException != null ? item.LastException.ToString() : "??";
                // The final report shows the innermost exception's message, while the log gets the
                // full exception text.
                var exceptionMessage = item.LastException != null ? item.LastException.GetBaseException().Message : "??";
                if (exceptionMessage != "??" &&
                    !exceptionMessage.Substring(exceptionMessage.Length - 1).Equals(".")) {
                    exceptionMessage += ".";
                }
                var errMsg = CreateUserFriendlyServiceStopCauseMessage(
                    new LocalizableText("ERR_SAVE_TO_DATABASE {0}{1}", (item.ErrorCount - 1), exceptionMessage));
                InvokeSystemEventWithCategory(LogLevel.Error, this.Name, errMsg);
                Logger.Error(
                             this.Name,
                             $"The service \"{this.Name}\" will be stopped because of too many consecutive errors while saving to the database: {exceptionDetail}");
                optionalTemporaryUnavailableMessage = errMsg;
                return true;
            }
        }

        #endregion

        #region process queue items

        /// <summary>
        /// Before a new item is taken, each faulted item is retried in order. A success is reported
        /// through OnItemProcessedAndDequeued. A failure raises ErrorCount and asks OnError. A
        /// retried item is re-enqueued by OnError and the loop continues, so one failing item is
        /// retried here until it succeeds or passes the limit. On the stop verdict this waits for
        /// StopService and returns false.
        /// </summary>
        protected override Boolean CanTakeNextItem(CancellationToken cancellationToken)
        {
            while (this.FaultedItems.Count != 0) {
                var item = this.FaultedItems.Dequeue();
                try {
                    this.ProcessQueueItem(item);
                    this.OnItemProcessedAndDequeued(item);
                } catch (Exception ex) {
                    // A failure during cancellation becomes TaskCanceledException instead of
                    // counting as a retry.
                    if (this.CurrentCancellationTokenSource.IsCancellationRequested)
                        throw new TaskCanceledException();

                    item.ErrorCount++;
                    item.LastException = ex;

                    LocalizableText optionalTemporaryUnavailableMessage;
                    if (this.OnError(item, out optionalTemporaryUnavailableMessage)) {
                        Task.Factory.StartNew(() => this.StopService(optionalTemporaryUnavailableMessage, true))
                            .Wait();
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Empty hook, attached and detached together with the event manager, for subclasses to
        /// override.
        /// </summary>
        protected virtual void OnProductChangeRequest(Object sender, ProductChangeEventArgs args)
        {
        }

        #region utitlity functions

        /// <summary>
        /// Truncates the caller's DateTime to whole seconds in place, keeping its Kind, and returns
        /// it quoted as 'yyyy-MM-dd HH:mm:ss'.
        /// </summary>
        protected static String ToSecondPrecisionToString(ref DateTime d)
        {
            d = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second, d.Kind);
            return $"'{d:yyyy}-{d:MM}-{d:dd} {d:HH}:{d:mm}:{d:ss}'";
        }

        #endregion

        #region properties

        /// <summary>
        /// Any job that GetBulkCopyJobs still returns counts as pending work, so OnStopping keeps
        /// waiting while such jobs exist.
        /// </summary>
        public override Boolean HasUnprocessedItems => base.HasUnprocessedItems
                                                       || this.FaultedItems.Any() ||
                                                       this.GetBulkCopyJobs().Any();

        public IInputRequestManager InputManager { get; set; }

        [PropertyAttribute(
             "DataHistoryConnectionString",
             "DataHistoryServiceBaseConnectionString",
             "DataHistoryServiceBaseCategoryGeneral",
             "DataHistoryServiceBaseConnectionStringDescription",
             SortOrder = 10)]
        public new virtual String ConnectionString { get; set; }

        /// <summary>
        /// Estimated buffered bytes. SplitResultsByType adds to it through GetCost, and
        /// ProcessQueueItem subtracts each saved job's Cost.
        /// </summary>
        protected int Cost { get; set; }

        /// <summary>
        /// Converts megabytes to bytes with long arithmetic. A negative value is never compared,
        /// because CheckCostLimitExceeded returns first.
        /// </summary>
        protected long CostLimitInBytes
        {
            get {
                if (!this._costLimitInBytes.HasValue)
                    this._costLimitInBytes = this.CostLimit * 1024 * 1024;
                return this._costLimitInBytes.Value;
            }
        }

        protected bool DatabaseInitialized { get; set; }

        /// <summary>
        /// Hidden setting whose default of -1 leaves the cost limit off.
        /// </summary>
        [PropertyAttribute(
             "DataHistoryBufferedMegaBytesLimit",
             "DataHistoryBufferedMegaBytesLimit",
             "DataHistoryServiceBaseCategoryGeneral",
             "DataHistoryBufferedMegaBytesLimitDescription",
             -1L, -1L, 3024L, IsVisible = false)]
        public new virtual long CostLimit { get; set; }

        [PropertyAttribute(
             "QueueLength",
             "Maximum Items in Service Queue",
             "General",
             "Defines the maximum amount of items in service queue.",
             500,
             500,
             500000,
             IsVisible = false)]
        public override Int32 MaximumQueueLength { get; set; }

        /// <summary>
        /// Number of retries allowed for a failed save before OnError asks for the service to stop.
        /// </summary>
        [PropertyAttribute(
             "RetryAttempts",
             "DataHistoryServiceBaseRetryAttempts",
             "DataHistoryServiceBaseCategoryErrorHandling",
             "DataHistoryServiceBaseRetryAttemptsDescription",
             DefaultValue = 10,
             MinValue = 1,
             MaxValue = 100,
             SortOrder = 30)]
        public Int32 RetryAttempts { get; set; }

        [PropertyAttribute(
             "WriteSpectra",
             "DataHistoryServiceBaseWriteSpectra",
             "DataHistoryServiceBaseCategoryOutput",
             "DataHistoryServiceBaseWriteSpectraDescription",
             true,
             SortOrder = 2001)]
        public virtual bool WriteSpectra { get; set; }

        [PropertyAttribute(
             "WriteScalar",
             "DataHistoryServiceBaseWriteScalar",
             "DataHistoryServiceBaseCategoryOutput",
             "DataHistoryServiceBaseWriteScalarDescription",
             true,
             SortOrder = 2001)]
        public virtual bool WriteScalar { get; set; }

        [PropertyAttribute(
             "WriteComplex",
             "DataHistoryServiceBaseWriteComplex",
             "DataHistoryServiceBaseCategoryOutput",
             "DataHistoryServiceBaseWriteComplexDescription",
             true,
             SortOrder = 2001)]
        public virtual bool WriteComplex { get; set; }

        [PropertyAttribute(
             "WriteStatistics",
             "DataHistoryServiceBaseWriteStatistics",
             "DataHistoryServiceBaseCategoryOutput",
             "DataHistoryServiceBaseWriteStatisticsDescription",
             true,
             SortOrder = 2002)]
        public virtual bool WriteStatistics { get; set; }

        /// <summary>
        /// RefreshConfigurationProperties uses this mode to choose which auto-delete settings are
        /// visible.
        /// </summary>
        [PropertyAttribute(
         "AutoDeleteBehavior",
         "DataHistoryAutoDeleteBehavior",
         "DataHistoryServiceBaseCategoryAutoDelete",
         "DataHistoryAutoDeleteBehaviorDescription",
         AutoDeleteBehavior.BySize,
         SortOrder = 3001,
         MayAffectOtherProperties = true)]
        public virtual AutoDeleteBehavior AutoDeleteBehavior { get; set; }

        [PropertyAttribute(
         "DeleteAfterDays",
         "DataHistoryDeleteAfterDays",
         "DataHistoryServiceBaseCategoryAutoDelete",
         "DataHistoryDeleteAfterDaysDescription",
         30,
         1,
         365,
         SortOrder = 3002,
         MayAffectOtherProperties = true)]
        public virtual int DeleteAfterDays { get; set; }

        /// <summary>
        /// Usage percent above which BySize mode deletes data.
        /// </summary>
        [PropertyAttribute(
        "SpaceUsageLevelPercent",
        "DataHistorySpaceUsageLevelPercent",
        "DataHistoryServiceBaseCategoryAutoDelete",
        "SpaceUsageLevelPercentDescription",
        85,
        30,
        95,
        SortOrder = 3003, IsVisible = false,
        MayAffectOtherProperties = true)]
        public virtual double SpaceUsageLevelPercent { get; set; }

        /// <summary>
        /// Percentage points to subtract from current usage to get the BySize deletion target.
        /// </summary>
        [PropertyAttribute(
         "SpaceToFreeUpOnDelete",
         "DataHistorySpaceToFreeUpOnDelete",
         "DataHistoryServiceBaseCategoryAutoDelete",
         "SpaceToFreeUpOnDeleteDescription",
         10,
         5,
         85,
         SortOrder = 3004, IsVisible = false,
         MayAffectOtherProperties = true)]
        public virtual double SpaceToFreeUpOnDelete { get; set; }

        public virtual TimeSpan BulkJobCheckInterval { get; set; }

        #endregion

        /// <summary>
        /// BySize hides DeleteAfterDays and passes the two space settings without MakeVisible:
        /// false. ByDate does the reverse. Every other mode hides all three settings.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();
            var properties = ((IComposable)this).ComposableProperties;

            switch (this.AutoDeleteBehavior) {
                case AutoDeleteBehavior.BySize:
                    ChangeConfigurationProperty(
                        properties.FirstOrDefault(p => p.Name == "DeleteAfterDays"), MakeVisible: false);
                    ChangeConfigurationProperty(
                        properties.FirstOrDefault(p => p.Name == "SpaceUsageLevelPercent"));
                    ChangeConfigurationProperty(
                        properties.FirstOrDefault(p => p.Name == "SpaceToFreeUpOnDelete"));
                    break;
                case AutoDeleteBehavior.ByDate:
                    ChangeConfigurationProperty(
                        properties.FirstOrDefault(p => p.Name == "SpaceUsageLevelPercent"), MakeVisible: false);
                    ChangeConfigurationProperty(
                        properties.FirstOrDefault(p => p.Name == "SpaceToFreeUpOnDelete"), MakeVisible: false);
                    ChangeConfigurationProperty(
                        properties.FirstOrDefault(p => p.Name == "DeleteAfterDays"));
                    break;
                default:
                    ChangeConfigurationProperty(
                        properties.FirstOrDefault(p => p.Name == "SpaceUsageLevelPercent"), MakeVisible: false);
                    ChangeConfigurationProperty(
                        properties.FirstOrDefault(p => p.Name == "SpaceToFreeUpOnDelete"), MakeVisible: false);
                    ChangeConfigurationProperty(
                        properties.FirstOrDefault(p => p.Name == "DeleteAfterDays"), MakeVisible: false);
                    break;
            }

            return true;
        }

        public string BuildConnectionString()
        {
            return BuildConnectionString(this.ConnectionString);
        }

        /// <summary>
        /// The first call fixes the result for the lifetime of the object. An IP address becomes
        /// the server of a default-catalog connection. A blank value gives the local default
        /// instance and catalog. A parseable connection string is used as given. Anything else is
        /// taken as a catalog name on the local instance.
        /// </summary>
        public virtual String BuildConnectionString(string inputConnectionString)
        {

            if (ConnectionStringCached != null)
                return ConnectionStringCached;

            IPAddress ip;
            if (IPAddress.TryParse(inputConnectionString, out ip)) {
                ConnectionStringCached = $"Data Source={ip}; Initial Catalog=PelbeVel; User Id=sa; Password=<DB_PASSWORD>";
            }
            else if (String.IsNullOrWhiteSpace(inputConnectionString))
                ConnectionStringCached = $@"Data Source=.\ZEISSSQL; Initial Catalog=PelbeVel; User Id=sa; Password=<DB_PASSWORD>";
            else {
                try {
                    // check if its a valid sql connection string
                    new SqlConnectionStringBuilder(inputConnectionString);
                    ConnectionStringCached = inputConnectionString;
                } catch (Exception) {
                    // perhaps its just a database name, build upon that one
                    ConnectionStringCached = $@"Data Source=.\ZEISSSQL;Initial Catalog={inputConnectionString}; User Id=sa; Password=<DB_PASSWORD>";
                }
            }

            return ConnectionStringCached;
        }

    }
}
