/*
 * Identifies a module by a unique id, spectral range, channel type and operation behavior.
 * ModuleIdentifier's own equality compares all four properties, while
 * CompareModuleIfentifierWithoutGuid ignores the id, so modules with different ids but the same
 * range, channel and behavior count as equal under it.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Common.Constants;

namespace CALREFEN.Toolkit.Process.Referencing
{
	public class CompareModuleIfentifierWithoutGuid : IEqualityComparer<ModuleIdentifier>
	{
		public bool Equals(ModuleIdentifier x, ModuleIdentifier y)
		{

			return x.SpectralRange == y.SpectralRange && x.SpectralChannelType == y.SpectralChannelType &&
				   x.SpectralOperationBehavior == y.SpectralOperationBehavior;
		}

		public int GetHashCode(ModuleIdentifier obj)
		{
			// Multiplication binds tighter than XOR, so this reads (((range hash * 397) ^ channel)
			// * 397) ^ behavior; UniqueId is left out, matching Equals above.
			return ((obj.SpectralRange.GetHashCode() * 397) ^ (int)obj.SpectralChannelType) * 397 ^ (int)obj.SpectralOperationBehavior;
		}
	}

	public class ModuleIdentifier
	{
        public Guid UniqueId { get; set; }
        public SpectralRange SpectralRange { get; set; }
        public SpectralMeasurementChannelType SpectralChannelType { get; set; }
        public SpectralOperationBehavior SpectralOperationBehavior { get; set; }

        public ModuleIdentifier(Guid uniqueId, SpectralRange spectralRange, SpectralMeasurementChannelType spectralMeasurementChannelType, SpectralOperationBehavior spectralOperationBehavior)
		{
            UniqueId = uniqueId;
            SpectralRange = spectralRange;
            SpectralChannelType = spectralMeasurementChannelType;
            SpectralOperationBehavior = spectralOperationBehavior;
        }

		protected bool Equals(ModuleIdentifier other)
		{
			return UniqueId.Equals(other.UniqueId) && SpectralRange == other.SpectralRange && SpectralChannelType == other.SpectralChannelType && SpectralOperationBehavior == other.SpectralOperationBehavior;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) { return false; }
			if (ReferenceEquals(this, obj)) { return true; }
			if (obj.GetType() != GetType()) { return false; }
			return Equals((ModuleIdentifier)obj);
		}

		public override int GetHashCode()
		{
			// SpectralOperationBehavior is not hashed, so identifiers that differ only in behavior
			// share a hash code but still compare unequal; hashing stays consistent with Equals.
			return (((UniqueId.GetHashCode() * 397) ^ (int)SpectralRange) * 397) ^ (int)SpectralChannelType;
		}
    }
}
