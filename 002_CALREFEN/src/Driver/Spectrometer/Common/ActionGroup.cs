/*
 * Runs a list of spectrum source commands together, driving every member toward one shared
 * destination state. Do and Switch loop over the members, advancing those below the destination,
 * until all have reached it; they return Aborted as soon as the Abort flag is seen. In
 * hardware-triggered runs aiming at Finished, Do also requires the result timestamps to agree. The
 * first successful check records each source's offset from the earliest timestamp, and later
 * checks compare offset-corrected timestamps against a second tolerance. Results outside the
 * tolerance are dropped, and the loop continues.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace CALREFEN.Driver.Spectrometer.Common
{
    public class ActionGroup : List<ISpectrumSourceActionCommand>
    {
        #region private

        private bool _isHardwareTriggered;
        private TimeSpan _allowedStartDiff;
        private TimeSpan _allowedSyncStartDiff;
        /// <summary>
        /// True until the first check that falls within the sync tolerance; after that, checks use
        /// the stored offsets and _allowedStartDiff.
        /// </summary>
        private bool _synchronize = true;

        #endregion
        #region public

        public ActionCommandState DestinationSpectrumSourceResultActionCommandState { get; set; }

        public bool Abort { get; set; }

        public Guid CallerId { get; private set; }

        public ActionGroup(Guid callerId, bool isHardwareTriggered, int allowedStartDiffInMs, int allowedSyncStartDiffInMs, bool synchronize)
        {
            // The list is still empty here, so this only clears the destination state; members
            // added later are reset by a later call to Reset.
            this.Reset();
            this.CallerId = callerId;
            _isHardwareTriggered = isHardwareTriggered;
            _allowedStartDiff = TimeSpan.FromMilliseconds(allowedStartDiffInMs);
            _allowedSyncStartDiff = TimeSpan.FromMilliseconds(allowedSyncStartDiffInMs);
            _synchronize = synchronize;
        }

        public void Reset()
        {
            this.DestinationSpectrumSourceResultActionCommandState = ActionCommandState.Undefined;
            foreach (var sourceCommand in this)
            {
                sourceCommand.Reset(this.CallerId, sourceCommand.UniqueID);
            }
        }

        public ActionCommandState Do()
        {
            bool allOnDestinationState;
            do
            {
                allOnDestinationState = true;
                foreach (var sourceCommand in this)
                {
                    // Relies on the numeric order of ActionCommandState; members already at or
                    // past the destination are skipped and count as done.
                    if (sourceCommand.CurrentActionCommandState < this.DestinationSpectrumSourceResultActionCommandState)
                    {
                        sourceCommand.DestinationActionCommandState = this.DestinationSpectrumSourceResultActionCommandState;
                        // A member still below the destination keeps the loop running and is
                        // called again on the next pass.
                        if (sourceCommand.Do() < this.DestinationSpectrumSourceResultActionCommandState)
                        {
                            allOnDestinationState = false;
                        }
                    }
                }

                // In Do, Abort is checked only after a full pass over the members.
                if (this.Abort)
                {
                    foreach (var sourceCommand in this)
                    {
                        sourceCommand.Abort();
                    }
                    return ActionCommandState.Aborted;
                }

                //check timestamps
                if (allOnDestinationState && _isHardwareTriggered && ActionCommandState.Finished == this.DestinationSpectrumSourceResultActionCommandState)
                {
                    allOnDestinationState = this.CheckTimestampRange();
                }

                // Yields the rest of the time slice to other ready threads; the loop itself has no
                // timeout and ends only when all members arrive or Abort is set.
                Thread.Sleep(0);
            } while (!allOnDestinationState);
            return this.DestinationSpectrumSourceResultActionCommandState;
        }

        /// <summary>
        /// Do only the switching of switching modules
        /// </summary>
        /// <returns></returns>
        public ActionCommandState Switch()
        {
            bool allOnDestinationState;
            do
            {
                allOnDestinationState = true;
                foreach (var sourceCommand in this)
                {
                    if (sourceCommand.CurrentActionCommandState < this.DestinationSpectrumSourceResultActionCommandState)
                    {
                        sourceCommand.DestinationActionCommandState = this.DestinationSpectrumSourceResultActionCommandState;
                        if (sourceCommand.Switch() < this.DestinationSpectrumSourceResultActionCommandState)
                        {
                            allOnDestinationState = false;
                        }
                    }

                    // Unlike Do, Switch stops the current pass at once, so the remaining members
                    // are not switched after an abort request.
                    if (this.Abort)
                    {
                        break;
                    }
                }

                if (this.Abort)
                {
                    foreach (var sourceCommand in this)
                    {
                        sourceCommand.Abort();
                    }
                    return ActionCommandState.Aborted;
                }

                Thread.Sleep(0);
            } while (!allOnDestinationState);
            return this.DestinationSpectrumSourceResultActionCommandState;
        }

        #endregion
        #region private

        private bool CheckTimestampRange()
        {
            //calculate max difference
            bool isSynchronized;
            if (_synchronize)
            {
                // Example: timestamps .000, .020 and .050 with a sync tolerance of 100 ms give a
                // spread of 50 ms, which passes, and offsets of 0, 20 and 50 ms are stored.
                DateTime max = this.Max(d => d.TimeStampOfResultInput);
                var min = this.Min(d => d.TimeStampOfResultInput);
                isSynchronized = max - min <= _allowedSyncStartDiff;
                if (isSynchronized)
                {
                    //calculate result offset
                    foreach (ISpectrumSource d in this)
                    {
                        d.TimeOffset4SynchronizingResults = d.TimeStampOfResultInput - min;
                    }
                    // From now on this group takes the else branch and uses the stored offsets.
                    _synchronize = false;
                }
                else
                {
                    //Drop results which are too late
                    var logText = new StringBuilder(string.Format("Result dropped during synchronizing because timestamps differ more than {0} ms:", _allowedSyncStartDiff.TotalMilliseconds));
                    foreach (var d in this)
                    {
                        logText.Append(string.Format($" {d.TimeStampOfResultInput:HH:mm:ss.fff};"));
                        // Drops members whose timestamp lies more than the tolerance before the
                        // latest one. Example: tolerance 100 ms and latest .300, so .150 is
                        // dropped (150 > 100) and .250 is kept.
                        if ((_allowedSyncStartDiff) < (max - d.TimeStampOfResultInput))
                        {
                            d.DropHwTriggerResult();
                        }
                    }

                    Logger.Warning(logText.ToString()); ;
                }
            }
            else
            {
                //calculate max difference
                var endMax = this.Max(d => d.TimeStampOfResultInput - d.TimeOffset4SynchronizingResults);
                var endMin = this.Min(d => d.TimeStampOfResultInput - d.TimeOffset4SynchronizingResults);
                isSynchronized = endMax - endMin <= _allowedStartDiff;
                if (!isSynchronized)
                {
                    //Drop results which are too late
                    var logText = new StringBuilder(string.Format("Result dropped because synchronized timestamps differ more than {0} ms:", _allowedStartDiff.TotalMilliseconds));
                    foreach (var d in this)
                    {
                        logText.Append(string.Format($" {d.TimeStampOfResultInput:HH:mm:ss.fff}, offset {d.TimeOffset4SynchronizingResults};"));
                        if ((_allowedStartDiff) < (endMax - (d.TimeStampOfResultInput - d.TimeOffset4SynchronizingResults)))
                        {
                            d.DropHwTriggerResult();
                        }
                    }
                    Logger.Warning(logText.ToString()); ;
                }
            }
            return isSynchronized;
        }

        #endregion
    }
}
