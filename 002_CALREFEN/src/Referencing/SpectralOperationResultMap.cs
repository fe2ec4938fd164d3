/*
 * Maps each spectral operation behavior to the modules that carry it out, with flags saying
 * whether that assignment is optional and whether it uses sample measurement parameters. A module
 * is identified by a Guid plus its spectral range, channel type and behavior; its own equality
 * counts the Guid, while a separate comparer ignores it so modules matching in range, channel and
 * behavior can be grouped.
 */
namespace CALREFEN.Referencing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CALREFEN.Common.Constants;

    public class BehaviorModuleAssignment
    {
        public IReadOnlyCollection<ModuleIdentifier> ModuleIdentifiers { get; set; }

        public bool Optional { get; set; }

        public bool WithSampleMeasurementParameters { get; set; }

        public BehaviorModuleAssignment(IEnumerable<ModuleIdentifier> moduleIdentifiers) : this(moduleIdentifiers, false)
        {
        }

        public BehaviorModuleAssignment(IEnumerable<ModuleIdentifier> moduleIdentifiers, bool optional, bool withSampleMeasurementParameters = false)
        {
            // ToList copies the sequence, so later changes to the caller's collection do not reach
            // the assignment; a null argument makes ToList throw ArgumentNullException.
            this.ModuleIdentifiers = moduleIdentifiers.ToList();
            this.Optional = optional;
            this.WithSampleMeasurementParameters = withSampleMeasurementParameters;
        }

        /// <summary>
        /// Lets a plain List be used wherever an assignment is expected, for example as a
        /// dictionary value in an initializer; the result is required and has no sample measurement
        /// parameters.
        /// </summary>
        public static implicit operator BehaviorModuleAssignment(List<ModuleIdentifier> behaviorModuleAssignment)
        {
            return new BehaviorModuleAssignment(behaviorModuleAssignment);
        }
    }

    public class SpectralOperationResultMap : Dictionary<SpectralOperationBehavior, BehaviorModuleAssignment>
    {
        public ReferenceMeasurementType ReferenceMeasurementType { get; }

        public BehaviorModuleAssignment AdditionalDarkMeasurementsForSampleMeasurementParameters { get; set; }

        public SpectralOperationResultMap(ReferenceMeasurementType referenceMeasurementType)
        {
            this.ReferenceMeasurementType = referenceMeasurementType;
        }

        public List<SpectralOperationBehavior> GetSpectralOperationBehaviours()
        {
            return Keys.ToList();
        }

        public IEnumerable<ModuleIdentifier> GetAllModuleIdentifiers()
        {
            // Distinct uses ModuleIdentifier's own Equals and GetHashCode, so two identifiers
            // equal in range, channel and behavior but with different Guids are both returned; the
            // separate dark-measurement assignment is not a dictionary value and is left out.
            return Values.SelectMany(mi => mi.ModuleIdentifiers).Distinct();
        }
    }

    public class CompareModuleIfentifierWithoutGuid : IEqualityComparer<ModuleIdentifier>
    {
        public bool Equals(ModuleIdentifier x, ModuleIdentifier y)
        {
            return x.SpectralRange == y.SpectralRange && x.SpectralChannelType == y.SpectralChannelType &&
                   x.SpectralOperationBehavior == y.SpectralOperationBehavior;
        }

        public int GetHashCode(ModuleIdentifier obj)
        {
            unchecked
            {
                int hashCode = obj.SpectralRange.GetHashCode();
                // Multiplying by 397 before each XOR spreads the fields, and unchecked lets the
                // product wrap instead of throwing, so equal range, channel and behavior give the
                // same hash whatever the Guid.
                hashCode = (hashCode * 397) ^ (int)obj.SpectralChannelType;
                hashCode = (hashCode * 397) ^ (int)obj.SpectralOperationBehavior;
                return hashCode;
            }
        }
    }

    public class ModuleIdentifier
    {
        public Guid UniqueId { get; set; }

        public SpectralRange SpectralRange { get; set; }

        public SpectralMeasurementChannelType SpectralChannelType { get; set; }

        public SpectralOperationBehavior SpectralOperationBehavior { get; set; }

        public ModuleIdentifier(Guid uniqueId, SpectralRange spectralRange,
            SpectralMeasurementChannelType spectralMeasurementChannelType, SpectralOperationBehavior spectralOperationBehavior)
        {
            this.UniqueId = uniqueId;
            this.SpectralRange = spectralRange;
            this.SpectralChannelType = spectralMeasurementChannelType;
            this.SpectralOperationBehavior = spectralOperationBehavior;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type check means an instance of a derived class never equals a plain
            // ModuleIdentifier, which keeps Equals symmetric.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ModuleIdentifier)obj);
        }

        protected bool Equals(ModuleIdentifier other)
        {
            return this.UniqueId.Equals(other.UniqueId) && this.SpectralRange == other.SpectralRange &&
                   this.SpectralChannelType == other.SpectralChannelType &&
                   this.SpectralOperationBehavior == other.SpectralOperationBehavior;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // SpectralOperationBehavior is left out of the hash, so identifiers that differ
                // only in behavior share a hash but still compare unequal; every hashed field is
                // settable, so changing one while the object is a set member or dictionary key
                // loses it.
                int hashCode = this.UniqueId.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)this.SpectralRange;
                hashCode = (hashCode * 397) ^ (int)this.SpectralChannelType;
                return hashCode;
            }
        }
    }
}
