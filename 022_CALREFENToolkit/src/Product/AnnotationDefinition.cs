/*
 * Two serializable types describe which calculation results get annotated: an AnnotationDefinition
 * names a calculation and, optionally, one result label, and Annotations holds an ordered list of
 * these definitions. Both compare by content and clone deeply. IsMatch tests one result graph node
 * against a single definition.
 */
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Model;

namespace CALREFEN.Toolkit.Product {

	[DataContract]
	public class AnnotationDefinition : ICloneable<AnnotationDefinition> {
		[DataMember]
		public string CalculationName { get; set; }
		[DataMember]
		public string ResultName { get; set; }

		public AnnotationDefinition() {
		}
		public AnnotationDefinition(string calculationName, string resultName) {
			CalculationName = calculationName;
			ResultName = resultName;
		}

		protected bool Equals(AnnotationDefinition other) {
			return CalculationName == other.CalculationName && ResultName == other.ResultName;
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Equality requires the exact same runtime type, so a derived-class instance never
			// equals a plain definition, even with identical names.
			return obj.GetType() == GetType() && Equals((AnnotationDefinition)obj);
		}

		public override int GetHashCode() {
			// A null name adds nothing to the hash. With only ResultName set, the result is 0*397
			// XOR its hash, which is that string's hash.
			var hashCode = 0;
			if (CalculationName != null) {
			    hashCode = (hashCode * 397) ^ CalculationName.GetHashCode();
			}
			if (ResultName != null) {
			    hashCode = (hashCode * 397) ^ ResultName.GetHashCode();
			}

			return hashCode;
		}

		public AnnotationDefinition Clone() {
			return new AnnotationDefinition(CalculationName, ResultName);
		}

		object System.ICloneable.Clone() {
			return Clone();
		}

		/// <summary>
		/// A null or empty ResultName acts as a wildcard: any result of CalculationName matches,
		/// whatever its label. Expects node.Result to be non-null.
		/// </summary>
		public bool IsMatch(ResultGraphNode node) {
		    return node.Result.CalculationName == CalculationName
		           && (string.IsNullOrEmpty(ResultName) || node.Result.ResultLabel == ResultName);
		}
	}

	[DataContract]
	public class Annotations : ICloneable<Annotations> {
		[DataMember]
		public System.Collections.Generic.List<AnnotationDefinition> Definitions { get; set; }

		public Annotations() {
			Definitions = new System.Collections.Generic.List<AnnotationDefinition>();
		}

		protected bool Equals(Annotations other) {
			// Compares element by element in order, so the same definitions in a different order
			// are unequal.
			return System.Linq.Enumerable.SequenceEqual(Definitions, other.Definitions);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((Annotations)obj);
		}

		public override int GetHashCode() {
			// Equal lists always have equal counts, so hashing by count alone stays consistent
			// with Equals.
			return Definitions.Count;
		}

		public Annotations Clone() {
			return new Annotations { Definitions = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(Definitions, x => x.Clone())) };
		}

		object System.ICloneable.Clone() {
			return Clone();
		}
	}
}
