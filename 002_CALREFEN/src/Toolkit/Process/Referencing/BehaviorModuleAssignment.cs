/*
 * Describes which modules take part in each spectral operation behavior of a reference
 * measurement. A BehaviorModuleAssignment holds a module list with optional and sample-parameter
 * flags, and SpectralOperationResultMap keys these assignments by behavior while adding the
 * reference measurement type and one extra assignment for dark measurements.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Constants;

namespace CALREFEN.Toolkit.Process.Referencing
{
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
            // The identifiers are copied into a new list, so later changes to the passed sequence
            // do not reach the assignment.
            ModuleIdentifiers = moduleIdentifiers.ToList();
            Optional = optional;
            WithSampleMeasurementParameters = withSampleMeasurementParameters;
		}

		/// <summary>
		/// Lets a plain List of identifiers stand where an assignment is expected, producing a
		/// non-optional assignment without sample measurement parameters.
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
            ReferenceMeasurementType = referenceMeasurementType;
		}

		public List<SpectralOperationBehavior> GetSpectralOperationBehaviours()
		{
			return Keys.ToList();
        }

		public IEnumerable<ModuleIdentifier> GetAllModuleIdentifiers()
		{
			// An identifier used by several behaviors is returned once; Distinct relies on
			// ModuleIdentifier.Equals, which includes UniqueId.
			return Values.SelectMany(mi => mi.ModuleIdentifiers).Distinct();
        }
    }
}
