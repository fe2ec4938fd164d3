/*
 * A process-wide singleton that fixes one start time per unit id. The first request for an id
 * stores its time, and later requests for that id get the stored time back while it is no older
 * than UnitIdMatchTime before the time they pass. Entries are kept in a FIFO queue in insertion
 * order and in a map by id, both guarded by one lock. Expired entries are pruned from the queue
 * head on each new registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Toolkit.Model
{
    public class UnitStartTimeProvider
    {
        public class UnitInfo
        {
            public string Id { get; set; }
            public DateTime StartTime { get; set; }
            public string Creator { get; set; }
        }

        private readonly object _lock = new object();
        private Queue<UnitInfo> _unitQueue = new Queue<UnitInfo>();
        private Dictionary<string, UnitInfo> _unitsById = new Dictionary<string, UnitInfo>();
        private int _addOps;
        /// <summary>
        /// With the default zero window, a stored time matches only if it is at or after the
        /// requested time.
        /// </summary>
        public TimeSpan UnitIdMatchTime { get; set; }
        public static UnitStartTimeProvider Instance { get; } = new UnitStartTimeProvider();

        private UnitStartTimeProvider()
        {
        }

        public DateTime GetUnitStartTime(string unitId, DateTime startTime, string requestorId = null)
        {
            // This is the start of the window. The clamp keeps the subtraction from going below
            // DateTime.MinValue; for example, 10:00:30 with a 60 s window gives 09:59:30.
            var unstartedUnitTime =
                startTime - TimeSpan.FromTicks(Math.Min(UnitIdMatchTime.Ticks, startTime.Ticks));
            lock (_lock)
            {
                if (_unitsById.TryGetValue(unitId, out var unitStartInfo) && unitStartInfo.StartTime >= unstartedUnitTime)
                {
                    return unitStartInfo.StartTime;
                }

                // Queue order is insertion order, not time order, so pruning stops at the first
                // head entry that is still current.
                while (_unitQueue.Any() && _unitQueue.Peek().StartTime < unstartedUnitTime)
                {
                    //clean up old units from our tracking
                    var oldUnit = _unitQueue.Dequeue();
                    // The map entry is removed only if it still points to this queued entry and
                    // not to a newer registration of the same id.
                    if (_unitsById.TryGetValue(oldUnit.Id, out var tracked) && ReferenceEquals(tracked, oldUnit))
                    {
                        _unitsById.Remove(oldUnit.Id);
                    }
                }

                var newUnitInfo = new UnitInfo { Id = unitId, StartTime = startTime, Creator = requestorId };
                _unitQueue.Enqueue(newUnitInfo);
                // If an expired entry for this id sat behind a newer queue head and was not
                // pruned, it is replaced here; pruning only removes the entry it dequeues.
                _unitsById[unitId] = newUnitInfo;

                //after 100,000 operations our interal list will grow too large. This should slim it down again.
                if (++_addOps % 100000 == 0)
                {
                    // Every 100,000th registration copies both collections into new ones, which
                    // drops capacity the old ones kept after many removals.
                    _unitsById = new Dictionary<string, UnitInfo>(_unitsById);
                    _unitQueue = new Queue<UnitInfo>(_unitQueue);
                }

                return newUnitInfo.StartTime;
            }
        }
        /// <summary>
        /// Clears all tracked ids, so the next request for any id stores a fresh time. _addOps
        /// keeps counting.
        /// </summary>
        public void ResetStartTimes()
        {
            lock(_lock)
            {
                _unitQueue = new Queue<UnitInfo>();
                _unitsById = new Dictionary<string, UnitInfo>();

            }
        }
    }
}
