/*
 * Serializable reference to a measurement unit channel, with its trigger bits, spot size, offsets,
 * timing values and trigger ring. Equality compares the name and every other property except
 * Index, while the hash uses only the name.
 */
using System;
using CALREFEN.Common.Data;
using CALREFEN.Math;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    [Serializable]
    public class MeasurementUnitReference : ChannelReference, IEquatable<MeasurementUnitReference>
    {
        public int Index { get; set; }
        public WordBitMask TriggerBits { get; set; }
        public bool IsSpectral { get; set; }
        public bool SupportsFrequency { get; set; }
        public Length SpotDiameter { get; set; }
        public Length ParallelOffset { get; set; }
        public Length OrthogonalOffset { get; set; }
        public double MeasureDurationMs { get; set; }
        public double MinimumDurationBetweenMeasuresMs { get; set; }
        public double IntegrationTimeMs { get; set; }
        public bool IsHardwareTriggered { get; set; }

        public TriggerRing TriggerRing { get; set; }

        /// <summary>
        /// A null name hashes to 0; equal references share a name and therefore a hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (Name == null)
                return 0;

            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
                return true;
            if (obj == null)
                return false;

            return Equals(obj as MeasurementUnitReference);
        }

        /// <summary>
        /// Timing values use exact double comparison. TriggerRing goes through the static
        /// object.Equals, which treats two null rings as equal and otherwise calls the ring's own
        /// Equals. Two references that differ only in Index compare equal.
        /// </summary>
        public bool Equals(MeasurementUnitReference r)
        {
            return r != null &&
                   Name == r.Name &&
                   TriggerBits == r.TriggerBits &&
                   IsSpectral == r.IsSpectral &&
                   SupportsFrequency == r.SupportsFrequency &&
                   SpotDiameter == r.SpotDiameter &&
                   ParallelOffset == r.ParallelOffset &&
                   OrthogonalOffset == r.OrthogonalOffset &&
                   MeasureDurationMs == r.MeasureDurationMs &&
                   MinimumDurationBetweenMeasuresMs == r.MinimumDurationBetweenMeasuresMs &&
                   IntegrationTimeMs == r.IntegrationTimeMs &&
                   IsHardwareTriggered == r.IsHardwareTriggered &&
                   Equals(TriggerRing, r.TriggerRing);
        }
    }
}
