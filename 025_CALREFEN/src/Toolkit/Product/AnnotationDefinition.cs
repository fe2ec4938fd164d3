using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Model;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Identifies a specific result with an arbitrary name that conveys the information of the result in the given context
    /// </summary>
    [DataContract]
    public class AnnotationDefinition : ICloneable<AnnotationDefinition>
    {
        /// <summary>
        /// Get or set the name of the calculation the result belongs to
        /// </summary>
        [DataMember]
        public string CalculationName { get; set; }

        /// <summary>
        /// Get or set the name of the result within the calculation
        /// </summary>
        [DataMember]
        public string ResultName { get; set; }

        public AnnotationDefinition()
        {
        }

        public AnnotationDefinition(string calculationName, string resultName)
        {
            CalculationName = calculationName;
            ResultName = resultName;
        }

        /// <summary>
        /// string.Equals is ordinal and case-sensitive, and two null names count as equal.
        /// </summary>
        protected bool Equals(AnnotationDefinition other)
        {
            return string.Equals(CalculationName, other.CalculationName) && string.Equals(ResultName, other.ResultName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check means an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AnnotationDefinition) obj);
        }

        /// <summary>
        /// Null names are skipped, so both null gives 0. With only ResultName set, the hash is 0 *
        /// 397 ^ h, which is just h. Equal definitions always hash alike because the same two
        /// fields feed both.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = 0;

                if (CalculationName != null)
                    hashCode = (hashCode * 397) ^ CalculationName.GetHashCode();

                if (ResultName != null)
                    hashCode = (hashCode * 397) ^ ResultName.GetHashCode();

                return hashCode;
            }
        }

        #region Implementation of ICloneable<CALREFEN.Toolkit.Product.AnnotationDefinition>

        /// <summary>
        /// Strings are immutable, so sharing them still gives an independent copy.
        /// </summary>
        public AnnotationDefinition Clone()
        {
            return new AnnotationDefinition(CalculationName, ResultName);
        }

        #endregion

        #region Implementation of ICloneable

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        /// <summary>
        /// Checks whether the given result graph node matches this definition
        /// </summary>
        public bool IsMatch(ResultGraphNode node)
        {
            // Looser than Equals. A null or empty ResultName matches every result of the
            // calculation. The calculation name must match exactly.
            return node.Result.CalculationName == CalculationName && (string.IsNullOrEmpty(ResultName) || node.Result.ResultLabel == ResultName);
        }
    }
}
