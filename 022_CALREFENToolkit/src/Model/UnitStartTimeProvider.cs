/*
 * A single process-wide instance remembers, for each unit id, the first start time reported within
 * the UnitIdMatchTime window. A later request for the same id inside that window gets the stored
 * time back instead of its own. Entries live in a deque sorted by start time plus a dictionary
 * keyed by id, both changed only under one lock. Expired entries are pruned from the front of the
 * deque on each request.
 */
using CALREFEN.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Toolkit.Model
{
    using Math = System.Math;

    public class UnitStartTimeProvider
    {
        public class UnitInfo
        {
            public string Id { get; set; }
            public DateTime StartTime { get; set; }
            public string Creator { get; set; }
        }

        /// <summary>
        /// At the default of zero the window starts at the request's own time, so only entries at
        /// or after that time are reused.
        /// </summary>
        public TimeSpan UnitIdMatchTime { get; set; }

        private readonly object _lock = new object();

        private Deque<UnitInfo> _unitQueue = new Deque<UnitInfo>();
        private Dictionary<string, UnitInfo> _unitsById = new Dictionary<string, UnitInfo>();
        private int _addOps;

        public DateTime GetUnitStartTime(string unitId, DateTime startTime, string requestorId)
        {
            // Window start: a start time of 10:00 with a five-minute window gives 09:55. Min keeps
            // the subtraction from going below DateTime.MinValue.
            var expiredTime = startTime - TimeSpan.FromTicks(Math.Min(UnitIdMatchTime.Ticks, startTime.Ticks));
            lock (_lock)
            {
                if (_unitsById.TryGetValue(unitId, out var info))
                {
                    // A stored entry older than the window is not reused; it is pruned below and
                    // replaced by this request.
                    if (info.StartTime >= expiredTime)
                    {
                        return info.StartTime;
                    }
                }

                // The deque is sorted ascending, so pruning from the front removes every expired
                // entry. That includes a stale one for this id, so the dictionary Add below does
                // not meet a duplicate key.
                while (_unitQueue.Any() && _unitQueue.First().StartTime < expiredTime)
                {
                    _unitsById.Remove(_unitQueue.First().Id);
                    _unitQueue.RemoveFromFront();
                }

                info = new UnitInfo
                {
                    Id = unitId,
                    StartTime = startTime,
                    Creator = requestorId
                };

                // Scanning backward finds the slot after the last entry at or before startTime.
                // This keeps the order ascending, puts equal times in arrival order, and lets
                // out-of-order requests land mid-queue.
                var index = _unitQueue.Count;
                for (; index > 0; index--)
                {
                    if (_unitQueue[index - 1].StartTime <= startTime)
                    {
                        break;
                    }
                }

                _unitQueue.Insert(index, info);
                _unitsById.Add(unitId, info);

                // Sanity checking by reinitialization.
                if (++_addOps % 100000 == 0)
                {
                    // Every 100,000th addition copies both containers into fresh instances.
                    _unitsById = new Dictionary<string, UnitInfo>(_unitsById);
                    _unitQueue = new Deque<UnitInfo>(_unitQueue);
                }

                return info.StartTime;
            }
        }

        /// <summary>
        /// Drops all remembered units, so the next request for any id records its own start time;
        /// the addition counter is kept.
        /// </summary>
        public void ResetStartTimes()
        {
            lock (_lock)
            {
                _unitQueue = new Deque<UnitInfo>();
                _unitsById = new Dictionary<string, UnitInfo>();
            }
        }

        /// <summary>
        /// Private constructor plus this static instance make the provider a singleton shared by
        /// all callers.
        /// </summary>
        public static UnitStartTimeProvider Instance { get; } = new UnitStartTimeProvider();

        private UnitStartTimeProvider()
        {
        }
    }
}
