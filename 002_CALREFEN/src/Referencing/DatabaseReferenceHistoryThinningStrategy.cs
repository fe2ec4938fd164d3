/*
 * Thins a list of timestamped measurements by passing surplus entries' values to a delete
 * callback, keeping wider spacing the older an entry is. The first MinCount entries are never
 * touched, and the last of them sets the reference time for the age bands. Apply walks from the
 * list's end toward the front, keeps one entry, then deletes the following entries inside its
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Referencing {
    static class DatabaseReferenceHistoryThinningStrategy {
        /// <summary>
        /// Lists of this size or smaller are left alone, and this many leading entries always
        /// survive.
        /// </summary>
        public const int MinCount = 10;
        public static readonly (TimeSpan Period, TimeSpan Resolution)[] Steps = new[] {
            (Period: TimeSpan.FromDays(100), Resolution: TimeSpan.FromDays(30)),
            (Period: TimeSpan.FromDays(30), Resolution: TimeSpan.FromDays(7)),
            (Period: TimeSpan.FromDays(7), Resolution: TimeSpan.FromDays(1)),
            (Period: TimeSpan.FromHours(24), Resolution: TimeSpan.FromHours(12)),
            (Period: TimeSpan.FromHours(12), Resolution: TimeSpan.FromHours(2)),
            (Period: TimeSpan.Zero, Resolution: TimeSpan.FromHours(1)),
        };
        public static void Apply(List<(string Value, DateTime Created)> measurements, Action<string> deleteAction) {
            if(measurements.Count <= MinCount)
                return;
            var referenceTime = measurements.Take(MinCount).Last().Created;
            // Band start times rise from 100 days before the reference to the reference itself,
            // and an entry uses the first band that starts after it.
            var steps = new[] {
                (Date: referenceTime - TimeSpan.FromDays(100), Resolution:TimeSpan.FromDays(30)),
                (Date: referenceTime - TimeSpan.FromDays(30), Resolution:TimeSpan.FromDays(7)),
                (Date: referenceTime - TimeSpan.FromDays(7), Resolution:TimeSpan.FromDays(1)),
                (Date: referenceTime - TimeSpan.FromDays(1), Resolution:TimeSpan.FromHours(12)),
                (Date: referenceTime - TimeSpan.FromHours(12), Resolution:TimeSpan.FromHours(2)),
                (Date: referenceTime - TimeSpan.FromHours(0), Resolution:TimeSpan.FromHours(1)),
            };
            // The index moves inside the body, past the kept entry and past each deleted one.
            for(var measurementIndex = measurements.Count - 1; measurementIndex >= MinCount;) {
                var currentTime = measurements[measurementIndex].Created;
                -- measurementIndex;
                for(var stepIndex = 0; stepIndex < steps.Length; ++stepIndex) {
                    var (stepTime, resolution) = steps[stepIndex];
                    if(currentTime < stepTime) {
                        // The window stops at the next band's start. Example: an entry at
                        // reference minus 40 days matches the second band, so the limit is
                        // min(ref−33d, ref−30d) = ref−33d.
                        var limit = currentTime + resolution < stepTime ? currentTime + resolution : stepTime;
                        while(true) {
                            // Deletion stops before the protected leading entries.
                            if(measurementIndex < MinCount)
                                break;
                            if(measurements[measurementIndex].Created >= limit)
                                break;
                            deleteAction(measurements[measurementIndex].Value);
                            -- measurementIndex;
                        }
                        // An entry at or after the reference time matches no band, so it is kept
                        // and nothing after it is deleted.
                        break;
                    }
                }
            }
        }
    }
}
