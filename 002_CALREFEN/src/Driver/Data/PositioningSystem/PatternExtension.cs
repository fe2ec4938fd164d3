namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CALREFEN.FrameworkTypes;
    using CALREFEN.Common.Data;

    /// <summary>
    /// Helper methods for patterns, moves, points and load layouts.
    /// </summary>
    public static class PatternExtension
    {
        /// <summary>
        /// A long scan preset is used for longitudinal scanning (DCV, vertical, roller). Apart from that standard (classic, sequence) scan presets (used for wet, bottle, glue etc.)
        /// are used that scan the whole membrane width. In this case tig_id=0.
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns>true if preset used is a long scan preset.</returns>
        public static bool IsLongScanMode(this Pattern pattern)
        {
            // The check uses exact types, so subclasses of the classic or sequence presets count
            // as long scan. A null Preset throws.
            Type t = pattern.Preset.GetType();
            return t != typeof(PClassicPreset) && t != typeof(PSequencePreset); // sequence preset is only for upstrok membrane coater on E16/18.
        }

        public static List<MeasurementPosition> GetMeasurementPositionsForMeasurementUnit(this Move move, string measurementUnitName)
        {
            List<MeasurementPosition> results = new List<MeasurementPosition>();

            foreach (MeasurementPoint measurementPoint in move.MeasurementPoints)
            {
                // A point without a position for the unit is skipped, so the result can be shorter
                // than the point count.
                MeasurementPosition measurementPosition = measurementPoint.GetMeasurementPositionsForMeasurementUnit(measurementUnitName);

                if (measurementPosition != null)
                {
                    results.Add(measurementPosition);
                }
            }

            return results;
        }

        public static MeasurementPosition GetMeasurementPositionsForMeasurementUnit(this MeasurementPoint measurementPoint, string measurementUnitName)
        {
            // Returns the first position whose unit name matches, or null.
            return measurementPoint.MeasurementPositions.FirstOrDefault(measurementPosition => measurementPosition.MeasurementUnit.Name == measurementUnitName);
        }

        /// <summary>
        /// Gets the delay for first measurement point.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns></returns>
        public static TimeSpan GetDelayForFirstMeasurementPoint(this Pattern pattern)
        {
            // this is used on the host side.
            var span = new TimeSpan(0, 0, 0, 0, (int)(pattern.Moves[1].MeasurementPoints[0].NominalPosition[1] / pattern.Preset.GetConveyorSpeed().SiValue));
            return span;
        }
        
        /// <summary>
        /// Computes sample bounds.
        /// </summary>
        /// <param name="loadLayout">The load layout.</param>
        /// <returns></returns>
        public static Rect GetBoundsMm(this LoadLayout loadLayout)
        {
            // An empty layout returns Rect.Empty instead of seeding the union with nothing.
            if (!loadLayout.Samples.Any())
            {
                return Rect.Empty;
            }

            // Seeding with the first sample's bounds keeps Rect.Empty out of the union.
            return loadLayout.Samples.
                Select(s => s.GetBoundsMm()).
                Aggregate(loadLayout.Samples.First().GetBoundsMm(), Rect.Union);
        }
    }
}
